/*
 * Reads and writes dictionaries stored as fields of a storage dictionary. Values are converted
 * like DictionaryField's.
 */
using System.Collections;
using System.Collections.Generic;

namespace StorageHelpers
{
    public static class SubDictionary
    {
        /// <summary>
        /// Returns the dictionary stored under key, storing a new empty one when there is none.
        /// </summary>
        public static Dictionary<string, object> GetOrCreate(Dictionary<string, object> storage, string key)
        {
            object value;
            // Any stored value that is not exactly a Dictionary<string, object>, such as a
            // Dictionary<string, int> or null, is replaced by a new empty one.
            var dictionary = storage.TryGetValue(key, out value) ? value as Dictionary<string, object> : null;
            if (dictionary == null)
            {
                dictionary = new Dictionary<string, object>();
                storage[key] = dictionary;
            }
            // Returns the stored instance itself, so entries added to it land directly in storage.
            return dictionary;
        }

        public static Dictionary<string, TValue> Get<TValue>(Dictionary<string, object> storage, Dictionary<string, TValue> defaultValue, string key)
        {
            object value;
            if (storage == null || !storage.TryGetValue(key, out value))
            {
                return defaultValue;
            }
            var typed = value as Dictionary<string, TValue>;
            if (typed != null)
            {
                // An already typed dictionary is returned as the same instance and not as a copy.
                return typed;
            }
            // Any other IDictionary, such as one built when a file is reloaded, is copied into a
            // new typed dictionary; a non-dictionary value gives the default.
            var stored = value as IDictionary;
            if (stored == null)
            {
                return defaultValue;
            }
            var result = new Dictionary<string, TValue>();
            foreach (DictionaryEntry entry in stored)
            {
                TValue converted;
                DictionaryField.TryConvert(entry.Value, out converted);
                // Keys are taken through ToString, so a non-string key such as 3 becomes "3".
                result[entry.Key.ToString()] = converted;
            }
            return result;
        }

        public static void Set<TValue>(Dictionary<string, object> storage, string key, Dictionary<string, TValue> value)
        {
            if (value == null)
            {
                // A null value is stored as a null field, which Get later reads back as its
                // defaultValue, because null matches neither cast.
                storage[key] = null;
                return;
            }
            // Copies the entries into a Dictionary<string, object>, so GetOrCreate can later
            // return this same instance. Later edits to the caller's dictionary do not reach
            // storage.
            var stored = new Dictionary<string, object>();
            foreach (var entry in value)
            {
                stored[entry.Key] = entry.Value;
            }
            storage[key] = stored;
        }
    }
}
