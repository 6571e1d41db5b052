/*
 * Holds one purchase outcome; the constructor sets success, error and product and leaves OrderId
 * empty.
 */
using System;

namespace TCG.IAP
{
	public class PurchaseResult
	{
		public bool Success;
		public StoreProduct Product;
		public string Error = String.Empty;
		public string OrderId = String.Empty;

		public PurchaseResult(bool success=false, string error="", StoreProduct product=null)
		{
			Success = success;
			Error = error;
			Product = product;
		}
	}
}
