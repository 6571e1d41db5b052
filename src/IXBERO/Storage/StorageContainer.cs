/*
 * The stored data of one lifecycle: a root dictionary whose entries are named sub-dictionaries.
 */
using System.Collections.Generic;
using StorageHelpers;

namespace IXBERO.Storage
{
    public class StorageContainer
    {
        public StorageContainer(Dictionary<string, object> root)
        {
            Root = root;
        }

        public Dictionary<string, object> Root { get; private set; }

        /// <summary>
        /// Returns the sub-dictionary stored under key, creating it when missing.
        /// </summary>
        public Dictionary<string, object> GetDictionary(string key)
        {
            return SubDictionary.GetOrCreate(Root, key);
        }
    }
}
