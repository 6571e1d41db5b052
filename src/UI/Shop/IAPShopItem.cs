/*
 * A shop entry for a real-money product; it shows the store identifier, or a placeholder when
 * there is no product.
 */
using TCG.IAP;

namespace TCG.UI.Shop
{
	public class IAPShopItem : ShopItem
	{
		public IAPShopItem(TCGStoreProduct product)
		{
			this.Product = product;
		}

		public TCGStoreProduct Product { get; private set; }

		public override string ToString()
		{
			if(this.Product == null)
			{
				return "<unknown product>";
			}

			return this.Product.StoreProduct.Identifier;
		}
	}
}
