/*
 * Decides whether this installation's version is barred from play, using per-version lock dates
 * from the game properties. A version is locked once the current UTC time reaches its date. Locked
 * versions are remembered in a list that is restored from and written back to the controller's
 * storage dictionary. The remembered list only speeds up the answer while the version still
 * appears in the properties. Once a version is removed from the lock dates it is no longer locked.
 */
using System;
using System.Collections.Generic;

using StorageHelpers;

using TCG.Properties;

namespace TCG.Controller
{
    /// <summary>
    /// Stores and checks for any data that pertains to game locks, such as
    /// version locked installations (smart banning).
    /// </summary>
    public class GameLockController : IController
    {
        private const string LockedVersionsKey = "LockedVersions";
        
        private global::TCG.Properties.GameProperties _properties;
        private List<string> _lockedVersions;
        
        public GameLockController(Dictionary<string, object> storage)
        {
            // The list is restored before the properties object is created. Both are ready before
            // any IsInstallLocked call, which reads both.
            Deserialize(storage);
            _properties = new global::TCG.Properties.GameProperties();
        }
        
        public void Delete()
        {

        }
        
        /// <summary>
        /// Checks if the installation of the app is locked; which would then mean
        /// to show a banning screen.
        /// </summary>
        /// <returns>True if the app should be locked.</returns>
        public bool IsInstallLocked()
        {
            // Checks the same version string that WebClient reports as game_version.
            return IsInstallLocked("1.4.5");
        }

        /// <summary>
        /// Checks if the installation of the given version is locked; which would then mean
        /// to show a banning screen.
        /// </summary>
        /// <returns>Whether or not to block the user with a popup.</returns>
        public bool IsInstallLocked(string version)
        {
            // Skip if the version is already locked from somewhere else.
            if (_lockedVersions.Contains(version) && StillInProperties(version))
                return true;
            
            // Otherwise, check in normal way.
            if (ShouldLock(version, DateTime.UtcNow))
            {
                _lockedVersions.Add(version);
                return true;
            }
            
            // Otherwise, we can skip.
            return false;
        }
        
        private bool ShouldLock(string version, DateTime atUTCTime)
        {            
            // The dictionary is fetched on each call, so the latest lock dates from the properties
            // apply.
            Dictionary<string, DateTime> dates = _properties.VersionLockDates;

            if (!dates.ContainsKey(version)) return false;
            
            DateTime dt = dates[version];
            // The comparison is inclusive, so the exact lock moment already counts as locked.
            // Versions absent from the dictionary are never locked.
            return atUTCTime >= dt;
        }

        private bool StillInProperties(string version)
        {
            return _properties.VersionLockDates.ContainsKey(version);
        }
        
        private void Deserialize(Dictionary<string, object> storage)
        {
            // Create lists first, so Nullpointers are surely no problem.
            _lockedVersions = SubList<string>.DeserializeOrCreateList(storage, LockedVersionsKey);
        }        
        
        /// <summary>
        /// Only the locked-version list is persisted. The lock dates always come fresh from the
        /// properties.
        /// </summary>
        public Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> entry = new Dictionary<string, object>();
            DictionaryField.Set(entry, LockedVersionsKey, SubList<string>.ToStorage(_lockedVersions));

            return entry;
        }
    }
}
