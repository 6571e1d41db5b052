/*
 * Reads and writes lists of plain values stored as fields of a storage dictionary. Items are
 * converted like DictionaryField's.
 */
using System.Collections;
using System.Collections.Generic;

namespace StorageHelpers
{
    public static class SubList<T>
    {
        /// <summary>
        /// Returns a new list of the items stored under key; an empty one when there are none.
        /// </summary>
        public static List<T> DeserializeOrCreateList(Dictionary<string, object> storage, string key)
        {
            var result = new List<T>();
            object value;
            if (storage == null || !storage.TryGetValue(key, out value) || !(value is IEnumerable) || value is string)
            {
                return result;
            }
            foreach (object item in (IEnumerable)value)
            {
                T converted;
                DictionaryField.TryConvert(item, out converted);
                result.Add(converted);
            }
            return result;
        }

        public static List<object> ToStorage(IEnumerable<T> items)
        {
            var result = new List<object>();
            foreach (var item in items)
            {
                result.Add(item);
            }
            return result;
        }
    }
}
