/*
 * The DictionaryField and SubDictionary calls written as extensions of a storage dictionary.
 */
using System.Collections.Generic;

namespace StorageHelpers
{
    public static class StorageDictionaryExtensions
    {
        /// <summary>
        /// The default value comes before the key, as in DictionaryField.Get; Set takes the key
        /// first.
        /// </summary>
        public static T Get<T>(this Dictionary<string, object> storage, T defaultValue, string key)
        {
            return DictionaryField.Get(storage, defaultValue, key);
        }

        public static void Set<T>(this Dictionary<string, object> storage, string key, T value)
        {
            DictionaryField.Set(storage, key, value);
        }

        /// <summary>
        /// Writes into storage when it creates a new sub-dictionary, so storage must not be null.
        /// </summary>
        public static Dictionary<string, object> GetOrCreate(this Dictionary<string, object> storage, string key)
        {
            return SubDictionary.GetOrCreate(storage, key);
        }
    }
}
