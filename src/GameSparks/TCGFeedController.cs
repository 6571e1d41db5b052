/*
 * Reports the local player's card upgrades, unlocks, requests, donations and claims to the
 * GameSparks backend as log events, and turns feed records received from it into typed entries.
 * Each Notify method sends through Authenticator.TryAuthenticated and logs failed results. Only
 * the request flow updates local state: it adds the returned record to both FriendsFeedCache and
 * RequestCache. CreateEntryFromType maps a record's type string to one of the nested entry
 * classes, whose constructors validate the record and throw when it is malformed or names an
 * unknown card. GetUnclaimedRequests and CanDonate then apply the rules from CardRequestProperties
 * to cached CardRequestEntry objects.
 */
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using GameSparks.RT;
using System;
using System.Collections.Generic;
using TCG.Controller;
using TCG.Properties;
using TCG.Utilities;
using UnityEngine;
using TCG.Model;
using TCG.Track;

namespace TCG.GameSparks
{
    public class TCGFeedController : FeedController
    {
        /// <summary>
        /// Keys looked up in each record's EntryData by the nested entry constructors.
        /// </summary>
        private const string CardNameJsonKey = "CardName";
        private const string CardLevelJsonKey = "CardLevel";
        private const string FoundInJsonKey = "Source";
        private const string LeagueJsonKey = "LeagueDisplayNumber";
        private const string AmountDonatedJsonKey = "AmountDonated";
        private const string AmountNeededJsonKey = "AmountNeeded";
        private const string RequestStatusJsonKey = "RequestStatus";
        private const string DonatedDataJsonKey = "DonatedData";
        private const string DonatedDataUserIdJsonKey = "UserId";
        private const string DonatedDataAmountJsonKey = "Amount";
        private const string TerritoryJsonKey = "Territory";

        /// <summary>
        /// Type strings compared against the trimmed entry type in CreateEntryFromType; any other
        /// string yields no entry.
        /// </summary>
        private const string CardRequestType = "CardRequest";
        private const string CardUpgradeType = "CardUpgrade";
        private const string CardUnlockType = "CardUnlock";
        private const string LeagueIncreaseType = "TournamentLeague";
        private const string BossBattleWonType = "BossBattleWon";

        /// <summary>
        /// True from just before a card request is sent until its response arrives, whether or not
        /// the request succeeded. The early returns in NotifyCardRequested happen before it is set,
        /// so they leave it unchanged.
        /// </summary>
        public bool PendingRequestResponse { get; private set; }

        public TCGFeedController(GameSparksAuthenticator authenticator) : base(authenticator)
        {
        }

        /// <summary>
        /// Sends a durable card-upgrade event. Nothing is sent when not logged in, and a failed
        /// response is only logged, with no callback to the caller.
        /// </summary>
        public void NotifyCardUpgraded(string cardName, long cardLevel)
        {
            if (!Authenticator.IsLoggedIn)
            {
                Debug.LogWarning("Shouldn't call NotifyCardUpgraded when not logged in.");
                return;
            }

            Authenticator.TryAuthenticated(delegate
            {
                new LogEventRequest_CardUpgraded()
                    .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                    .Set_CardName(cardName)
                    .Set_CardLevel(cardLevel)
                    .SetDurable(true)
                    .Send(delegate (LogEventResponse response)
                    {
                        Result result = FormulateResult(response);
                         if (!result.Success)
                             LogErrors(response);
                    });
            });
        }

        /// <summary>
        /// Same flow as NotifyCardUpgraded, but also sends the unlock source through Set_Source.
        /// </summary>
        public void NotifyCardUnlocked(string cardName, CardFoundSource source)
        {
            if (!Authenticator.IsLoggedIn)
            {
                Debug.LogWarning("Shouldn't call NotifyCardUpgraded when not logged in.");
                return;
            }

            Authenticator.TryAuthenticated(delegate
            {
                new LogEventRequest_CardUnlocked()
                    .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                    .Set_CardName(cardName)
                    .Set_Source(source)
                    .SetDurable(true)
                    .Send(delegate (LogEventResponse response)
                    {
                        Result result = FormulateResult(response);
                        if (!result.Success)
                            LogErrors(response);
                    });
            });
        }

