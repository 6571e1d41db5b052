/*
 * Shared base of the game's GameSparks controllers: the request timeout, turning a response into a
 * Result with one GSError, logging response errors, and converting battle decks to and from the
 * GSData the server stores ({"Cards":[{"Name":..,"Level":..}]}).
 */
using System;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;
using TCG.Model;
using UnityEngine;

namespace GameSparks
{
    /// <summary>
    /// None is 0, so a default GSError counts as success in Result.Success.
    /// </summary>
    public enum GSError
    {
        None = 0,
        NoConnection,
        NotLoggedIn,
        InvalidUserOrPassword,
        Other
    }

    public class Result
    {
        public Result(GSError error)
        {
            Error = error;
        }

        public GSError Error { get; private set; }

        public bool Success
        {
            get { return Error == GSError.None; }
        }
    }

    public abstract class GameSparksControllerBase
    {
        /// <summary>
        /// Subclasses pass this to SetMaxResponseTimeInSeconds on each request.
        /// </summary>
        protected const int RequestTimeoutSeconds = 15;

        private const string DeckCardsKey = "Cards";
        private const string DeckCardNameKey = "Name";
        private const string DeckCardLevelKey = "Level";

        public class InvalidJsonException : Exception
        {
            /// <summary>
            /// The JSON goes on its own line after the message, so a log shows the raw record that
            /// failed.
            /// </summary>
            public InvalidJsonException(string json, string message) : base(message + "\n" + json)
            {
            }
        }

        /// <summary>
        /// No errors give None; rejected credentials InvalidUserOrPassword; a timeout or a missing
        /// connection NoConnection; a request without authentication NotLoggedIn; anything else
        /// Other.
        /// </summary>
        protected Result FormulateResult(GSTypedResponse response)
        {
            if (response == null || !response.HasErrors)
            {
                return new Result(GSError.None);
            }

            GSData errors = response.Errors;
            // The checks run in this order, so a response that carries both a credential error and
            // a timeout reports InvalidUserOrPassword. Any USERNAME error key counts, whatever its
            // value.
            if (errors.GetString("DETAILS") == "UNRECOGNISED" || errors.ContainsKey("USERNAME"))
            {
                return new Result(GSError.InvalidUserOrPassword);
            }
            if (errors.GetString("error") == "timeout")
            {
                return new Result(GSError.NoConnection);
            }
            if (errors.GetString("authentication") == "NOTAUTHORIZED")
            {
                return new Result(GSError.NotLoggedIn);
            }
            return new Result(GSError.Other);
        }

        protected void LogErrors(GSTypedResponse response)
        {
            if (response != null && response.HasErrors)
            {
                // Logs the response's type name with the raw error JSON so the failing request can
                // be told apart.
                Debug.LogWarningFormat("[GS] {0} has errors: {1}", response.GetType().Name, response.Errors.JSON);
            }
        }

        protected static BattleDeck GSDataToBattleDeck(GSData data)
        {
            var cards = new List<PlayerCard>();
            // Null data, or data without a Cards list, yields an empty deck rather than an error.
            List<GSData> entries = data == null ? null : data.GetGSDataList(DeckCardsKey);
            if (entries != null)
            {
                foreach (var entry in entries)
                {
                    string name = entry.GetString(DeckCardNameKey);
                    int? level = entry.GetInt(DeckCardLevelKey);
                    // An entry without a name can't make a PlayerCard, so it is skipped even if it
                    // has a level.
                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }
                    var card = new PlayerCard(name);
                    // Without a Level the card keeps whatever level the PlayerCard constructor
                    // gives it.
                    if (level.HasValue)
                    {
                        card.SetLevel(level.Value);
                    }
                    cards.Add(card);
                }
            }
            return new BattleDeck(cards);
        }

        protected static GSData BattleDeckToGSData(BattleDeck deck)
        {
            var cards = new List<GSData>();
            if (deck != null)
            {
                // Writes Name and Level for each card in deck order, the keys GSDataToBattleDeck
                // reads back.
                foreach (var card in deck)
                {
                    var entry = new GSData();
                    entry.BaseData.Add(DeckCardNameKey, card.Name);
                    entry.BaseData.Add(DeckCardLevelKey, card.Level);
                    cards.Add(entry);
                }
            }
            var data = new GSData();
            // Cards is always written, so a null or empty deck becomes {"Cards":[]} and reads back
            // as an empty deck.
            data.BaseData.Add(DeckCardsKey, cards);
            return data;
        }
    }
}
