/*
 * What the store returns for a paid purchase, sent to the web API for validation: the product id
 * (sku), the order id, the raw purchase data and its signature.
 */
namespace TCG.IAP
{
	public class PurchaseData
	{
		public string sku;
		public string orderId;
		public string purchaseData;
		public string signature;
	}
}
