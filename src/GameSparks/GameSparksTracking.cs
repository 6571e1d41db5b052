/*
 * Reports game events to the GameSparks backend for its analytics. Events that happen while the
 * player is not logged in are counted and sent with the next event.
 */
using System.Collections.Generic;
using GameSparks;
using GameSparks.Api.Requests;

namespace TCG.GameSparks
{
    /// <summary>
    /// Each member's ToString name is both the event name sent to the server and the key its unsent
    /// count is stored under, so renaming a member changes both.
    /// </summary>
    public enum GameSparksTrackingEvents
    {
        EnduranceBattleWon,
        EnduranceBattleLost
    }

    public class GameSparksTracking : GameSparksControllerBase
    {
        private const string UnsentEventsKey = "UnsentEvents";

        private readonly GameSparksAuthenticator _authenticator;
        /// <summary>
        /// Maps an event name to how many times it happened since the last send. It is read from
        /// storage under UnsentEventsKey and written back there by Serialize.
        /// </summary>
        private readonly Dictionary<string, long> _unsentEvents;
        /// <summary>
        /// Set by Delete; any response that arrives afterwards is no longer logged.
        /// </summary>
        private bool _destroyed;

        public GameSparksTracking(GameSparksAuthenticator authenticator, Dictionary<string, object> storage)
        {
            _authenticator = authenticator;
            _unsentEvents = StorageHelpers.SubDictionary.Get(storage, new Dictionary<string, long>(), UnsentEventsKey);
        }

        public void Track(GameSparksTrackingEvents trackingEvent)
        {
            string name = trackingEvent.ToString();
            long count;
            // For an event not seen yet, TryGetValue leaves count at 0, so its first occurrence
            // stores 1.
            _unsentEvents.TryGetValue(name, out count);
            _unsentEvents[name] = count + 1;

            if (!_authenticator.IsLoggedIn)
            {
                return;
            }

            // One request goes out per event name, carrying its accumulated count. Example: two
            // battles won while logged out, then one lost while logged in, sends
            // EnduranceBattleWon with 2 and EnduranceBattleLost with 1.
            foreach (var pair in new List<KeyValuePair<string, long>>(_unsentEvents))
            {
                string eventName = pair.Key;
                new LogEventRequest_TrackEvent()
                    .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                    .Set_EventName(eventName)
                    .Set_Count(pair.Value)
                    .SetDurable(true)
                    .Send(response =>
                    {
                        if (!_destroyed && response.HasErrors)
                        {
                            LogErrors(response);
                        }
                    });
            }
            // The counts are dropped as soon as the requests are issued. A failed response is only
            // logged and is not counted again.
            _unsentEvents.Clear();
        }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            StorageHelpers.SubDictionary.Set(storage, UnsentEventsKey, _unsentEvents);
            return storage;
        }

        public void Delete()
        {
            _destroyed = true;
        }
    }
}
