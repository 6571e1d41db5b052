// Stand-in for the game's GameSparks server (its cloud code), written for this port: the tournament part.
// It holds the current tournament as plain data: its id, its end time (milliseconds since 1970) and its
// leagues, each with its minimum trophies ("MinTrophies"), the rewards for reaching it ("Rewards") and
// the rewards for ending the tournament in it ("TournamentRewards"); and the tournament's leaderboard,
// which holds each entered player's trophies, highest first. GetTournament answers the tournament with
// this player's trophies ("Entered" once a result came in). TournamentBattleEnded keeps the trophies a
// tournament battle left the player with. Once the end time has passed, each entered player is owed the
// end rewards of the league reached, a new tournament starts, and the player's next GetTournament hands
// them over once ("TournamentRewards"). The state is kept in the server folder ("tournament").
using System;
using System.Collections.Generic;
using GameSparks.Core;
using StandIns;

namespace GameSparks.Server
{
    public static partial class GameSparksServer
    {
        private const string TournamentFile = "tournament";
        private const long TournamentMilliseconds = 7L * 24 * 60 * 60 * 1000;
        private const string TournamentLeagues = @"[
            { ""MinTrophies"": 0, ""Rewards"": {}, ""TournamentRewards"": { ""Coins"": 100 } },
            { ""MinTrophies"": 30, ""Rewards"": { ""Diamonds"": 10 }, ""TournamentRewards"": { ""Coins"": 300, ""Diamonds"": 10 } },
            { ""MinTrophies"": 100, ""Rewards"": { ""Diamonds"": 20, ""Pack"": ""Bronze"" }, ""TournamentRewards"": { ""Coins"": 600, ""Diamonds"": 20, ""Pack"": ""Bronze"" } },
            { ""MinTrophies"": 300, ""Rewards"": { ""Diamonds"": 50, ""Pack"": ""Silver"" }, ""TournamentRewards"": { ""Coins"": 1000, ""Diamonds"": 50, ""Pack"": ""Silver"" } }
        ]";

        private static Dictionary<string, object> _tournamentState;

        private static void ResetTournament()
        {
            _tournamentState = null;
        }

        /// <summary>Moves the current tournament's end time (for a test of a tournament's end).</summary>
        public static void SetTournamentEnd(DateTime endUtc)
        {
            CurrentTournament()["EndTime"] = Millis(endUtc);
            ServerFolder.Save(TournamentFile, _tournamentState);
        }

        /// <summary>Answers the tournament events, or null for any other event.</summary>
        private static GSData HandleTournament(User user, string eventKey, GSData request)
        {
            switch (eventKey)
            {
                case "GetTournament":
                    return GetTournament(user);
                case "TournamentBattleEnded":
                    return TournamentBattleEnded(user, request);
                default:
                    return null;
            }
        }

        private static GSData GetTournament(User user)
        {
            var tournament = new Dictionary<string, object>(CurrentTournament());
            var entry = LeaderboardEntry(user.Id);
            tournament["Entered"] = entry != null;
            tournament["Trophies"] = entry == null ? 0L : entry["Trophies"];
            var script = new Dictionary<string, object>();
            script["Tournament"] = tournament;
            var owed = (Dictionary<string, object>)_tournamentState["Owed"];
            object rewards;
            if (owed.TryGetValue(user.Id, out rewards))
            {
                script["TournamentRewards"] = rewards;
                owed.Remove(user.Id);
                ServerFolder.Save(TournamentFile, _tournamentState);
            }
            return Reply(script);
        }

        private static GSData TournamentBattleEnded(User user, GSData request)
        {
            if (request.GetString("TournamentId") != (string)CurrentTournament()["Id"])
            {
                return Error("TournamentId", "ENDED");
            }
            var entry = LeaderboardEntry(user.Id);
            var leaderboard = (List<object>)_tournamentState["Leaderboard"];
            if (entry == null)
            {
                entry = new Dictionary<string, object>();
                entry["userId"] = user.Id;
                leaderboard.Add(entry);
            }
            entry["userName"] = user.DisplayName;
            entry["Trophies"] = request.GetLong("Trophies") ?? 0L;
            leaderboard.Sort((a, b) => ((long)((Dictionary<string, object>)b)["Trophies"]).CompareTo((long)((Dictionary<string, object>)a)["Trophies"]));
            ServerFolder.Save(TournamentFile, _tournamentState);
            return Reply(null);
        }

        /// <summary>
        /// The current tournament, loaded on first use; a tournament whose end time has passed is
        /// ended first.
        /// </summary>
        private static Dictionary<string, object> CurrentTournament()
        {
            if (_tournamentState == null)
            {
                _tournamentState = ServerFolder.Load(TournamentFile);
            }
            if (_tournamentState == null)
            {
                _tournamentState = new Dictionary<string, object>();
                _tournamentState["Number"] = 0L;
                _tournamentState["Owed"] = new Dictionary<string, object>();
                StartTournament();
            }
            else if ((long)((Dictionary<string, object>)_tournamentState["Tournament"])["EndTime"] <= Millis(DateTime.UtcNow))
            {
                EndTournament();
            }
            return (Dictionary<string, object>)_tournamentState["Tournament"];
        }

        private static void EndTournament()
        {
            var leagues = (List<object>)((Dictionary<string, object>)_tournamentState["Tournament"])["Leagues"];
            var owed = (Dictionary<string, object>)_tournamentState["Owed"];
            foreach (Dictionary<string, object> entry in (List<object>)_tournamentState["Leaderboard"])
            {
                Dictionary<string, object> reached = null;
                foreach (Dictionary<string, object> league in leagues)
                {
                    if ((long)entry["Trophies"] >= (long)league["MinTrophies"])
                    {
                        reached = league;
                    }
                }
                if (reached != null)
                {
                    var rewards = new Dictionary<string, object>();
                    rewards["MinTrophies"] = reached["MinTrophies"];
                    rewards["Rewards"] = reached["TournamentRewards"];
                    owed[(string)entry["userId"]] = rewards;
                }
            }
            StartTournament();
        }

        private static void StartTournament()
        {
            long number = (long)_tournamentState["Number"] + 1;
            var tournament = new Dictionary<string, object>();
            tournament["Id"] = "tournament" + number;
            tournament["EndTime"] = Millis(DateTime.UtcNow) + TournamentMilliseconds;
            tournament["Leagues"] = GSJson.From(TournamentLeagues);
            _tournamentState["Number"] = number;
            _tournamentState["Tournament"] = tournament;
            _tournamentState["Leaderboard"] = new List<object>();
            ServerFolder.Save(TournamentFile, _tournamentState);
        }

        private static Dictionary<string, object> LeaderboardEntry(string userId)
        {
            foreach (Dictionary<string, object> entry in (List<object>)_tournamentState["Leaderboard"])
            {
                if ((string)entry["userId"] == userId)
                {
                    return entry;
                }
            }
            return null;
        }
    }
}
