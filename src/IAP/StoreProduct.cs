/*
 * Wraps a key-value dictionary that describes a store product and gives typed access to the
 * standard keys. A null dictionary becomes an empty one. A passed dictionary is kept by reference,
 * so later changes to it show through the getters.
 */
using System;
using System.Collections.Generic;

namespace TCG.IAP
{
	public class StoreProduct
	{
		public const string IdentifierKey = "ProductIdentifier";
		public const string TitleKey = "ProductTitle";
		public const string DescriptionKey = "ProductDescription";
		public const string PriceKey = "ProductPrice";
		public const string CurrencyCodeKey = "ProductCurrencyCode";
		public const string FormattedPriceKey = "ProductFormattedPrice";
		public const string CustomPropertiesKey = "CustomProperties";

		protected Dictionary<string, object> properties;

		public StoreProduct(Dictionary<string, object> props)
		{
			if(props == null)
			{
				this.properties = new Dictionary<string, object>();
			}
			else
			{
				this.properties = props;
			}
		}

		public string Identifier
		{
			get
			{
				object value;
				// A missing key leaves value null, so the string getters return null instead of
				// throwing; a stored value that is not a string throws on the cast.
				this.properties.TryGetValue(StoreProduct.IdentifierKey, out value);
				return (String) value;
			}
		}

		public string Title
		{
			get
			{
				object value;
				this.properties.TryGetValue(StoreProduct.TitleKey, out value);
				return (String) value;
			}
		}

		public string Description
		{
			get
			{
				object value;
				this.properties.TryGetValue(StoreProduct.DescriptionKey, out value);
				return (String) value;
			}
		}

		public double Price
		{
			get
			{
				object value;
				if(this.properties.TryGetValue(StoreProduct.PriceKey, out value))
				{
					// The stored value must be a boxed double, since unboxing an int or float to
					// double throws; a missing key gives 0.
					return (double) value;
				}
				else
				{
					return 0;
				}
			}
		}

		public string CurrencyCode
		{
			get
			{
				object value;
				this.properties.TryGetValue(StoreProduct.CurrencyCodeKey, out value);
				return (String) value;
			}
		}

		public string FormattedPrice
		{
			get
			{
				object value;
				this.properties.TryGetValue(StoreProduct.FormattedPriceKey, out value);
				return (String) value;
			}
		}

		public Dictionary<string, string> CustomProperties
		{
			get
			{
				object value;
				if(this.properties.TryGetValue(StoreProduct.CustomPropertiesKey, out value))
				{
					// Returns null when the key is absent, so callers must check before indexing;
					// the stored value must be exactly Dictionary<string, string>.
					return (Dictionary<string, string>) value;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Raw access for keys without a typed getter; a missing key gives null.
		/// </summary>
		public object GetValue(string key)
		{
			object value;
			if(this.properties.TryGetValue(key, out value))
			{
				return value;
			}
			else
			{
				return null;
			}
		}

		public override string ToString()
		{
			return string.Format("[StoreProduct:{0}]", this.Identifier);
		}
	}
}
