/*
 * An amount of coins offered for diamonds.
 */
using IXBERO.Localization;
using TMPro;
using UnityEngine;

namespace TCG.UI.Shop
{
    /// <summary>
    /// Shows a coins-for-diamonds offer as two whole-number labels, the coins granted and the
    /// diamond price, both set again on each SetData.
    /// </summary>
    public class CoinShopItemPresenter : ShopItemPresenter<CoinShopItem>
    {
        [SerializeField] private TextMeshProUGUI amountLabel;
        [SerializeField] private TextMeshProUGUI priceLabel;

        protected override void Show(CoinShopItem item)
        {
            TextLocalizer.SetOriginalText(amountLabel, Localization.Integer(item.CoinsAmount));
            TextLocalizer.SetOriginalText(priceLabel, Localization.Integer(item.DiamondCost));
        }
    }
}
