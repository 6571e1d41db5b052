/*
 * One tournament as the server describes it: its id, end time, whether the player entered, the
 * player's trophies and the league tiers. The league the player stands in is the highest one whose
 * trophy minimum is reached.
 */
using System;
using System.Collections.Generic;
using GameSparks.Core;

namespace TCG.GameSparks
{
    /// <summary>
    /// Built either from the server's GSData or, through Deserialize, from local storage, and the
    /// two sources store the end time in different units.
    /// </summary>
    public class Tournament : StorageHelpers.IDictionaryStored
    {
        private const string IdKey = "Id";
        private const string EndTimeKey = "EndTime";
        private const string EnteredKey = "Entered";
        private const string TrophiesKey = "Trophies";
        private const string LeaguesKey = "Leagues";
        /// <summary>
        /// The server sends end times as milliseconds since this epoch in UTC.
        /// </summary>
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public Tournament()
        {
            // A tournament made this way has an empty id, no leagues, zero trophies, is not
            // entered and ends at DateTime.MinValue.
            Id = string.Empty;
            Leagues = new List<League>();
        }

        public Tournament(GSData data) : this()
        {
            // Each field missing from the data falls back to a default: an empty id, a
            // DateTime.MinValue end time, not entered, zero trophies and no leagues.
            Id = data.GetString(IdKey) ?? string.Empty;
            long? endTime = data.GetLong(EndTimeKey);
            // Example: an end time of 86400000 gives one day after the epoch.
            EndTimeUtc = endTime.HasValue ? Epoch.AddMilliseconds(endTime.Value) : DateTime.MinValue;
            bool? entered = data.GetBoolean(EnteredKey);
            Entered = entered.HasValue && entered.Value;
            int? trophies = data.GetInt(TrophiesKey);
            Trophies = trophies.HasValue ? trophies.Value : 0;
            List<GSData> leagues = data.GetGSDataList(LeaguesKey);
            if (leagues != null)
            {
                foreach (var leagueData in leagues)
                {
                    var league = new League(leagueData);
                    // Each league's Index is its position in the server's list, which
                    // CurrentLeagueIndex, LeagueIconIndex and the rewards controller's league loop
                    // all rely on.
                    league.SetIndex(Leagues.Count);
                    Leagues.Add(league);
                }
            }
        }

        public string Id { get; private set; }
        public DateTime EndTimeUtc { get; private set; }
        public bool Entered { get; private set; }
        public int Trophies { get; private set; }
        public List<League> Leagues { get; private set; }

        /// <summary>
        /// Index of the highest league the trophies reach, -1 below the first.
        /// </summary>
        public int CurrentLeagueIndex
        {
            get
            {
                // Goes through the leagues in list order and keeps the index of the last one whose
                // minimum the trophies reach, so with ascending minimums this is the highest
                // league reached. With minimums 0, 100 and 250 and 180 trophies it returns 1. With
                // no leagues, or trophies below every minimum, it stays -1.
                int index = -1;
                foreach (var league in Leagues)
                {
                    if (Trophies >= league.MinimumTrophies)
                    {
                        index = league.Index;
                    }
                }
                return index;
            }
        }

        /// <summary>
        /// The player's trophies after a tournament battle; the first result enters the player.
        /// </summary>
        public void SetTrophies(int trophies)
        {
            Trophies = trophies;
            // A battle result means the player took part, so the tournament counts as entered from
            // then on.
            Entered = true;
        }

        public int LeagueIconIndex(League league)
        {
            return league.Index;
        }

        public void Deserialize(Dictionary<string, object> storage)
        {
            Id = StorageHelpers.DictionaryField.Get(storage, string.Empty, IdKey);
            // Storage keeps the end time as DateTime ticks, not the server's epoch milliseconds,
            // and Serialize writes Ticks, so the two must change together. A missing value gives
            // tick 0, which is DateTime.MinValue.
            EndTimeUtc = new DateTime(StorageHelpers.DictionaryField.Get(storage, 0L, EndTimeKey), DateTimeKind.Utc);
            Entered = StorageHelpers.DictionaryField.Get(storage, false, EnteredKey);
            Trophies = StorageHelpers.DictionaryField.Get(storage, 0, TrophiesKey);
            // Leagues come back with whatever Index each stored League holds; they are not
            // renumbered here.
            Leagues = StorageHelpers.SubListDictionary<League>.FromStorage(storage, LeaguesKey);
        }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            StorageHelpers.DictionaryField.Set(storage, IdKey, Id);
            StorageHelpers.DictionaryField.Set(storage, EndTimeKey, EndTimeUtc.Ticks);
            StorageHelpers.DictionaryField.Set(storage, EnteredKey, Entered);
            StorageHelpers.DictionaryField.Set(storage, TrophiesKey, Trophies);
            StorageHelpers.DictionaryField.Set(storage, LeaguesKey, StorageHelpers.SubListDictionary<League>.ToStorage(Leagues));
            return storage;
        }
    }
}
