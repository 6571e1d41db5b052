/*
 * Makes a dictionary storable by Unity's serializer. The live data sits in a private Dictionary.
 * Before serialization it is copied into two parallel arrays, where keys[i] pairs with values[i],
 * and after deserialization the arrays are read back into it. Every IDictionary member forwards to
 * the inner dictionary through an interface cast, so lookups, duplicate-key errors and enumeration
 * order follow the standard Dictionary. Only the two callbacks touch the arrays, so between
 * serializations the arrays can be stale relative to the dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TCG.Utilities
{
    /// <summary>
    /// Serialization of a Dictionary required because Unity can't serialize them natively.
    /// </summary>
    /// <typeparam name="Key">
    /// The type that uniquely identifies values in the dictionary.
    /// </typeparam>
    /// <typeparam name="Value">
    /// The type that is stored in the dictionary.
    /// </typeparam>
    [System.Serializable]
    public class SerializedDictionaryBase<Key, Value> : IEnumerable, IDictionary<Key, Value>, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Parallel to values by index. It is meaningful only as freshly loaded data or right after
        /// OnBeforeSerialize.
        /// </summary>
        [UnityEngine.SerializeField]
        private Key[] keys;

        [UnityEngine.SerializeField]
        private Value[] values;

        /// <summary>
        /// The internal representation of the serialized data.
        /// </summary>
        private System.Collections.Generic.Dictionary<Key, Value> _dict = new Dictionary<Key, Value>();

        /// <summary>
        /// Called when deserialization occurs.  Puts the serialized data into the dictionary.
        /// </summary>
        public void OnAfterDeserialize()
        {
            // Clearing first makes loading replace the contents rather than merge with them;
            // otherwise Add would throw on a key left over from before.
            Clear();

            // if there's no keys there's no dictionary to reconstruct
            if (keys == null)
            {
                // A missing array is treated as empty, which yields an empty dictionary instead of
                // a null dereference below.
                keys = new Key[0];
            }
            if (values == null)
            {
                values = new Value[0];
            }

            // Counts that differ, such as 3 keys and 2 values, mean the pairs can't be matched, so
            // loading stops with an exception instead of guessing.
            if (keys.Length != values.Length)
            {
                throw new System.ApplicationException(string.Format("There are {0} keys and {1} values after deserialization. Make sure that both key and value types are serializable.", keys.Length, values.Length));
            }

            for (int i = 0; i < keys.Length && i < values.Length; i++)
            {
                // Add is used rather than the indexer, so a duplicate key in the stored data
                // throws ArgumentException instead of silently keeping the last value, and a null
                // key throws ArgumentNullException.
                Add(keys[i], values[i]);
            }
        }

        /// <summary>
        /// Called when serialization occurs.  Puts the dictionary into the serialized data.
        /// </summary>
        public void OnBeforeSerialize()
        {
            // These locals shadow the fields until the assignments at the end. Sizing them by
            // Count avoids regrowth while filling.
            List<Key> keys = new List<Key>(Keys.Count);
            List<Value> values = new List<Value>(Values.Count);

            // Keys and values come from the same pass over the entries, so index i in both arrays
            // describes one entry.
            foreach (KeyValuePair<Key, Value> item in this)
            {
                keys.Add(item.Key);
                values.Add(item.Value);
            }

            // The arrays are replaced outright, so entries removed since the last save don't
            // linger in the serialized data.
            this.keys = keys.ToArray();
            this.values = values.ToArray();
        }
        #region IDictionary<Key, Value, Serializer>
        

        /// <summary>
        /// Gets or sets the value with the given key.
        /// </summary>
        /// <param name="key">
        /// The unique identifier for the value.
        /// </param>
        /// <returns>
        /// The value associated with that key.
        /// </returns>
        public Value this[Key key]
        {
            // The getter throws KeyNotFoundException for a missing key; the setter adds a new
            // entry or overwrites an existing one.
            get { return ((IDictionary<Key, Value>)_dict)[key]; }
            set { ((IDictionary<Key, Value>)_dict)[key] = value; }
        }

        /// <summary>
        /// Gets the number of entries in the dictionary.
        /// </summary>
        public int Count
        {
            get { return ((ICollection<KeyValuePair<Key, Value>>)_dict).Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the dictionary is read only.
        /// </summary>
        public bool IsReadOnly
        {
            // Always false for the inner Dictionary, so the wrapper is always writable.
            get { return ((ICollection<KeyValuePair<Key, Value>>)_dict).IsReadOnly; }
        }

        /// <summary>
        /// Gets a collection containing all the keys in the dictionary.
        /// </summary>
        public ICollection<Key> Keys
        {
            // A live view of the inner dictionary's keys that reflects later changes. Changing the
            // dictionary while enumerating this view throws.
            get { return ((IDictionary<Key, Value>)_dict).Keys; }
        }

        /// <summary>
        /// Gets a collection containing all the values in the dictionary.
        /// </summary>
        public ICollection<Value> Values
        {
            get { return ((IDictionary<Key, Value>)_dict).Values; }
        }

        /// <summary>
        /// Adds a value with the given key to the dictionary.
        /// </summary>
        /// <param name="item">
        /// The key and value to add.
        /// </param>
        public void Add(KeyValuePair<Key, Value> item)
        {
            ((ICollection<KeyValuePair<Key, Value>>)_dict).Add(item);
        }

        /// <summary>
        /// Adds a value with the given key to the dictionary.
        /// </summary>
        /// <param name="key">
        /// The unique identifier for the value.
        /// </param>
        /// <param name="value">
        /// The value to be associated with the key.
        /// </param>
        public void Add(Key key, Value value)
        {
            ((IDictionary<Key, Value>)_dict).Add(key, value);
        }

        /// <summary>
        /// Removes all keys and values from the dictionary.
        /// </summary>
        public void Clear()
        {
            ((ICollection<KeyValuePair<Key, Value>>)_dict).Clear();
        }

        /// <summary>
        /// Determines whether a key/value pair is in the dictionary.
        /// </summary>
        /// <param name="item">
        /// The key/value pair to check.
        /// </param>
        /// <returns>
        /// <c>true</c> if the key/value pair is found in the dictionary,
        /// otherwise <c>false</c>.
        /// </returns>
        public bool Contains(KeyValuePair<Key, Value> item)
        {
            // Matches only when the key is present and its stored value equals item.Value under
            // the default equality comparer.
            return ((ICollection<KeyValuePair<Key, Value>>)_dict).Contains(item);
        }

        /// <summary>
        /// Determines whether the dictionary contains the given key.
        /// </summary>
        /// <param name="key">
        /// The unique identifier to check for.
        /// </param>
        /// <returns>
        /// <c>true</c> if the dictionary contains the key, otherwise <c>false</c>.
        /// </returns>
        public bool ContainsKey(Key key)
        {
            return ((IDictionary<Key, Value>)_dict).ContainsKey(key);
        }

        /// <summary>
        /// Copies the entries in the dictionary to an array starting at the given index.
        /// </summary>
        /// <param name="array">
        /// The array to copy to.
        /// </param>
        /// <param name="arrayIndex">
        /// The index to start copying at.
        /// </param>
        public void CopyTo(KeyValuePair<Key, Value>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<Key, Value>>)_dict).CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the dictionary.
        /// </summary>
        /// <returns>
        /// An enumerator for the dictionary.
        /// </returns>
        public IEnumerator<KeyValuePair<Key, Value>> GetEnumerator()
        {
            // Yields entries in the inner Dictionary's own order. OnBeforeSerialize relies on this
            // same enumerator.
            return ((IEnumerable<KeyValuePair<Key, Value>>)_dict).GetEnumerator();
        }

        /// <summary>
        /// Removes the key/value pair from the dictionary.
        /// </summary>
        /// <param name="item">
        /// The key/value pair to remove.
        /// </param>
        /// <returns>
        /// <c>true</c> if the key/value pair was found and removed.
        /// </returns>
        public bool Remove(KeyValuePair<Key, Value> item)
        {
            // Removes the entry only if the stored value also equals item.Value.
            return ((ICollection<KeyValuePair<Key, Value>>)_dict).Remove(item);
        }

        /// <summary>
        /// Removes the entry with the given key from the dictionary.
        /// </summary>
        /// <param name="key">
        /// The key of the entry to remove.
        /// </param>
        /// <returns>
        /// <c>true</c> if the entry was found and removed.
        /// </returns>
        public bool Remove(Key key)
        {
            // Returns false rather than throwing when the key is absent.
            return ((IDictionary<Key, Value>)_dict).Remove(key);
        }

        /// <summary>
        /// Gets the value with the given key.
        /// </summary>
        /// <param name="key">
        /// The unique identifier to lookup.
        /// </param>
        /// <param name="value">
        /// The variable to store the output value in if the key is found.
        /// </param>
        /// <returns>
        /// <c>true</c> if the key is found and a matching value is returned,
        /// otherwise <c>false</c>.
        /// </returns>
        public bool TryGetValue(Key key, out Value value)
        {
            // On a miss, value is set to default(Value) and false is returned.
            return ((IDictionary<Key, Value>)_dict).TryGetValue(key, out value);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the dictionary.
        /// </summary>
        /// <returns>
        /// An enumerator for the dictionary.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic path used by foreach over a plain IEnumerable; it returns the same
            // enumerator as the generic version.
            return ((IEnumerable<KeyValuePair<Key, Value>>)_dict).GetEnumerator();
        }

        #endregion
    }
}
