// Stand-in for the app store's billing service behind the game's TCG.IAP classes, written for this
// port. It lists its catalogue of diamond packs and answers every purchase unpaid; only a test's own
// call (PayNextPurchase) makes the next purchase paid. It keeps its record of the paid orders (order id
// and product), which the web API stand-in's purchase validation asks (IsPaid).
using System;
using System.Collections.Generic;

namespace Billing
{
    public class BillingResult
    {
        public bool Paid;
        public string Error = string.Empty;
        public string OrderId = string.Empty;
        public string PurchaseData = string.Empty;
        public string Signature = string.Empty;
    }

    public static class BillingStore
    {
        private static bool _payNext;
        private static int _nextOrder = 1;
        private static readonly Dictionary<string, string> PaidOrders = new Dictionary<string, string>();

        public static bool IsAvailable = true;

        /// <summary>The products the store sells: id, title, price and the game's custom properties.</summary>
        public static readonly List<Dictionary<string, object>> Catalogue = CreateCatalogue();

        public static void QueryProducts(Action<List<Dictionary<string, object>>> callback)
        {
            var copy = new List<Dictionary<string, object>>();
            foreach (var product in Catalogue)
            {
                var entry = new Dictionary<string, object>(product);
                entry["CustomProperties"] = new Dictionary<string, string>((Dictionary<string, string>)product["CustomProperties"]);
                copy.Add(entry);
            }
            callback(copy);
        }

        public static void Purchase(string productId, Action<BillingResult> callback)
        {
            var result = new BillingResult();
            if (Catalogue.Find(p => (string)p["ProductIdentifier"] == productId) == null)
            {
                result.Error = "unknown product";
            }
            else if (_payNext)
            {
                _payNext = false;
                result.Paid = true;
                result.OrderId = "order." + _nextOrder++;
                result.PurchaseData = "{\"productId\":\"" + productId + "\",\"orderId\":\"" + result.OrderId + "\"}";
                result.Signature = "unsigned";
                PaidOrders[result.OrderId] = productId;
            }
            else
            {
                result.Error = "unpaid";
            }
            callback(result);
        }

        /// <summary>Whether the store's record holds the order as paid for the product.</summary>
        public static bool IsPaid(string orderId, string productId)
        {
            string paidProduct;
            return orderId != null && PaidOrders.TryGetValue(orderId, out paidProduct) && paidProduct == productId;
        }

        /// <summary>Test-only: the next purchase is paid.</summary>
        public static void PayNextPurchase()
        {
            _payNext = true;
        }

        public static void ResetForTests()
        {
            _payNext = false;
            PaidOrders.Clear();
        }

        private static List<Dictionary<string, object>> CreateCatalogue()
        {
            var list = new List<Dictionary<string, object>>();
            list.Add(Product("diamonds.small", "Handful of Diamonds", 1.99, "120"));
            list.Add(Product("diamonds.medium", "Pouch of Diamonds", 4.99, "330"));
            list.Add(Product("diamonds.large", "Chest of Diamonds", 9.99, "700"));
            return list;
        }

        private static Dictionary<string, object> Product(string id, string title, double price, string diamonds)
        {
            var product = new Dictionary<string, object>();
            product["ProductIdentifier"] = id;
            product["ProductTitle"] = title;
            product["ProductDescription"] = title;
            product["ProductPrice"] = price;
            product["ProductCurrencyCode"] = "EUR";
            product["ProductFormattedPrice"] = price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " EUR";
            product["CustomProperties"] = new Dictionary<string, string> { { "diamonds_value", diamonds } };
            return product;
        }
    }
}
