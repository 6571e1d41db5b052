/*
 * Base for one set of server-side properties, fetched from GameSparks by short code and cached for
 * a time to live given by the server. Fetch skips the request while the cached data is still
 * inside its validity window. Otherwise it sends a non-durable GetProperties event and hands the
 * "Property" data to the subclass through OnReceivedData. Failures go back to
 * GameSparksPropertiesController through RetryMe, which schedules another Fetch with backoff. Only
 * the validity window is persisted by Serialize and Deserialize.
 */
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using System;
using System.Collections.Generic;
using TCG.Properties;
using UnityEngine;

namespace TCG.GameSparks
{
    public abstract class BaseGSProperties : GameSparksControllerBase
    {
        private const string ValidTillKey = "ValidTill";
        private const string TimeToLiveKey = "TimeToLive";
        private const string PropertyJsonKey = "Property";
        private const string TTLInSecondsJsonKey = "TimeToLiveSeconds";

        private GameSparksAuthenticator _auth;
        private GameSparksPropertiesController _controller;

        private DateTime _validTill;
        private TimeSpan _ttl;

        public bool IsFetching { get; private set; }

        /// <summary>
        /// Resolved lazily from RootController on first use and then kept.
        /// </summary>
        protected GameSparksPropertiesController Controller
        {
            get
            {
                if (_controller == null)
                    _controller = TCG.Controller.RootController.Instance.GameSparksControllerForever.PropertiesController;

                return _controller;
            }
        }

        protected GameSparksAuthenticator Authenticater
        {
            get
            {
                if (_auth == null)
                    _auth = TCG.Controller.RootController.Instance.GameSparksControllerForever.Authenticator;

                return _auth;
            }
        }

        protected virtual bool HasData
        {
            get { return true; }
        }

        protected abstract string ShortCode { get; }

        /// <summary>
        /// Missing stored values default to 0 ticks, which gives an empty window, so the first
        /// Fetch always sends a request.
        /// </summary>
        public void Deserialize(Dictionary<string, object> storage)
        {
            _validTill = new DateTime(StorageHelpers.DictionaryField.Get(storage, 0L, ValidTillKey), DateTimeKind.Utc);
            _ttl = new TimeSpan(StorageHelpers.DictionaryField.Get(storage, 0L, TimeToLiveKey));
        }

        /// <summary>
        /// Stores both values as ticks, the form Deserialize reads back.
        /// </summary>
        public Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> storage = new Dictionary<string, object>();
            StorageHelpers.DictionaryField.Set(storage, ValidTillKey, _validTill.Ticks);
            StorageHelpers.DictionaryField.Set(storage, TimeToLiveKey, _ttl.Ticks);

            return storage;
        }

        public void Fetch()
        {
            if (IsFetching)
                return;

            // Skips the request while now lies between _validTill - _ttl and _validTill. Example:
            // a fetch that set a TTL of 600 seconds blocks further fetches for the next 600
            // seconds.
            DateTime utcNow = DateTime.UtcNow;
            if (utcNow < _validTill && utcNow > (_validTill - _ttl))
                return;

            Authenticater.TryAuthenticated(delegate
            {
                if (Authenticater.IsAuthenticated)
                {
                    try
                    {
                        // IsFetching is set only once authenticated. It is cleared in the response
                        // callback, or here if sending throws.
                        IsFetching = true;
                        new LogEventRequest_GetProperties()
                            .Set_ShortCode(ShortCode)
                            .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                            .SetDurable(false)
                            .Send(delegate (LogEventResponse response)
                            {
                                IsFetching = false;

                                Result result = FormulateResult(response);
                                // Only errors classed as Other are logged, but every failure
                                // schedules a retry.
                                if (result.Error == GSError.Other)
                                    LogErrors(response);

                                if (!result.Success)
                                {
                                    RetryMe();
                                    return;
                                }

                                GSData scriptDataRoot = response.ScriptData;
                                if (scriptDataRoot == null)
                                {
                                    Debug.LogError("No script data in the GS properties response for ShortCode '" + ShortCode + "'");
                                    return;
                                }

                                // The window is emptied before parsing. If the response lacks
                                // data, OnReceivedData rejects it, or no TTL is given, the next
                                // Fetch is not blocked.
                                _ttl = TimeSpan.Zero;
                                _validTill = DateTime.UtcNow; // Reset validTill to now and ttl to zero in case something fails or no TTL value has been set

                                GSData scriptData = scriptDataRoot.GetGSData(PropertyJsonKey);
                                if (scriptData == null)
                                {
                                    Debug.LogError("No 'Property' defined in the GS properties response for ShortCode '" + ShortCode + "'");
                                    return;
                                }

                                if (!OnReceivedData(scriptData))
                                    return;

                                // The TTL is read from the response root, not from the Property
                                // data.
                                if (scriptDataRoot.ContainsKey(TTLInSecondsJsonKey))
                                    _ttl = TimeSpan.FromSeconds((double)(long)scriptDataRoot.GetLong(TTLInSecondsJsonKey));

                                // Example: a response received at time T with TimeToLiveSeconds
                                // 600 makes the window run from T to T+600.
                                _validTill += _ttl;
                            });
                    }
                    catch (Exception e)
                    {
                        IsFetching = false;
                        throw e;
                    }
                }
                else
                {
                    // Without authentication nothing is sent; the retry goes through the
                    // controller's backoff.
                    Debug.LogWarning("GS not available/authenticated, will retry fetching of properties " + ShortCode);
                    RetryMe();
                }
            });
        }

        protected void RetryMe()
        {
            Controller.RetryFetch(this);
        }

        protected abstract void RemoveMyProperties();

        /// <summary>
        /// Applies the received Property data. Returning false leaves the cache window empty.
        /// </summary>
        protected abstract bool OnReceivedData(GSData data);

        /// <summary>
        /// Writes into the properties manager's "gamesparks" override set.
        /// </summary>
        protected void SetProperties(Dictionary<string, string> properties)
        {
            CustomPropertiesManager manager = TCG.Controller.RootController.Instance.PropertiesManager.GetOverriddenProperties("gamesparks");
            manager.SetProperties(properties);
        }

        /// <summary>
        /// Removes the given keys from the same "gamesparks" override set.
        /// </summary>
        protected void RemoveProperties(IEnumerable<string> keys)
        {
            CustomPropertiesManager manager = TCG.Controller.RootController.Instance.PropertiesManager.GetOverriddenProperties("gamesparks");
            manager.RemoveProperties(keys);
        }
    }
}
