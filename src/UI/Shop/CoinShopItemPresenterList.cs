/*
 * The shop section of coins for diamonds.
 */
namespace TCG.UI.Shop
{
    public class CoinShopItemPresenterList : ShopItemPresenterList<CoinShopItem, CoinShopItemPresenter>
    {
    }
}
