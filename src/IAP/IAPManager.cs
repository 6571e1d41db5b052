/*
 * The game's side of the app store: lists the store's products and buys one. A paid purchase is
 * written to the IAPPurchaseDatabase before the caller hears of it, together with the data the web
 * API needs to validate it.
 */
using System;
using System.Collections.Generic;
using Billing;
using TCG.Utilities;

namespace TCG.IAP
{
	public class IAPManager
	{
		private static IAPManager _instance;
		private readonly Dictionary<string, PurchaseData> _purchases = new Dictionary<string, PurchaseData>();

		public static bool IsAvailable
		{
			get { return BillingStore.IsAvailable; }
		}

		public static IAPManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new IAPManager();
				}
				return _instance;
			}
		}

		public void GetIAPList(Action<List<StoreProduct>> callback)
		{
			BillingStore.QueryProducts(products =>
			{
				var list = new List<StoreProduct>();
				foreach (var product in products)
				{
					list.Add(new StoreProduct(product));
				}
				callback.Fire(list);
			});
		}

		public void PurchaseProduct(StoreProduct product, Action<PurchaseResult> callback)
		{
			BillingStore.Purchase(product.Identifier, billing =>
			{
				var result = new PurchaseResult(billing.Paid, billing.Error, product);
				if (billing.Paid)
				{
					result.OrderId = billing.OrderId;
					_purchases[billing.OrderId] = new PurchaseData
					{
						sku = product.Identifier,
						orderId = billing.OrderId,
						purchaseData = billing.PurchaseData,
						signature = billing.Signature
					};
					IAPPurchaseDatabase.AddPurchase(product.Identifier, billing.OrderId);
				}
				callback.Fire(result);
			});
		}

		public PurchaseData GetPurchaseData(string orderId)
		{
			PurchaseData data;
			return _purchases.TryGetValue(orderId, out data) ? data : new PurchaseData { orderId = orderId };
		}
	}
}
