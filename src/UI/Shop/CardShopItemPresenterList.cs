/*
 * The shop section of cards for coins.
 */
namespace TCG.UI.Shop
{
    public class CardShopItemPresenterList : ShopItemPresenterList<CardShopItem, CardShopItemPresenter>
    {
    }
}
