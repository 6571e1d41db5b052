/*
 * Adds game meaning to a store product. Cash and diamond amounts are parsed from its custom
 * properties, giving 0 for a missing or unparsable value. The sale flag comes from an identifier
 * ending in ".sale".
 */
using System;

namespace TCG.IAP
{
	public class TCGStoreProduct
	{
		public TCGStoreProduct(StoreProduct storeProduct)
		{
			this.StoreProduct = storeProduct;
		}

		public decimal CashAmount
		{
			get
			{
				decimal value;
				if(this.StoreProduct.CustomProperties != null
				   && this.StoreProduct.CustomProperties.ContainsKey("cash_value")
				   && Decimal.TryParse(this.StoreProduct.CustomProperties["cash_value"], out value))
				{
					return value;
				}
				else
				{
					return 0;
				}
			}
		}

		public decimal DiamondsAmount
		{
			get
			{
				decimal value;
				if(this.StoreProduct.CustomProperties != null
					&& this.StoreProduct.CustomProperties.ContainsKey("diamonds_value")
					&& Decimal.TryParse(this.StoreProduct.CustomProperties["diamonds_value"], out value))
				{
					return value;
				}
				else
				{
					return 0;
				}
			}
		}

		public bool IsSale
		{
			get
			{
				return this.StoreProduct.Identifier.EndsWith(".sale");
			}
		}

		public bool ContainsDiamonds
		{
			get
			{
				// True whenever the key exists, even if its value does not parse and
				// DiamondsAmount is 0.
				return this.StoreProduct.CustomProperties != null
					&& this.StoreProduct.CustomProperties.ContainsKey("diamonds_value");
			}
		}

		public StoreProduct StoreProduct { get; private set; }
	}
}
