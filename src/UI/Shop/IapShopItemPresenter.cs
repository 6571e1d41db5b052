/*
 * A store product (diamonds and coins for money) with the store's formatted price.
 */
using IXBERO.Localization;
using TMPro;
using UnityEngine;

namespace TCG.UI.Shop
{
    /// <summary>
    /// Shows a store product: its diamond amount as a localized integer, the store's price string,
    /// and a sale badge that is active only while the product is marked as on sale.
    /// </summary>
    public class IapShopItemPresenter : ShopItemPresenter<IAPShopItem>
    {
        [SerializeField] private TextMeshProUGUI amountLabel;
        [SerializeField] private TextMeshProUGUI priceLabel;
        [SerializeField] private GameObject saleBadge;

        protected override void Show(IAPShopItem item)
        {
            var product = item.Product;
            // DiamondsAmount is cast to long to feed Localization.Integer.
            TextLocalizer.SetOriginalText(amountLabel, Localization.Integer((long)product.DiamondsAmount));
            // The store's already formatted price goes in as a literal, not as a number.
            TextLocalizer.SetOriginalText(priceLabel, Localization.Literal(product.StoreProduct.FormattedPrice));
            saleBadge.SetActive(product.IsSale);
        }
    }
}
