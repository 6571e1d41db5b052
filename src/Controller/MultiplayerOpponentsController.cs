/*
 * Holds a pool of opponents for tournament play and handles the server round-trip that comes
 * before opponents are used. The fetch first posts the local game stats. Only if that succeeds
 * does it download the user properties, and the caller's callback receives the outcome of the step
 * that ended the chain. After Delete, pending web responses are dropped without calling back.
 * Picking a battle opponent removes it from the pool, so each cached player is fought at most once
 * until the pool is refilled or cleared.
 */
using System;
using System.Collections.Generic;

using IXBERO.Core.Utilities;

using TCG.Model;
using TCG.Properties;
using TCG.Webservice;

using UnityEngine;

namespace TCG.Controller
{
    /// <summary>
    ///     Keeps track of our opponent options. These players have been pre-fetched from the server
    ///     to prepare them for offline use.
    /// </summary>
    public class MultiplayerOpponentsController : IController
    {
        public delegate void PlayerRetrievalCallback(bool success);
        
        private const string TotalOpponentsKey         = "totalOpponents";
        private const string OpponentKeyFormat         = "opponent[{0}]";
        private const string NameKeyFormat             = "{0}.name";
        private const string TrophiesKeyFormat         = "{0}.trophies";
        private const string TrophiesDeltaWinKeyFormat = "{0}.trophiesDeltaWin";
        private const string TrophiesDeltaLoseKeyFormat = "{0}.trophiesDeltaLost";
        private const string LevelKeyFormat            = "{0}.xp_level";
        private const string DeckKeyFormat             = "{0}.battle_deck";

        /// <summary>
        /// The list is readonly, so the reference never changes. AvailableOpponents therefore keeps
        /// tracking the same list.
        /// </summary>
        private readonly List<OnlinePlayer> _availableOpponents = new List<OnlinePlayer>();
        /// <summary>
        /// Set by Delete and checked in every web callback, so responses arriving after teardown do
        /// nothing.
        /// </summary>
        private bool _destroyed;

        /// <summary>
        /// Returns if this controller has opponents available. Check this before a call to
        /// <see cref="BattleRandomPlayer"/> to make sure that it actually returns a player.
        /// </summary>
        public bool HasPlayersAvailable
        {
            get { return ( _availableOpponents.Count != 0 ); }
        }

        /// <summary>
        ///     Returns a read-only list of players whose decks this controller has available.
        /// </summary>
        public IList<OnlinePlayer> AvailableOpponents
        {
            // AsReadOnly wraps the live list rather than copying it. Later removals by
            // BattleRandomPlayer show through an instance obtained earlier.
            get { return _availableOpponents.AsReadOnly(); }
        }
        
        public void Delete()
        {
            _destroyed = true;
        }
        
        /// <summary>
        ///     Pre-fetch opposing players from the server based on our current stats.
        /// </summary>
        public void RetrievePlayersFromServer(PlayerRetrievalCallback callback = null)
        {
            // When the web client is not up, the callback gets false at once and nothing is sent.
            if ( WebClient.IsAvailable )
            {
                // Send statistics to let the server know we are correctly initialized and then asks for tournament opponents
                WebClient.Instance.SendPlayerData(RootController.Instance.GameStats.ToStringStringDictionary(), res =>
                {
                    // If Delete ran while the stats request was pending, this stops the chain. The
                    // callback is never invoked in that case.
                    if ( _destroyed )
                    {
                        return;
                    }

                    if ( res.Success )
                    {
                        WebClient.Instance.DownloadUserProps((result, props) =>
                        {
                            if ( _destroyed )
                            {
                                return;
                            }

                            if ( !result.Success )
                            {
                                Debug.LogErrorFormat("Error downloading user props: {0}", result.Response);
                            }
                            else
                            {
                                FillOpponentsFromProps(props);
                            }
                            
                            // The callback reports only whether the props download succeeded. A
                            // failed download still calls back, with false.
                            if(callback != null) callback(result.Success);
                        });
                    }
                    else
                    {
                        Debug.LogError("Unable to send statistics. Not retrieving tournament opponents. Response: " + res.Response);

                        if ( callback != null )
                        {
                            callback(false);
                        }
                    }
                });
            }
            else if(callback != null)
            {
                callback(false);
            }
        }

