/*
 * A card pack offered for diamonds, showing the original price struck through when discounted.
 */
using IXBERO.Localization;
using TMPro;
using UnityEngine;

namespace TCG.UI.Shop
{
    /// <summary>
    /// Shows a card pack offered for diamonds: the pack image, its current diamond price, and the
    /// original price, whose label is visible only while the item is discounted.
    /// </summary>
    public class CardPackShopItemPresenter : ShopItemPresenter<CardPackShopItem>
    {
        [SerializeField] private CardPackPresenter cardPack;
        [SerializeField] private TextMeshProUGUI priceLabel;
        [SerializeField] private TextMeshProUGUI originalPriceLabel;

        protected override void Show(CardPackShopItem item)
        {
            cardPack.SetData(item.PackType);
            TextLocalizer.SetOriginalText(priceLabel, Localization.Integer(item.DiamondsCost));
            // The original-price label is hidden or shown here, but its text is still set on every
            // call, so it stays current whichever way the flag goes.
            originalPriceLabel.gameObject.SetActive(item.IsDiscounted);
            TextLocalizer.SetOriginalText(originalPriceLabel, Localization.Integer(item.OriginalDiamondsCost));
        }
    }
}
