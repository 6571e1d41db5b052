/*
 * Base of the game's feed: keeps the friends' feed and the player's own card requests as typed
 * entries. UpdateFriendsFeedCaches fetches both lists from the server (records before the given
 * time, at most the given count) and turns each record into an entry through
 * CreateEntryFromType; a record the subclass doesn't support is skipped.
 */
using System;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Core;
using TCG.Controller;
using TCG.Model;
using TCG.Properties;
using TCG.Utilities;
using UnityEngine;

namespace GameSparks
{
    public abstract class FeedController : GameSparksControllerBase
    {
        /// <summary>
        /// The two top-level lists in the feed response's script data that UpdateFriendsFeedCaches
        /// reads: Feed fills FriendsFeedCache and Requests fills RequestCache.
        /// </summary>
        private const string FeedJsonKey = "Feed";
        private const string RequestsJsonKey = "Requests";

        protected FeedController(GameSparksAuthenticator authenticator)
        {
            Authenticator = authenticator;
            // Both caches start as empty lists and are only ever replaced by CreateEntries
            // results, which are never null, so readers never see a null cache.
            FriendsFeedCache = new List<Entry>();
            RequestCache = new List<Entry>();
        }

        public GameSparksAuthenticator Authenticator { get; private set; }

        public List<Entry> FriendsFeedCache { get; private set; }

        public List<Entry> RequestCache { get; private set; }

        /// <summary>
        /// The cards of the collection that may be requested from friends: those whose rarity
        /// allows a request at all.
        /// </summary>
        public List<PlayerCard> RequestableCards
        {
            get
            {
                var properties = new CardRequestProperties();
                // A card whose rarity allows a maximum of zero requests or fewer is left out.
                return RootController.Instance.Player.FoundCardCollection.FindAll(card => properties.MaxRequestForRarity(card.Rarity) > 0);
            }
        }

        /// <summary>
        /// Returning null means the type is unsupported, and CreateEntries then drops the record;
        /// exceptions thrown here are not caught by CreateEntries.
        /// </summary>
        protected abstract Entry CreateEntryFromType(string type, GSData scriptData);

        public void UpdateFriendsFeedCaches(DateTime beforeUtc, int count, Action<Result> callback)
        {
            // No request is sent when logged out; the callback gets NotLoggedIn at once and the
            // caches stay as they are.
            if (!Authenticator.IsLoggedIn)
            {
                callback.Fire(new Result(GSError.NotLoggedIn));
                return;
            }

            Authenticator.TryAuthenticated(() =>
            {
                new LogEventRequest_GetFeed()
                    .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                    .Set_Before((long)(beforeUtc - Entry.Epoch).TotalMilliseconds)
                    .Set_Count(count)
                    .Send(response =>
                    {
                        Result result = FormulateResult(response);
                        // On failure neither cache is touched, so the previous page stays visible.
                        if (!result.Success)
                        {
                            LogErrors(response);
                            callback.Fire(result);
                            return;
                        }

                        // A response without script data is read as one with no records, which
                        // empties both caches rather than failing.
                        GSData data = response.ScriptData ?? new GSData();
                        // Each cache is replaced, not merged, so fetching an older page discards
                        // the newer entries held before.
                        FriendsFeedCache = CreateEntries(data.GetGSDataList(FeedJsonKey));
                        RequestCache = CreateEntries(data.GetGSDataList(RequestsJsonKey));
                        callback.Fire(result);
                    });
            });
        }

        private List<Entry> CreateEntries(List<GSData> records)
        {
            var entries = new List<Entry>();
            if (records == null)
            {
                return entries;
            }
            foreach (var record in records)
            {
                string type = record.GetString(Entry.TypeJsonKey);
                // A record without a type can't be routed to a subclass, so it is logged and
                // skipped.
                if (string.IsNullOrEmpty(type))
                {
                    Debug.LogWarningFormat("[GS] Feed record without a type: {0}", record.JSON);
                    continue;
                }
                Entry entry = CreateEntryFromType(type, record);
                if (entry != null)
                {
                    entries.Add(entry);
                }
            }
            return entries;
        }

        /// <summary>
        /// One feed record: {"Id", "UserId" (who posted it), "Type", "TimeCreated" (ms since
        /// 1970 UTC), "EntryData" (the type's own fields)}.
        /// </summary>
        public class Entry
        {
            public const string IdJsonKey = "Id";
            public const string UserIdJsonKey = "UserId";
            public const string TypeJsonKey = "Type";
            public const string TimeCreatedJsonKey = "TimeCreated";
            public const string EntryDataJsonKey = "EntryData";
            public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            /// <summary>
            /// Throws for a missing record, id, creation time or EntryData; UserId may still be
            /// null or empty.
            /// </summary>
            public Entry(GSData scriptData)
            {
                if (scriptData == null)
                {
                    throw new InvalidJsonException("null", "Received no feed record.");
                }

                EntryId = scriptData.GetString(IdJsonKey);
                UserId = scriptData.GetString(UserIdJsonKey);
                long? created = scriptData.GetLong(TimeCreatedJsonKey);
                EntryData = scriptData.GetGSData(EntryDataJsonKey);
                if (string.IsNullOrEmpty(EntryId) || !created.HasValue || EntryData == null)
                {
                    throw new InvalidJsonException(scriptData.JSON, "Can't parse the feed record.");
                }
                // The milliseconds become a UTC DateTime; a TimeCreated of 1500 gives Epoch plus
                // 1.5 seconds.
                TimeCreatedUtc = Epoch.AddMilliseconds(created.Value);
            }

            public GSData EntryData { get; private set; }
            public string EntryId { get; private set; }
            public string UserId { get; private set; }
            public DateTime TimeCreatedUtc { get; private set; }
        }

        public class UnsupportedEntryException : Exception
        {
        }
    }
}
