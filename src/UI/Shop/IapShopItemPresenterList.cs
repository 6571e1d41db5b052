/*
 * The shop section of store products (diamonds for money).
 */
namespace TCG.UI.Shop
{
    public class IapShopItemPresenterList : ShopItemPresenterList<IAPShopItem, IapShopItemPresenter>
    {
    }
}
