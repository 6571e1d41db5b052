/*
 * Compares the game's version with the versions the balance properties name: below
 * game.requiredVersion an update is required, below game.latestVersion one is available. It also
 * remembers the version that last ran; a player updating from an older version is owed the
 * one-time leaderboard gift pack until SetGaveLeaderboardTransitionGift is called.
 */
using System;
using System.Collections.Generic;
using StorageHelpers;
using TCG.Properties;

namespace TCG.Controller
{
    public class VersionUpdateController : IController
    {
        public const string GameVersion = "1.4.5";

        private const string LastRunVersionKey = "LastRunVersion";
        private const string ShouldGiveGiftKey = "ShouldGiveLeaderboardTransitionGift";

        private string _lastRunVersion;

        public VersionUpdateController(Dictionary<string, object> storage)
        {
            _lastRunVersion = DictionaryField.Get(storage, string.Empty, LastRunVersionKey);
            ShouldGiveLeaderboardTransitionGift = DictionaryField.Get(storage, false, ShouldGiveGiftKey);
        }

        public bool UpdateRequired
        {
            get { return CompareVersions(GameVersion, new GameProperties().RequiredVersion) < 0; }
        }

        public bool UpdateAvailable
        {
            get { return CompareVersions(GameVersion, new GameProperties().LatestVersion) < 0; }
        }

        public bool ShouldGiveLeaderboardTransitionGift { get; private set; }

        public void Initialize()
        {
            if (!string.IsNullOrEmpty(_lastRunVersion) && CompareVersions(_lastRunVersion, GameVersion) < 0)
            {
                ShouldGiveLeaderboardTransitionGift = true;
            }
            _lastRunVersion = GameVersion;
        }

        public void SetGaveLeaderboardTransitionGift()
        {
            ShouldGiveLeaderboardTransitionGift = false;
        }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            DictionaryField.Set(storage, LastRunVersionKey, _lastRunVersion);
            DictionaryField.Set(storage, ShouldGiveGiftKey, ShouldGiveLeaderboardTransitionGift);
            return storage;
        }

        public void Delete()
        {
        }

        /// <summary>
        /// Compares dotted version numbers part by part; an empty version is lower than any other.
        /// </summary>
        public static int CompareVersions(string lhs, string rhs)
        {
            string[] left = (lhs ?? string.Empty).Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            string[] right = (rhs ?? string.Empty).Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < Math.Max(left.Length, right.Length); i++)
            {
                int l = 0, r = 0;
                if (i < left.Length) int.TryParse(left[i], out l);
                if (i < right.Length) int.TryParse(right[i], out r);
                if (l != r)
                {
                    return l.CompareTo(r);
                }
            }
            return left.Length == 0 && right.Length > 0 ? -1 : 0;
        }
    }
}