        /// <summary>
        /// Asks friends for copies of a card. The card must already be in FoundCardCollection,
        /// because its rarity sets the amount asked for and is reported to tracking.
        /// </summary>
        public void NotifyCardRequested(string cardName, Action callback)
        {
            if (!Authenticator.IsLoggedIn)
            {
                Debug.LogWarning("Shouldn't call NotifyCardUpgraded when not logged in.");
                return;
            }

            PlayerCard card = RootController.Instance.Player.FoundCardCollection.Find(x => x.Name == cardName);
            if (card == null)
            {
                Debug.LogErrorFormat("Card '{0}' does not exist in FoundCardCollection.", cardName);
                return;
            }

            PendingRequestResponse = true;

            // The amount asked for is always the rarity's maximum from CardRequestProperties.
            int amountNeeded = GetMaxRequestAmount(card);

            Authenticator.TryAuthenticated(delegate
            {
                new LogEventRequest_CardRequested()
                    .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                    .Set_CardName(cardName)
                    .Set_AmountNeeded(amountNeeded)
                    .SetDurable(true)
                    .Send(delegate (LogEventResponse response)
                    {
                        Result result = FormulateResult(response);
                        // Cleared before the success check, so a failed request does not leave the
                        // flag set.
                        PendingRequestResponse = false;

                        if (!result.Success)
                            LogErrors(response);

                        // The request is tracked even when the backend rejected it.
                        Tracking.Instance.TrackEvent(new EventBuilder(EventIDs.FeedCardRequested)
                            .FormatAction(card.Rarity)
                            .FormatLabel(cardName));

                        if (result.Success)
                        {
                            // On success the backend returns the stored request record under
                            // "data". Building the entry here lets the feed and request list show
                            // it without refetching. A malformed record throws from the
                            // CardRequestEntry constructor inside this callback.
                            GSData data = response.ScriptData.GetGSData("data");
                            CardRequestEntry entry = new CardRequestEntry(data);
                            FriendsFeedCache.Add(entry);
                            RequestCache.Add(entry);
                        }

                        // The callback fires on both success and failure, so callers read the
                        // caches or PendingRequestResponse to learn the outcome.
                        EventTools.Fire(callback);
                    });
            });
        }

        /// <summary>
        /// Reports a donation to a request by its id. cardName is used only to look up rarity for
        /// tracking after the backend accepts the donation, and the local CardRequestEntry is not
        /// changed here.
        /// </summary>
        public void NotifyCardDonated(string requestId, string cardName)
        {
            if (!Authenticator.IsLoggedIn)
            {
                Debug.LogWarning("Shouldn't call NotifyCardUpgraded when not logged in.");
                return;
            }

            Authenticator.TryAuthenticated(delegate
            {
                new LogEventRequest_CardDonated()
                    .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                    .Set_RequestId(requestId)
                    .SetDurable(true)
                    .Send(delegate (LogEventResponse response)
                    {
                        Result result = FormulateResult(response);
                        if (!result.Success)
                        {
                            LogErrors(response);
                            return;
                        }

                        // A missing card only skips tracking; the donation has already been
                        // accepted by then.
                        PlayerCard card = RootController.Instance.Player.FoundCardCollection.Find(x => x.Name == cardName);
                        if (card == null)
                        {
                            Debug.LogErrorFormat("Card '{0}' does not exist in FoundCardCollection.", cardName);
                            return;
                        }

                        Tracking.Instance.TrackEvent(new EventBuilder(EventIDs.FeedCardDonated)
                            .FormatAction(card.Rarity)
                            .FormatLabel(cardName));
                    });
            });
        }

