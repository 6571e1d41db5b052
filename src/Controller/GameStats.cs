/*
 * Statistics the studio web API receives with every player-data call: the player's level,
 * currencies and card count, the minutes played (counted while the app is in the foreground) and
 * the split-test groups the player was put in, and what the server needs to offer the player to
 * others as a tournament opponent: the display name (while logged in), the trophies in the current
 * tournament and the battle deck ("card:level" joined by commas). The minutes and the groups are
 * saved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using StorageHelpers;

namespace TCG.Controller
{
    public class GameStats : IController
    {
        private const string MinutesPlayedKey = "MinutesPlayed";
        private const string SplitTestsKey = "SplitTests";

        private double _minutesPlayedBefore;
        private DateTime _sessionStart;
        private bool _paused;

        public GameStats(Dictionary<string, object> storage)
        {
            _minutesPlayedBefore = DictionaryField.Get(storage, 0.0, MinutesPlayedKey);
            SplitTestStats = new SplitTests(SubDictionary.Get(storage, new Dictionary<string, string>(), SplitTestsKey));
            _sessionStart = DateTime.UtcNow;
        }

        public SplitTests SplitTestStats { get; private set; }

        public int Level
        {
            get { return RootController.Instance.Player.Level; }
        }

        public double MinutesPlayed
        {
            get { return _minutesPlayedBefore + (_paused ? 0 : (DateTime.UtcNow - _sessionStart).TotalMinutes); }
        }

        public void OnApplicationPause(bool pause)
        {
            if (pause == _paused)
            {
                return;
            }
            if (pause)
            {
                _minutesPlayedBefore = MinutesPlayed;
            }
            else
            {
                _sessionStart = DateTime.UtcNow;
            }
            _paused = pause;
        }

        /// <summary>
        /// The stats as form fields. The keys carry a "stats_" or "ab_" prefix so they never clash
        /// with the identity fields WebClient adds.
        /// </summary>
        public Dictionary<string, string> ToStringStringDictionary()
        {
            var player = RootController.Instance.Player;
            var result = new Dictionary<string, string>();
            result["stats_level"] = Level.ToString(CultureInfo.InvariantCulture);
            result["stats_minutesplayed"] = ((long)MinutesPlayed).ToString(CultureInfo.InvariantCulture);
            result["stats_coins"] = player.Coins.ToString(CultureInfo.InvariantCulture);
            result["stats_diamonds"] = player.Diamonds.ToString(CultureInfo.InvariantCulture);
            result["stats_cards"] = player.FoundCardCollection.Count.ToString(CultureInfo.InvariantCulture);
            var authenticator = RootController.Instance.GameSparksControllerForever.Authenticator;
            var tournament = RootController.Instance.GameSparksControllerGame.TournamentController.CurrentTournament;
            result["stats_name"] = authenticator.IsLoggedIn && authenticator.DisplayName != null ? authenticator.DisplayName : string.Empty;
            result["stats_trophies"] = (tournament == null ? 0 : tournament.Trophies).ToString(CultureInfo.InvariantCulture);
            result["stats_battle_deck"] = string.Join(",", player.ActiveBattleDeck.ConvertAll(card => card.Name + ":" + card.Level.ToString(CultureInfo.InvariantCulture)));
            foreach (var choice in SplitTestStats.Choices)
            {
                result["ab_" + choice.Key] = choice.Value;
            }
            return result;
        }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            DictionaryField.Set(storage, MinutesPlayedKey, MinutesPlayed);
            SubDictionary.Set(storage, SplitTestsKey, SplitTestStats.Choices);
            return storage;
        }

        public void Delete()
        {
        }

        public class SplitTests
        {
            public SplitTests(Dictionary<string, string> choices)
            {
                Choices = choices;
            }

            public Dictionary<string, string> Choices { get; private set; }

            public void SetChoice(string test, string group)
            {
                Choices[test] = group;
            }
        }
    }
}
