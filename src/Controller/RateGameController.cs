/*
 * Decides when the game may ask the player for a rating. Three conditions must all hold: the
 * player has not already rated, at least five minutes have passed since the last prompt, and the
 * latest user-props response lists a rating token this client has not yet used or declined. Tokens
 * come from the WebController's stored response, so they change only after a new props download.
 * ConsumeAllTokens marks the current tokens as seen, which stops further prompts until the server
 * sends a new token. The seen tokens, the last prompt time and the rated flag are kept in the
 * controller's storage dictionary.
 */
using StorageHelpers;
using System;
using System.Collections.Generic;

using TCG.Properties;

namespace TCG.Controller
{
    /// <summary>
    /// This controller cares for the request of writing rating comments.
    /// This controller uses date limits, to prevent spamming.
    /// It also uses tokens to prevent spamming after an update, while using adjust.io updateSignal.
    /// </summary>
    public class RateGameController : IController
    {
        private const string SeenTokensKey = "SeenTokens";
        private const string LastTimeRatingAskedKey = "LastTimeRatingAsked";
        private const string HasGivenRatingKey = "HasGivenRating";
        /// <summary>
        /// 300 seconds is five minutes between prompts.
        /// </summary>
        private static readonly TimeSpan MinimumTimeBetweenRateAlerts = TimeSpan.FromSeconds(300);
        
        /// Stores the DateTime of the last time the rating popup was opened.
        public DateTime LastTimeRatingAsked { get; set; }

        public bool HasGivenRating { get; set; }

        // Stores all the tokens, that were either consumed or declined; Prevents spam by Tokens.
        private List<string> _seenTokens = new List<string>();

        public RateGameController(Dictionary<string, object> storage)
        {
            Deserialize(storage);
        }

        public bool TimeBetweenRatingsDidElapse
        {
            get
            {
                // Example: a prompt at 12:00:00 keeps this false until 12:05:00, when it turns
                // true. A never-set time deserializes as tick 0, so a fresh install passes at
                // once.
                return (DateTime.UtcNow - LastTimeRatingAsked >= MinimumTimeBetweenRateAlerts);
            }
        }

        #region serialization
        public void Delete()
        {
                
        }

        public Dictionary<string, object> Serialize()
        {
            var entry = new Dictionary<string, object>();
            DictionaryField.Set(entry, SeenTokensKey, SubList<string>.ToStorage(_seenTokens));
            // Stored as ticks. Deserialize rebuilds the value as UTC, so DateTime.UtcNow
            // comparisons stay consistent across sessions.
            DictionaryField.Set(entry, LastTimeRatingAskedKey, LastTimeRatingAsked.Ticks);
            DictionaryField.Set(entry, HasGivenRatingKey, HasGivenRating);

            return entry;
        }

        private void Deserialize(Dictionary<string, object> storage)
        {
            _seenTokens      = SubList<string>.DeserializeOrCreateList(storage, SeenTokensKey);
            LastTimeRatingAsked = new DateTime(DictionaryField.Get(storage, 0l, LastTimeRatingAskedKey), DateTimeKind.Utc);
            HasGivenRating = DictionaryField.Get(storage, false, HasGivenRatingKey);
        }
        #endregion

        /// <summary>
        /// Combines any further check to decide, if the rating popup is due to be shown.
        /// </summary>
        /// <returns>Checks, if the popup can currently spawn.</returns>
        public bool MayShowRatingPopup()
        {
            // The cheap flag and time checks run first. Token parsing runs only when both pass.
            return !HasGivenRating && TimeBetweenRatingsDidElapse && HasTokensToConsume();
        }

        /// <summary>
        /// Checks the properties response for any tokens received that are not written in the register-stack yet.
        /// </summary>
        /// <returns>True if there are some tokens that have not been seen yet.</returns>
        public bool HasTokensToConsume()
        {
            Dictionary<string, string> dictionary = RootController.Instance.WebController.LastUserPropsResponse;
            
            // Without an "adjust_tokens" entry in the last props response there is nothing to
            // consume, and the popup stays hidden.
            if (!dictionary.ContainsKey("adjust_tokens")) return false;

            string tokenRegister;
            // If "adjust_registered_token" is absent, tokenRegister stays null. No token then
            // equals it, so none is excluded.
            dictionary.TryGetValue("adjust_registered_token", out tokenRegister);
            
            // Empty CSV entries are dropped. Example: "a,b,,c" with "b" registered and "a" already
            // seen leaves "c", so the result is true.
            List<string> tokens = new List<string>(Parser.ParseCSV(dictionary["adjust_tokens"], false));
            for (int i = 0; i < tokens.Count; ++i)
            {
                string token = tokens[i];
                if (!_seenTokens.Contains(token) && !token.Equals(tokenRegister))
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Consume all tokens, which were not declined or registered.
        /// </summary>
        public void ConsumeAllTokens()
        {
            Dictionary<string, string> dictionary = RootController.Instance.WebController.LastUserPropsResponse;
            
            if (!dictionary.ContainsKey("adjust_tokens")) return;
            
            string tokenRegister;
            dictionary.TryGetValue("adjust_registered_token", out tokenRegister);
            
            List<string> tokens = new List<string>(Parser.ParseCSV(dictionary["adjust_tokens"], false));
            for (int i = 0; i < tokens.Count; ++i)
            {
                string token = tokens[i];
                // The Contains check also skips repeats within the same CSV, so "c,c" adds "c"
                // only once.
                if (!_seenTokens.Contains(token) && !token.Equals(tokenRegister))
                {
                    _seenTokens.Add(token);
                }
            }
        }
    }
}