        /// <summary>
        /// Claims the given requests in one event carrying their ids, and passes the result to
        /// callback whether or not it succeeded. Unlike the other Notify methods, it does not check
        /// IsLoggedIn first.
        /// </summary>
        public void NotifyCardRequestsClaimed(List<string> requestIds, Action<Result> callback)
        {
            Authenticator.TryAuthenticated(delegate
            {
                new LogEventRequest_CardRequestsClaimed()
                    .SetMaxQueueTimeInSeconds(RequestTimeoutSeconds)
                    .Set_RequestIds(new CardRequestIdsData(requestIds).GSData)
                    .SetDurable(true)
                    .Send(delegate (LogEventResponse response)
                    {
                        Result result = FormulateResult(response);

                        if (!result.Success)
                            LogErrors(response);

                        EventTools.Fire(callback, result);
                    });
            });
        }

        /// <summary>
        /// Looks up the per-rarity request limit from CardRequestProperties.
        /// </summary>
        private int GetMaxRequestAmount(PlayerCard card)
        {
            CardRequestProperties properties = new CardRequestProperties();
            return properties.MaxRequestForRarity(card.Rarity);
        }

        /// <summary>
        /// Collects the ids of open requests that have at least one donation and are either full or
        /// older than the request TTL. Each one is marked Claimed in the cache, so a later call
        /// does not return it again. Example: needed 10, donated 3, created longer ago than
        /// TimeToLive gives a returned id; donated 0 is never returned, however old. Every
        /// RequestCache item is cast to CardRequestEntry, so the cache must hold only that type.
        /// </summary>
        public List<string> GetUnclaimedRequests()
        {
            List<string> unclaimedRequests = new List<string>();
            CardRequestProperties properties = new CardRequestProperties();

            for (int i = 0; i < RequestCache.Count; i++)
            {
                CardRequestEntry entry = (CardRequestEntry)RequestCache[i];

                bool statusIsOpen = entry.Status == CardRequestEntry.RequestStatus.Open;
                // Age is measured from the record's UTC creation time and compared in seconds with
                // the configured TimeToLive.
                bool isTTLExpired = (DateTime.UtcNow.Subtract(entry.TimeCreatedUtc).TotalSeconds > properties.TimeToLive.TotalSeconds);
                bool hasDonations = entry.AmountDonated > 0;
                bool isRequestFull = entry.AmountDonated >= entry.AmountNeeded;

                if (statusIsOpen && hasDonations && (isTTLExpired || isRequestFull))
                {
                    unclaimedRequests.Add(entry.EntryId);
                    entry.Status = CardRequestEntry.RequestStatus.Claimed;
                }
            }

            return unclaimedRequests;
        }

        /// <summary>
        /// Decides whether the local player may donate to a request. The player must own the card
        /// at Progress 2 or above and must not be the requester. The request must be unexpired and
        /// not yet full, and this player's own donations must be below the per-rarity limit.
        /// Example: a limit of 2 with 2 already donated by this player gives false.
        /// </summary>
        public bool CanDonate(CardRequestEntry data)
        {
            PlayerCard playerCard = RootController.Instance.Player.FoundCardCollection.Find(card => card.Name == data.CardName);
            if (playerCard == null)
            {
                return false;
            }

            CardRequestProperties properties = new CardRequestProperties();
            int maxDonateForRarity = properties.MaxDonateForRarity(playerCard.Rarity);
            // Counts only this player's donations, taken from the entry's per-donor list.
            int playerDonationAmount = data.AmountDonatedByPlayerId(Authenticator.UserId);
            bool hasDonationsLeft = maxDonateForRarity > playerDonationAmount;
            bool isFilled = data.AmountDonated >= data.AmountNeeded;
            // Progress - 1 > 0 means Progress is at least 2, so a card at Progress 1 cannot be
            // donated.
            bool isLevelTwo = (playerCard.Progress - 1) > 0;
            bool isSender = data.UserId == Authenticator.UserId;
            bool isTTLExpired = DateTime.UtcNow.Subtract(data.TimeCreatedUtc).TotalSeconds > properties.TimeToLive.TotalSeconds;

            return (!isSender && !isTTLExpired && !isFilled && hasDonationsLeft && isLevelTwo);
        }

