/*
 * Fetches a page of the global score leaderboard from the game backend and turns it into
 * Leaderboard objects. Each request first runs through the authenticator's TryAuthenticated and
 * then checks the connection. It sends a script event with the short code, count, offset and the
 * around-me and friends-only flags, and maps each returned row into a LeaderboardEntry. Errors
 * arrive as a LeaderboardResult with a GSError and a null leaderboard. An empty or absent row list
 * counts as a success with zero entries.
 */
using System;
using GameSparks;
using GameSparks.Api.Requests;
using TCG.Model;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;
using TCG.Utilities;
using TCG.ExtensionMethods;

namespace TCG.GameSparks
{
	public class LeaderboardsController: GameSparksControllerBase
	{
		public class LeaderboardEntry
		{
		    /// <summary>
		    /// Missing numbers become 0: a row with a null rank and a primary of 42 yields Rank 0
		    /// and Primary 42. An empty deck string produces an empty BattleDeck without any
		    /// parsing.
		    /// </summary>
		    public LeaderboardEntry(string displayName, string userId, long? rank, string deck, long? primary, long? secondary, long? tertiary, long? quaternary)
			{
                DisplayName = displayName;
                UserId = userId;
                Rank       = rank       ?? 0;
                Primary     = primary     ?? 0;
                Secondary   = secondary   ?? 0;
                Tertiary    = tertiary    ?? 0;
                Quaternary  = quaternary  ?? 0;
                Deck = string.IsNullOrEmpty(deck)
                    ? new BattleDeck(new List<PlayerCard>())
                    : GSDataToBattleDeck(GSDataFromDeckString(deck));
			}

            public string DisplayName { get; private set; }

            public string UserId { get; private set; }

            public long Primary { get; private set; }

            public long Secondary { get; private set; }

            public long Tertiary { get; private set; }

            public long Quaternary { get; private set; }

            public long Rank { get; private set; }

		    public BattleDeck Deck { get; private set; }

		    /// <summary>
		    /// Parses the deck JSON. Anything that is not a JSON object, such as an array or a bare
		    /// number, is logged and replaced by an empty GSData.
		    /// </summary>
		    public static GSData GSDataFromDeckString(string deckString)
		    {
                var data = GSJson.From(deckString);
                var dictionary = data as IDictionary<string, object>;
                if(dictionary == null)
                {
                    Debug.LogErrorFormat("[GS] Received invalid string in leaderboardEntry.Deck:\n{0}", deckString);
                    return new GSData();
                }
                return new GSData(dictionary);
		    }
		}

		public class Leaderboard
		{
			public Leaderboard(IList<LeaderboardEntry> entries)
			{
				Entries = entries;
			}

			public IList<LeaderboardEntry> Entries { get; private set; }

			public int Count
			{
				get { return Entries.Count; }
			}
		}

		public class LeaderboardResult: Result
		{
			public LeaderboardResult(GSError error, Leaderboard leaderboard): base(error)
			{
				Leaderboard = leaderboard;
			}

			public Leaderboard Leaderboard { get; private set; }
		}

		private GameSparksAuthenticator _auth;

		public LeaderboardsController(GameSparksAuthenticator authenticator)
		{
			_auth = authenticator;
		}

        /// <summary>
        /// Public entry point that fixes the leaderboard to the GlobalScoreLB short code.
        /// entryOffset defaults to 0, and both filters stay off unless requested.
        /// </summary>
        public void GetLeaderboardData(int entryCount, int entryOffset = 0, bool aroundMe = false, bool friendsOnly = false, Action<LeaderboardResult> callback = null) {
			GetLeaderboardData("GlobalScoreLB", entryCount, entryOffset, aroundMe, friendsOnly, callback);
		}

		private void GetLeaderboardData(string shortCode, int entryCount, int entryOffset = 0, bool aroundMe = false, bool friendsOnly = false, Action<LeaderboardResult> callback = null)
		{
			// The whole request runs inside TryAuthenticated's callback, and the connection is
			// checked only at that point.
			_auth.TryAuthenticated(() => {
				if (!GS.Available) {
					callback.Fire(new LeaderboardResult(GSError.NoConnection, null));
					return;
				}
                new LogEventRequest_GetLeaderboardData ()
                    .Set_LeaderboardShortCode(shortCode)
                    .Set_EntryCount(entryCount)
                    .Set_EntryOffset(entryOffset)
                    .Set_AroundMe(aroundMe)
                    .Set_FriendsOnly(friendsOnly)
                    .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                    .Send (response => {
                        var result = FormulateResult(response);
                        // Only GSError.Other failures have their response errors logged before the
                        // caller is told.
                        if (result.Error == GSError.Other){
                            LogErrors(response);
                        }
                        if(!result.Success)
                        {
                            callback.Fire(new LeaderboardResult(result.Error, null));
                            return;
                        }


						var payload = response.ScriptData;
						// A successful response with no script data is treated as GSError.Other.
						if(payload == null) {
							Debug.LogError("No script data in the response of GetLeaderboardData with ShortCode '" + shortCode + "'");
							callback.Fire(new LeaderboardResult(GSError.Other, null));
							return;
						}


                        // A missing data list counts as an empty board, not an error.
                        var data = payload.GetGSDataList("data");
                        if(data == null) {
                            data = new List<GSData>();
                        }

                        // Each row is read through _LeaderboardEntry_GlobalScoreLB, and its Points
                        // become Primary. The other three scores are fixed at 0, so Secondary
                        // through Quaternary are always 0 for this board.
                        var resultData = data.Map(entry => {
                            var entryV = new _LeaderboardEntry_GlobalScoreLB(entry);
                                return new LeaderboardEntry(
                                    entryV.UserName
                                    , entryV.UserId
                                    , entryV.Rank
                                    , entryV.Deck
                                    , entryV.Points
                                    , 0
                                    , 0
                                    , 0
                            );
                        });

                        callback.Fire(new LeaderboardResult(GSError.None,new Leaderboard (resultData)));
                    });
            });
		}
	}
}
