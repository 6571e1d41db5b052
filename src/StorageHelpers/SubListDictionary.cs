/*
 * Reads and writes lists of objects that store themselves as dictionaries.
 */
using System.Collections;
using System.Collections.Generic;

namespace StorageHelpers
{
    /// <summary>
    /// Turns a stored field into a list of objects and back. FromStorage makes a new T with its
    /// parameterless constructor for each stored dictionary and hands that dictionary to its
    /// Deserialize; ToStorage collects each item's Serialize result.
    /// </summary>
    public static class SubListDictionary<T> where T : IDictionaryStored, new()
    {
        /// <summary>
        /// Returns a new list with one object per dictionary stored under key.
        /// </summary>
        public static List<T> FromStorage(Dictionary<string, object> storage, string key)
        {
            var result = new List<T>();
            object value;
            // A null storage, a missing key or a value that is not enumerable gives an empty list,
            // never null.
            if (storage == null || !storage.TryGetValue(key, out value) || !(value is IEnumerable))
            {
                return result;
            }
            foreach (object item in (IEnumerable)value)
            {
                var dictionary = item as Dictionary<string, object>;
                // Items that are not string-keyed dictionaries, nulls included, are skipped, so
                // three stored items with one null give two entries.
                if (dictionary == null)
                {
                    continue;
                }
                var entry = new T();
                entry.Deserialize(dictionary);
                result.Add(entry);
            }
            return result;
        }

        public static List<object> ToStorage(IEnumerable<T> items)
        {
            var result = new List<object>();
            foreach (var item in items)
            {
                result.Add(item.Serialize());
            }
            return result;
        }
    }
}