        // Convert from CardFoundSource to string and back again.
        public static string CardFoundSourceToString(CardFoundSource source)
        {
            // Stores the enum as its numeric value, which CardFoundSourceFromString reads back.
            return ((int)source).ToString();
        }

        /// <summary>
        /// Parses the numeric form, so "3" becomes the member with value 3. Text that is not an
        /// integer logs an error and gives Undefined.
        /// </summary>
        public static CardFoundSource CardFoundSourceFromString(string str)
        {
            int intValue;
            if (!int.TryParse(str, out intValue))
            {
                Debug.LogErrorFormat("Can't convert '{0}' to a valid CardFoundSource.", str);
                return CardFoundSource.Undefined;
            }

            try
            {
                return (CardFoundSource)intValue;
            }
            catch (InvalidCastException)
            {
                Debug.LogErrorFormat("Can't convert '{0}' to a valid CardFoundSource.", str);
                return CardFoundSource.Undefined;
            }
        }

        /// <summary>
        /// Builds the typed entry for a record, trimming the type first so surrounding whitespace
        /// still matches. Unknown types, malformed JSON (which is logged) and records for cards
        /// with no CardProperties all return null. Other exceptions, such as the range check in
        /// BossBattleWonEntry, are not caught here.
        /// </summary>
        protected override Entry CreateEntryFromType(string entryType, GSData scriptData)
        {
            string trimmedEntryType = entryType.Trim();
            try
            {
                switch (trimmedEntryType)
                {
                    case CardUpgradeType:
                        return new CardUpgradeEntry(scriptData);
                    case CardUnlockType:
                        return new CardUnlockEntry(scriptData);
                    case CardRequestType:
                        return new CardRequestEntry(scriptData);
                    case LeagueIncreaseType:
                        return new LeagueIncreaseEntry(scriptData);
                    case BossBattleWonType:
                        return new BossBattleWonEntry(scriptData);
                }
            }
            catch (GameSparksControllerBase.InvalidJsonException e)
            {
                Debug.LogErrorFormat("InvalidJsonException: {0}\n\n{1}", e.Message, e.StackTrace);
            }
            catch (FeedController.UnsupportedEntryException)
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Feed entry for a card upgrade. It needs a non-empty CardName and a CardLevel, and
        /// rejects cards unknown to CardProperties with UnsupportedEntryException.
        /// </summary>
        public class CardUpgradeEntry : Entry
        {
            public CardUpgradeEntry(GSData scriptData) : base(scriptData)
            {
                string name = EntryData.GetString(CardNameJsonKey);
                long? levelNumber = EntryData.GetLong(CardLevelJsonKey);

                bool valid = !string.IsNullOrEmpty(name) && levelNumber.HasValue;
                if (!valid)
                    throw new InvalidJsonException(scriptData.JSON, String.Format("Can't parse the JSON to a class of type {0}.", GetType().Name));

                CardName = name;
                CardLevel = levelNumber.Value;

                // The card check runs after parsing, so malformed JSON is reported as
                // InvalidJsonException first.
                CardProperties properties = new CardProperties(CardName);
                if (!properties.Exists)
                    throw new UnsupportedEntryException();
            }

            public string CardName { get; private set; }
            public long CardLevel { get; private set; }
        }

        /// <summary>
        /// Feed entry for a card unlock. The Source field holds the numeric CardFoundSource string,
        /// which is turned into a localization key for display. An unparseable source becomes
        /// Undefined rather than failing the entry.
        /// </summary>
        public class CardUnlockEntry : Entry
        {
            public CardUnlockEntry(GSData scriptData) : base(scriptData)
            {
                string name = EntryData.GetString(CardNameJsonKey);
                string foundIn = EntryData.GetString(FoundInJsonKey);

                bool valid = !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(foundIn);
                if (!valid)
                    throw new InvalidJsonException(scriptData.JSON, String.Format("Can't parse the JSON to a class of type {0}.", GetType().Name));

                CardName = name;
                CardFoundSource source = CardFoundSourceFromString(foundIn);
                FoundInKey = CalrofenLocalizations.GetCardUnlockSourceKey(source);

                CardProperties properties = new CardProperties(CardName);
                if (!properties.Exists)
                    throw new UnsupportedEntryException();
            }

            public string CardName { get; private set; }
            public string FoundInKey { get; private set; }
        }

        /// <summary>
        /// Feed entry for a league increase, holding the league display number as sent.
        /// </summary>
        public class LeagueIncreaseEntry : Entry
        {
            public LeagueIncreaseEntry(GSData scriptData) : base(scriptData)
            {
                int? displayNumber = EntryData.GetInt(LeagueJsonKey);

                bool valid = displayNumber.HasValue;
                if (!valid)
                    throw new InvalidJsonException(scriptData.JSON, String.Format("Can't parse the JSON to a class of type {0}.", GetType().Name));

                LeagueDisplayNumber = displayNumber.Value;
            }

            public int LeagueDisplayNumber { get; private set; }
        }

        /// <summary>
        /// Feed entry for a boss victory. The Territory field is 1-based, so Territory 1 maps to
        /// index 0. The card shown is the first-victory reward of that territory's last checkpoint,
        /// read from the current CampaignController.
        /// </summary>
        public class BossBattleWonEntry : Entry
        {
            public BossBattleWonEntry(GSData scriptData) : base(scriptData)
            {
                int? territoryIndex = EntryData.GetInt(TerritoryJsonKey);

                bool valid = territoryIndex.HasValue;
                if (!valid)
                    throw new InvalidJsonException(scriptData.JSON, string.Format("Can't parse the JSON to a class of type {0}.", GetType().Name));

                TerritoryIndex = territoryIndex.Value - 1;

                CampaignController controller = RootController.Instance.CampaignController;
                // Example: Territory 0 gives index -1 and throws.
                if (TerritoryIndex < 0 || TerritoryIndex >= controller.Territories.Count)
                    throw new IndexOutOfRangeException(string.Format("Index {0} is out of range of the Territories collection ({1})!", TerritoryIndex, controller.Territories.Count));

                TerritoryData territoryData = controller.Territories[TerritoryIndex];
                CheckpointData checkpointData = territoryData.Checkpoints[territoryData.Checkpoints.Count - 1];

                CardName = checkpointData.Properties.FirstVictoryRewardCard;
            }

            public int TerritoryIndex { get; private set; }
            public string CardName { get; private set; }
        }

        /// <summary>
        /// Feed entry for a card request. It holds the running donated total, the needed total,
        /// per-donor counts and an Open or Claimed status; GetUnclaimedRequests and OnCardDonated
        /// change these locally.
        /// </summary>
        public class CardRequestEntry : Entry
        {
            /// <summary>
            /// Per-donor counts. It is never null after construction, since GetDonatedData returns
            /// an empty list when the field is missing.
            /// </summary>
            private List<DonatedData> _donatedData;

            public enum RequestStatus
            {
                Open,
                Claimed
            }

            /// <summary>
            /// Public and mutable so GetUnclaimedRequests can mark the entry Claimed without a
            /// server round trip.
            /// </summary>
            public RequestStatus Status;

            public CardRequestEntry(GSData scriptData) : base(scriptData)
            {
                string cardName = EntryData.GetString(CardNameJsonKey);
                long? amountDonated = EntryData.GetLong(AmountDonatedJsonKey);
                long? amountNeeded = EntryData.GetLong(AmountNeededJsonKey);
                // Donor data is parsed before the validity check, so a malformed donor item throws
                // even when the main fields are also missing.
                List<DonatedData> donatedData = GetDonatedData(EntryData.GetGSDataList(DonatedDataJsonKey));
                string rawRequestStatus = EntryData.GetString(RequestStatusJsonKey);

                bool valid = !string.IsNullOrEmpty(cardName) && amountDonated.HasValue && amountNeeded.HasValue && !string.IsNullOrEmpty(rawRequestStatus);
                if (!valid)
                    throw new InvalidJsonException(scriptData.JSON, String.Format("Can't parse the JSON to a class of type {0}.", GetType().Name));

                CardName = cardName;
                AmountNeeded = amountNeeded.Value;
                AmountDonated = amountDonated.Value;
                _donatedData = donatedData;

                try
                {
                    // Enum.Parse is case-sensitive here, so only the exact names "Open" and
                    // "Claimed", or numeric strings, are accepted. Anything else is logged and
                    // rethrown as InvalidJsonException.
                    Status = (RequestStatus)Enum.Parse(typeof(RequestStatus), rawRequestStatus);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    throw new InvalidJsonException(scriptData.JSON, String.Format("Encountered invalid value at field {0} when parsing entry of type {1}.", RequestStatusJsonKey, typeof(CardRequestEntry)));
                }

                CardProperties properties = new CardProperties(CardName);
                if (!properties.Exists)
                    throw new UnsupportedEntryException();
            }

            public string CardName { get; private set; }
            public long AmountDonated { get; private set; }
            public long AmountNeeded { get; private set; }

            /// <summary>
            /// Turns the DonatedData list into DonatedData objects. Each item needs a non-empty
            /// UserId and an integer Amount; otherwise the whole entry fails with
            /// InvalidJsonException.
            /// </summary>
            private List<DonatedData> GetDonatedData(List<GSData> data)
            {
                List<DonatedData> donatedData = new List<DonatedData>();
                if (data != null)
                {
                    for (int i = 0, count = data.Count; i < count; i++)
                    {
                        GSData dataObject = data[i];
                        string userId = dataObject.GetString(DonatedDataUserIdJsonKey);
                        int? amountDonated = dataObject.GetInt(DonatedDataAmountJsonKey);

                        bool valid = !string.IsNullOrEmpty(userId) && amountDonated.HasValue;
                        if (!valid)
                            throw new InvalidJsonException(dataObject.JSON, String.Format("Can't parse the JSON to a class of type {0}.", GetType().Name));

                        DonatedData formattedData = new DonatedData(userId, amountDonated.Value);
                        donatedData.Add(formattedData);
                    }
                }

                return donatedData;
            }

            /// <summary>
            /// Records one donation locally: it raises the total by one and either adds the donor
            /// with a count of 1 or increments their existing count. Example: donors [A:1], then
            /// OnCardDonated("A") gives [A:2].
            /// </summary>
            public void OnCardDonated(string userId)
            {
                AmountDonated++;

                int index = _donatedData.FindIndex(x => x.UserId == userId);
                if (index < 0)
                {
                    _donatedData.Add(new DonatedData(userId, 1));
                }
                else
                {
                    _donatedData[index].amount++;
                }
            }

            /// <summary>
            /// Returns the first matching donor's count, or 0 if the user has not donated.
            /// </summary>
            public int AmountDonatedByPlayerId(string userId)
            {
                for (int i = 0; i < _donatedData.Count; i++)
                {
                    DonatedData donationInfo = _donatedData[i];
                    if (donationInfo.UserId == userId)
                        return donationInfo.amount;
                }

                return 0;
            }

            /// <summary>
            /// A class with a public amount field, so OnCardDonated can increment the stored item
            /// in place through the list indexer.
            /// </summary>
            public class DonatedData
            {
                public DonatedData(string userId, int amount)
                {
                    UserId = userId;
                    this.amount = amount;
                }

                public string UserId { get; private set; }
                public int amount;
            }
        }

        /// <summary>
        /// Wraps the request ids under the "RequestIds" key as the GSData payload for the claim
        /// event.
        /// </summary>
        private class CardRequestIdsData
        {
            private const string RequestIdsJsonKey = "RequestIds";

            public GSData GSData { get; private set; }

            public CardRequestIdsData(IEnumerable<string> requestIds)
            {
                GSData = new GSData(new Dictionary<string, object>()
                {
                    { RequestIdsJsonKey, requestIds }
                });
            }
        }
    }
}