        /// <summary>
        ///     Takes a random player, removes them from this controller and returns them.
        /// </summary>
        /// <returns>A random player from our available player pool.</returns>
        public OnlinePlayer BattleRandomPlayer()
        {
            if ( !HasPlayersAvailable )
            {
                return null;
            }

            // List.Remove drops the first equal entry. The chosen player therefore leaves the
            // pool, and HasPlayersAvailable turns false after the last one.
            OnlinePlayer opponent = _availableOpponents.PickRandom();
            _availableOpponents.Remove(opponent);

            return opponent;
        }

        /// <summary>
        /// Empties out the player cache. Useful when forcing a reset for Endurance mode.
        /// </summary>
        public void ClearOpponentCache()
        {
            _availableOpponents.Clear();
        }
        
        /// <summary>
        ///     Replaces the pool with the opponents listed in the user props; one whose deck can't
        ///     be read is skipped.
        /// </summary>
        private void FillOpponentsFromProps(Dictionary<string, string> props)
        {
            string totalText;
            int total;
            if ( !props.TryGetValue(TotalOpponentsKey, out totalText) || !int.TryParse(totalText, out total) )
            {
                return;
            }

            _availableOpponents.Clear();
            for ( int i = 0; i < total; ++i )
            {
                string opponentKey = string.Format(OpponentKeyFormat, i);
                string deckText;
                List<PlayerCard> deck;
                if ( !props.TryGetValue(string.Format(DeckKeyFormat, opponentKey), out deckText) || !CreateDeckFromProps(deckText, out deck) || deck.Count == 0 )
                {
                    continue;
                }

                string name;
                props.TryGetValue(string.Format(NameKeyFormat, opponentKey), out name);
                _availableOpponents.Add(new OnlinePlayer
                {
                    Name = name ?? string.Empty,
                    Trophies = ReadLong(props, string.Format(TrophiesKeyFormat, opponentKey)),
                    TrophiesDeltaWin = ReadLong(props, string.Format(TrophiesDeltaWinKeyFormat, opponentKey)),
                    TrophiesDeltaLose = ReadLong(props, string.Format(TrophiesDeltaLoseKeyFormat, opponentKey)),
                    Level = (int)ReadLong(props, string.Format(LevelKeyFormat, opponentKey)),
                    Deck = deck
                });
            }
        }

        private static long ReadLong(Dictionary<string, string> props, string key)
        {
            string text;
            long value;
            return props.TryGetValue(key, out text) && long.TryParse(text, out value) ? value : 0;
        }

        private bool CreateDeckFromProps(string props, out List<PlayerCard> deck)
        {
            deck = new List<PlayerCard>();
            
            // Cards in props are seperated by commas.
            string[] cards = props.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for(int i = 0; i < cards.Length; ++i)
            {
                // Every card split by its available level, seperated by a ':'.
                string[] cardLevelPair = cards[i].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                // Skip if we don't have exactly two parts, which would result in the definition of a card.
                if(cardLevelPair.Length != 2)
                {
                    Debug.LogErrorFormat("Can't parse the following props into a card: {0}", props);
                    continue;
                }
                
				int level;
				if (!int.TryParse(cardLevelPair[1], out level))
				{
					Debug.LogErrorFormat("Can't parse the level of the following card props into an int: {0}", props);
					continue;
				}
				
				var newCard = new PlayerCard(cardLevelPair[0]);
				
				newCard.SetLevel(level);
				
				deck.Add(newCard);
            }
            
            return true;
        }
    }
}
