/*
 * Keeps server-side property sets fetched from GameSparks, persists each set's cache timing and
 * retries failed fetches with growing delays. Each key in _propertyDefinitions maps to a
 * BaseGSProperties object, and _lookup maps back from the object to its key so the object can call
 * RetryFetch on itself. Every key is fetched whenever GameSparks authenticates, and Delete removes
 * that subscription.
 */
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using System.Collections.Generic;
using TCG.Controller;
using UnityEngine;

namespace TCG.GameSparks
{
    public class GameSparksPropertiesController : GameSparksControllerBase
    {
        private const string CampaignScoresKey = "CampaignScoreProperties";

        private Dictionary<string, BaseGSProperties> _propertyDefinitions;
        private Dictionary<string, float> _retryDelays;
        private Dictionary<string, bool> _isFetchScheduled;
        private Dictionary<BaseGSProperties, string> _lookup;

        public GameSparksPropertiesController(Dictionary<string, object> storage)
        {
            _propertyDefinitions = new Dictionary<string, BaseGSProperties>()
            {
                { CampaignScoresKey, new CampaignScoreProperties() },
            };

            // Deserialize fills the per-key state for every defined key, so later lookups by a
            // defined key always find an entry.
            _retryDelays = new Dictionary<string, float>();
            _isFetchScheduled = new Dictionary<string, bool>();
            _lookup = new Dictionary<BaseGSProperties, string>();

            Deserialize(storage);

            GS.GameSparksAuthenticated += OnGSAuthenticated;
        }

        private void Deserialize(Dictionary<string, object> storage)
        {
            foreach (string key in _propertyDefinitions.Keys)
            {
                BaseGSProperties properties = _propertyDefinitions[key];
                _lookup[properties] = key;

                _retryDelays[key] = 1f;
                _isFetchScheduled[key] = false;

                _propertyDefinitions[key].Deserialize(StorageHelpers.SubDictionary.GetOrCreate(storage, key));
            }
        }

        public Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> storage = new Dictionary<string, object>();
            foreach (string key in _propertyDefinitions.Keys)
            {
                StorageHelpers.DictionaryField.Set(storage, key, _propertyDefinitions[key].Serialize());
            }

            return storage;
        }

        public void Delete()
        {
            GS.GameSparksAuthenticated -= OnGSAuthenticated;
        }

        /// <summary>
        /// Starts a fetch now unless one is scheduled or in flight, and resets the backoff to 1
        /// second. The key must be a defined key, since the dictionary indexers throw otherwise.
        /// </summary>
        public void Fetch(string key)
        {
            if (IsFetching(key))
                return;

            _retryDelays[key] = 1f;
            FetchInternal(key);
        }

        /// <summary>
        /// Schedules a delayed fetch for the given properties, then multiplies the next delay by
        /// 1.5, up to 300 seconds. Example: successive retries wait 1, 1.5, 2.25 and 3.375 seconds
        /// until a Fetch call resets the delay.
        /// </summary>
        public void RetryFetch(BaseGSProperties properties)
        {
            if (!_lookup.ContainsKey(properties))
                return;

            if (IsFetching(_lookup[properties]))
                return;

            string key = _lookup[properties];
            _isFetchScheduled[key] = true;

             // Schedule the fetch.
             Invoker.CoroutineRunner.Run(Invoker.ActionRoutine.InvokeAction(delegate
             {
                 FetchInternal(key);
             }, _retryDelays[key]), delegate
             {
                 // Clears the scheduled flag when the routine ends.
                 _isFetchScheduled[key] = false;
             });

            // Calculate next time to fetch.
            _retryDelays[key] = Mathf.Min(1f * 5 * 60, /* Max delay of 5 mins */
                _retryDelays[key] * 1.5f /* Exponential backoff */
                );
        }

        private void OnGSAuthenticated(string name)
        {
            foreach (string key in _propertyDefinitions.Keys)
            {
                Fetch(key);
            }
        }

        private bool IsFetching(string key)
        {
            return _isFetchScheduled[key] || _propertyDefinitions[key].IsFetching;
        }

        /// <summary>
        /// The flag is cleared before fetching, so IsFetching then depends only on the properties
        /// object's own request.
        /// </summary>
        private void FetchInternal(string key)
        {
            _isFetchScheduled[key] = false;
            _propertyDefinitions[key].Fetch();
        }
    }
}
