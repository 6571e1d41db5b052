/*
 * Keeps the storage format version of the saved data. Each root dictionary records the format
 * version it was written in under "MigratorVersion". Version 1 is the first format, so Migrate has
 * no steps to run yet and only records it.
 */
using System.Collections.Generic;
using IXBERO.Storage;
using StorageHelpers;

namespace TCG.Migration
{
    public class MigrationController
    {
        private const string MigratorVersionKey = "MigratorVersion";
        private const int CurrentVersion = 1;

        private readonly Dictionary<StorageLifecycle, Dictionary<string, object>> _storages;

        public MigrationController(Dictionary<StorageLifecycle, Dictionary<string, object>> storages)
        {
            _storages = storages;
        }

        /// <summary>
        /// The storage format version the game's data is in.
        /// </summary>
        public int MigratorVersion
        {
            get { return CurrentVersion; }
        }

        public void Migrate()
        {
            // Data of every version so far has the current format, so only the version is
            // recorded.
            Serialize();
        }

        /// <summary>
        /// Records the current version in every root dictionary.
        /// </summary>
        public Dictionary<string, object> Serialize()
        {
            foreach (var storage in _storages.Values)
            {
                storage.Set(MigratorVersionKey, CurrentVersion);
            }
            var result = new Dictionary<string, object>();
            result.Set(MigratorVersionKey, CurrentVersion);
            return result;
        }

        public void Delete()
        {
        }
    }
}
