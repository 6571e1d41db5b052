/*
 * The player's settings: music, sound and notifications on or off, and the tab last selected in
 * each tab view that keeps one. Kept in the player storage (Serialize); music and sound are also
 * mirrored to PlayerPrefs "MusicOn"/"SoundOn" (1 or 0), which give the defaults for a fresh
 * storage, so they survive a new game. Every change fires PreferenceChangedEvent with its key.
 */
using System;
using System.Collections.Generic;
using StorageHelpers;
using TCG.Utilities;
using UnityEngine;

namespace TCG.Controller
{
    public class GamePreferences : IController
    {
        private const string MusicOnKey = "MusicOn";
        private const string SoundOnKey = "SoundOn";
        private const string NotificationsOnKey = "NotificationsOn";
        private const string LastSelectedTabsKey = "LastSelectedTabs";

        public event Action<string> PreferenceChangedEvent;

        private bool _musicOn;
        private bool _soundOn;
        private bool _notificationsOn;
        private Dictionary<string, long> _lastSelectedTabs;

        public GamePreferences(Dictionary<string, object> storage)
        {
            Deserialize(storage);
        }

        public bool MusicOn
        {
            get { return _musicOn; }
            set
            {
                _musicOn = value;
                PlayerPrefs.SetInt(MusicOnKey, value ? 1 : 0);
                PreferenceChangedEvent.Fire(MusicOnKey);
            }
        }

        public bool SoundOn
        {
            get { return _soundOn; }
            set
            {
                _soundOn = value;
                PlayerPrefs.SetInt(SoundOnKey, value ? 1 : 0);
                PreferenceChangedEvent.Fire(SoundOnKey);
            }
        }

        public bool NotificationsOn
        {
            get { return _notificationsOn; }
            set
            {
                _notificationsOn = value;
                PreferenceChangedEvent.Fire(NotificationsOnKey);
            }
        }

        /// <summary>
        /// -1 when no tab was saved under the key.
        /// </summary>
        public int GetLastSelectedTab(string tabViewKey)
        {
            long index;
            return _lastSelectedTabs.TryGetValue(tabViewKey, out index) ? (int)index : -1;
        }

        public void SetLastSelectedTab(string tabViewKey, int index)
        {
            _lastSelectedTabs[tabViewKey] = index;
            PreferenceChangedEvent.Fire(LastSelectedTabsKey);
        }

        public void Delete()
        {
        }

        public Dictionary<string, object> Serialize()
        {
            var entry = new Dictionary<string, object>();
            DictionaryField.Set(entry, MusicOnKey, _musicOn);
            DictionaryField.Set(entry, SoundOnKey, _soundOn);
            DictionaryField.Set(entry, NotificationsOnKey, _notificationsOn);
            SubDictionary.Set(entry, LastSelectedTabsKey, new Dictionary<string, long>(_lastSelectedTabs));
            return entry;
        }

        private void Deserialize(Dictionary<string, object> storage)
        {
            _musicOn = DictionaryField.Get(storage, PlayerPrefs.GetInt(MusicOnKey, 1) == 1, MusicOnKey);
            _soundOn = DictionaryField.Get(storage, PlayerPrefs.GetInt(SoundOnKey, 1) == 1, SoundOnKey);
            _notificationsOn = DictionaryField.Get(storage, true, NotificationsOnKey);
            _lastSelectedTabs = new Dictionary<string, long>(SubDictionary.Get(storage, new Dictionary<string, long>(), LastSelectedTabsKey));
        }
    }
}
