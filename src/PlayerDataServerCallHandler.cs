/*
 * Keeps player data in step with the backend. On each timed update it downloads user properties,
 * applies the ones prefixed "property." as overrides, then uploads game stats under a five-minute
 * throttle. ForceSync does the same pull then push without the throttle and reports the outcome.
 * Response handlers check whether the component was destroyed while waiting.
 */
using System;
using System.Collections.Generic;
using TCG.Controller;
using TCG.Properties;
using TCG.Utilities;
using TCG.Webservice;
using UnityEngine;

namespace TCG
{
    public class PlayerDataServerCallHandler : TimedUpdate
    {
        private static readonly TimeSpan MinimumTimeBetweenPlayerDataCalls = TimeSpan.FromMinutes(5);

        protected override void OnTimedUpdate()
        {
            MonoBehaviourSingleton<WebClient>.Instance.DownloadUserProps((result, properties) =>
            {
                // Unity's overloaded == makes a destroyed component compare equal to null, so a
                // response that arrives after destruction is dropped.
                if (this == null)
                {
                    return;
                }

                if (result.Success)
                {
                    UpdateCustomProperties(properties);
                    // Stats are pushed only after a successful pull, so an upload always follows
                    // fresh overrides.
                    SendGameStats();
                }
            });
        }

        /// <summary>
        /// Unity sends this message to the component, and it is passed straight on to the game
        /// stats.
        /// </summary>
        public void OnApplicationPause(bool pause)
        {
            RootController.Instance.GameStats.OnApplicationPause(pause);
        }

        public static void SendGameStats()
        {
            // The stamp comes from WebController and is not updated here. If the last call was 3
            // minutes ago this returns early; at 6 minutes the data is sent. The upload result is
            // ignored.
            DateTime lastCallTime = RootController.Instance.WebController.LastPlayerDataCallTimestamp;
            if (lastCallTime > DateTime.UtcNow - MinimumTimeBetweenPlayerDataCalls)
            {
                return;
            }

            MonoBehaviourSingleton<WebClient>.Instance.SendPlayerData(RootController.Instance.GameStats.ToStringStringDictionary(), (res) =>
            {
            });
        }

        // call this to force a sync with the server.
        public void ForceSync(Action<bool> callback)
        {
            // This bypasses the SendGameStats throttle. The callback gets true only when both pull
            // and push succeed. It is never invoked if the component is destroyed before the pull
            // returns.
            MonoBehaviourSingleton<WebClient>.Instance.DownloadUserProps((pullResult, properties) =>
            {
                if (this == null)
                {
                    return; // action was possibly delayed, object is destroyed already
                }

                if (pullResult.Success)
                {
                    UpdateCustomProperties(properties);

                    MonoBehaviourSingleton<WebClient>.Instance.SendPlayerData(RootController.Instance.GameStats.ToStringStringDictionary(), (pushResult) =>
                    {
                        if (pushResult.Success)
                        {
                            callback(true);
                        }
                        else
                        {
                            callback(false);
                        }
                    });
                }
                else
                {
                    callback(false);
                }
            });
        }

        private void UpdateCustomProperties(Dictionary<string, string> properties)
        {
            // "property.volume" becomes "volume", and keys without the prefix are dropped. An
            // empty download passes an empty set on.
            int startIndex = "property.".Length;
            CombinedPropertiesManager combinedMan = RootController.Instance.PropertiesManager;
            CustomPropertiesManager propertiesMan = combinedMan.GetOverriddenProperties("quanotro");

            Dictionary<string, string> customProperties = new Dictionary<string, string>();

            foreach (KeyValuePair<string, string> kvp in properties)
            {
                if (kvp.Key.StartsWith("property."))
                {
                    string key = kvp.Key.Substring(startIndex);
                    customProperties[key] = kvp.Value;
                }
            }

            // The whole collected set goes to the override layer in one call.
            propertiesMan.ReplaceProperties(customProperties);
        }
    }
}
