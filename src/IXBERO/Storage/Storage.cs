/*
 * The game's local save. Each lifecycle has a root dictionary that callers read and change in
 * place; SaveAll and SaveLifecycle write them as text files under
 * Application.persistentDataPath/Storage. Player data is kept per player key, so switching
 * players switches files. Session data lives in memory only and starts empty with each
 * NewSession, which also drops everything loaded so it is read again from the files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace IXBERO.Storage
{
    public static class Storage
    {
        private const string FolderName = "Storage";
        private const string FileExtension = ".json";
        private const string PlayerFilePrefix = "Player-";
        private const string DefaultPlayerKey = "Player";

        private static readonly Dictionary<StorageLifecycle, StorageContainer> _loaded = new Dictionary<StorageLifecycle, StorageContainer>();
        private static string _playerKey = DefaultPlayerKey;

        public static void NewSession()
        {
            // Unsaved changes in memory are dropped along with everything else, and the next Get
            // of each lifecycle reads its file again, or starts empty for Session.
            _loaded.Clear();
        }

        /// <summary>
        /// Makes playerKey the current player. Its saved data is loaded, or it starts empty; with
        /// carryOverCurrentData the current player's data becomes the new player's instead.
        /// </summary>
        public static void ChangePlayer(string playerKey, bool carryOverCurrentData)
        {
            // With the same key nothing is dropped or reloaded, whatever carryOverCurrentData
            // says.
            if (playerKey == _playerKey)
            {
                return;
            }
            // Get runs before the key changes, so it returns the old player's container, from
            // memory or from the old player's file.
            StorageContainer current = carryOverCurrentData ? Get(StorageLifecycle.Player) : null;
            _playerKey = playerKey;
            // With the entry gone, the next Get loads the file named after the new key.
            _loaded.Remove(StorageLifecycle.Player);
            if (current != null)
            {
                // The carried container now counts as the new player's, so the next save writes it
                // to the new player's file and leaves the old player's file as it was.
                _loaded[StorageLifecycle.Player] = current;
            }
        }

        public static StorageContainer Get(StorageLifecycle lifecycle)
        {
            StorageContainer container;
            if (!_loaded.TryGetValue(lifecycle, out container))
            {
                // Load returns an empty dictionary when the file is missing or cannot be read.
                // That empty container is kept like any loaded one, and a later save writes it to
                // the file.
                container = new StorageContainer(Load(lifecycle));
                _loaded[lifecycle] = container;
            }
            return container;
        }

        /// <summary>
        /// Deletes the game's and every player's data, saved and in memory, and the session data.
        /// Forever and Purchases data are kept.
        /// </summary>
        public static void NewGame()
        {
            // Purchases and Forever stay loaded and on disk. With Player removed, the next Get
            // looks for the current player's file, which the loop below deletes, so that player
            // starts empty.
            _loaded.Remove(StorageLifecycle.Session);
            _loaded.Remove(StorageLifecycle.Game);
            _loaded.Remove(StorageLifecycle.Player);
            DeleteFile(GetFilePath(StorageLifecycle.Game));
            if (Directory.Exists(GetFolder()))
            {
                // The pattern Player-*.json matches every player's file, the current player's
                // included.
                foreach (var file in Directory.GetFiles(GetFolder(), PlayerFilePrefix + "*" + FileExtension))
                {
                    DeleteFile(file);
                }
            }
        }

        public static void SaveAll()
        {
            foreach (var lifecycle in new List<StorageLifecycle>(_loaded.Keys))
            {
                SaveLifecycle(lifecycle);
            }
        }

        public static void SaveLifecycle(StorageLifecycle lifecycle)
        {
            StorageContainer container;
            // Session is never written. A lifecycle that was not loaded this session is skipped as
            // well, so its file stays untouched.
            if (lifecycle == StorageLifecycle.Session || !_loaded.TryGetValue(lifecycle, out container))
            {
                return;
            }
            var path = GetFilePath(lifecycle);
            try
            {
                Directory.CreateDirectory(GetFolder());
                // The text goes to a .tmp file first and is then copied over the target. If the
                // write throws, the previous file is still there, and the catch only logs, so
                // callers never see the exception.
                var temporaryPath = path + ".tmp";
                File.WriteAllText(temporaryPath, DictToString(container.Root));
                File.Copy(temporaryPath, path, true);
                File.Delete(temporaryPath);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Could not save {0} storage to {1}: {2}", lifecycle, path, e.Message);
            }
        }

        public static bool HasStorageForPlayer(string playerKey)
        {
            StorageContainer container;
            // The in-memory data only counts for the current player and only when its root has
            // entries. An empty or unloaded container falls through to the file check, so a new
            // player with no file gives false.
            if (playerKey == _playerKey && _loaded.TryGetValue(StorageLifecycle.Player, out container) && container.Root.Count > 0)
            {
                return true;
            }
            return File.Exists(GetPlayerFilePath(playerKey));
        }

        public static string DictToString(Dictionary<string, object> dictionary)
        {
            return StorageText.Write(dictionary);
        }

        public static Dictionary<string, object> StringToDict(string text)
        {
            return StorageText.Read(text);
        }

        private static Dictionary<string, object> Load(StorageLifecycle lifecycle)
        {
            if (lifecycle == StorageLifecycle.Session)
            {
                return new Dictionary<string, object>();
            }
            var path = GetFilePath(lifecycle);
            if (!File.Exists(path))
            {
                return new Dictionary<string, object>();
            }
            try
            {
                // Any exception from reading or parsing is logged, and the lifecycle starts with
                // empty data.
                return StringToDict(File.ReadAllText(path));
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Could not read {0} storage from {1}: {2}", lifecycle, path, e.Message);
                return new Dictionary<string, object>();
            }
        }

        private static void DeleteFile(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Could not delete {0}: {1}", path, e.Message);
            }
        }

        private static string GetFolder()
        {
            return Path.Combine(Application.persistentDataPath, FolderName);
        }

        private static string GetFilePath(StorageLifecycle lifecycle)
        {
            if (lifecycle == StorageLifecycle.Player)
            {
                return GetPlayerFilePath(_playerKey);
            }
            // The file is named after the enum value, so Game gives Game.json and Forever gives
            // Forever.json.
            return Path.Combine(GetFolder(), lifecycle + FileExtension);
        }

        private static string GetPlayerFilePath(string playerKey)
        {
            // The key is percent-escaped, so "a/b" gives Player-a%2Fb.json rather than a
            // subfolder.
            return Path.Combine(GetFolder(), PlayerFilePrefix + Uri.EscapeDataString(playerKey) + FileExtension);
        }
    }
}
