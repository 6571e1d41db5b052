/*
 * Base of everything the shop sells: card packs and coins for diamonds, cards for coins and
 * diamond packs from the store.
 */
using TCG.IAP;

namespace TCG.UI.Shop
{
	public abstract class ShopItem
	{
		public static ShopItem CreateIAPItem(TCGStoreProduct product)
		{
			return new IAPShopItem(product);
		}
	}
}
