/*
 * Remembers every paid store order until the shop has granted it, in the Purchases storage, so an
 * order paid just before the app stopped is granted on the next start.
 */
using System.Collections.Generic;
using IXBERO.Storage;
using StorageHelpers;

namespace TCG.IAP
{
	public static class IAPPurchaseDatabase
	{
		private const string DatabaseKey = "IAPPurchaseDatabase";
		private const string EntriesKey = "Entries";
		private const string ProductIdKey = "ProductId";
		private const string OrderIdKey = "OrderId";
		private const string ConsumedKey = "Consumed";

		public class Entry
		{
			public string ProductId { get; set; }
			public string OrderId { get; set; }
			public bool Consumed { get; set; }
		}

		/// <summary>
		/// A copy of the entries, so callers may change the database while going through it.
		/// </summary>
		public static List<Entry> GetAllEntries()
		{
			var entries = new List<Entry>();
			foreach (var item in Entries)
			{
				var dict = item as Dictionary<string, object>;
				if (dict != null)
				{
					entries.Add(new Entry
					{
						ProductId = DictionaryField.Get(dict, string.Empty, ProductIdKey),
						OrderId = DictionaryField.Get(dict, string.Empty, OrderIdKey),
						Consumed = DictionaryField.Get(dict, false, ConsumedKey)
					});
				}
			}
			return entries;
		}

		public static void AddPurchase(string productId, string orderId)
		{
			var dict = new Dictionary<string, object>();
			DictionaryField.Set(dict, ProductIdKey, productId);
			DictionaryField.Set(dict, OrderIdKey, orderId);
			DictionaryField.Set(dict, ConsumedKey, false);
			Entries.Add(dict);
			Storage.SaveLifecycle(StorageLifecycle.Purchases);
		}

		public static void MarkPurchaseAsConsumed(string orderId)
		{
			foreach (var item in Entries)
			{
				var dict = item as Dictionary<string, object>;
				if (dict != null && DictionaryField.Get(dict, string.Empty, OrderIdKey) == orderId)
				{
					DictionaryField.Set(dict, ConsumedKey, true);
				}
			}
			Storage.SaveLifecycle(StorageLifecycle.Purchases);
		}

		private static List<object> Entries
		{
			get
			{
				var database = Storage.Get(StorageLifecycle.Purchases).GetDictionary(DatabaseKey);
				var entries = DictionaryField.Get<List<object>>(database, null, EntriesKey);
				if (entries == null)
				{
					entries = new List<object>();
					DictionaryField.Set(database, EntriesKey, entries);
				}
				return entries;
			}
		}
	}
}
