// Stand-in for the game's GameSparks server (its cloud code), written for this port and run in-process.
// It registers and authenticates users (a wrong password is an error), authenticates devices, stores
// cloud saves with their metadata and per-device indices, gives friend codes and links friends, keeps
// leaderboard entries posted to it (campaign wins), returns properties set on it, keeps the friends'
// feed with card requests and donations, and answers every other event with no script data.
// Setting Available to false makes every request fail with a timeout, so the offline paths run.
using System;
using System.Collections.Generic;
using System.Globalization;
using GameSparks.Core;

namespace GameSparks.Server
{
    public static partial class GameSparksServer
    {
        private class User
        {
            public string Id;
            public string UserName;
            public string Password;
            public string DisplayName;
            public string FriendCode;
            public readonly List<string> Friends = new List<string>();
            public readonly Dictionary<string, CloudSave> Saves = new Dictionary<string, CloudSave>();
            public long Points;
            public string Deck = string.Empty;
            public string GameVersion;
        }

        private class CloudSave
        {
            public DateTime Date;
            public Dictionary<string, object> MetaData = new Dictionary<string, object>();
            public string Data = string.Empty;
            public readonly Dictionary<string, object> DeviceIndices = new Dictionary<string, object>();
        }

        private static readonly Dictionary<string, User> UsersById = new Dictionary<string, User>();
        private static readonly Dictionary<string, string> DeviceUsers = new Dictionary<string, string>();
        private static readonly Dictionary<string, Dictionary<string, object>> Properties = new Dictionary<string, Dictionary<string, object>>();
        private static readonly List<Dictionary<string, object>> FeedRecords = new List<Dictionary<string, object>>();
        private static int _nextId = 1;
        private static string _currentUserId;

        public static bool Available = true;

        /// <summary>Every event received, in order (event key, attributes as JSON).</summary>
        public static readonly List<KeyValuePair<string, string>> ReceivedEvents = new List<KeyValuePair<string, string>>();

        /// <summary>Forgets every user, save, property and feed record, and resets the client.</summary>
        public static void Reset()
        {
            UsersById.Clear();
            DeviceUsers.Clear();
            Properties.Clear();
            FeedRecords.Clear();
            ReceivedEvents.Clear();
            _nextId = 1;
            _currentUserId = null;
            Available = true;
            ResetTournament();
            GS.ResetClient();
        }

        /// <summary>Sets the property GetProperties returns for the short code, with its time to live.</summary>
        public static void SetProperty(string shortCode, string propertyJson, long timeToLiveSeconds)
        {
            var entry = new Dictionary<string, object>();
            entry["Property"] = GSJson.From(propertyJson);
            entry["TimeToLiveSeconds"] = timeToLiveSeconds;
            Properties[shortCode] = entry;
        }

        internal static GSData Handle(string requestType, GSData request)
        {
            if (!Available)
            {
                return Error("error", "timeout");
            }

            switch (requestType)
            {
                case "RegistrationRequest":
                    return Register(request);
                case "AuthenticationRequest":
                    return Authenticate(request);
                case "DeviceAuthenticationRequest":
                    return AuthenticateDevice(request);
            }

            User user;
            if (_currentUserId == null || !GS.Authenticated || !UsersById.TryGetValue(_currentUserId, out user))
            {
                return Error("authentication", "NOTAUTHORIZED");
            }

            string eventKey = request.GetString("eventKey");
            ReceivedEvents.Add(new KeyValuePair<string, string>(eventKey, request.JSON));
            switch (eventKey)
            {
                case "CloudSaveFetchMetaData":
                    return CloudSaveReply(user, request.GetString("DataID"), false);
                case "CloudSavePullData":
                    return CloudSaveReply(user, request.GetString("DataID"), true);
                case "CloudSavePushData":
                    return PushSave(user, request);
                case "GetFriendCode":
                    return Script("FriendCode", user.FriendCode);
                case "AddFriend":
                    return AddFriend(user, request.GetString("FriendCode"));
                case "CampaignBattleWon":
                    user.Points++;
                    user.Deck = GSJson.To(request.GetObject("deck"));
                    return Reply(null);
                case "CampaignBattlesWon":
                    var battles = request.GetGSData("BattlesWon");
                    var events = battles == null ? null : battles.GetGSDataList("Events");
                    user.Points += events == null ? 0 : events.Count;
                    user.Deck = GSJson.To(request.GetObject("deck"));
                    return Reply(null);
                case "UpdateGameVersion":
                    user.GameVersion = request.GetString("Version");
                    return Reply(null);
                case "GetLeaderboardData":
                    return Leaderboard(user, request);
                case "GetProperties":
                    Dictionary<string, object> property;
                    return Properties.TryGetValue(request.GetString("ShortCode") ?? string.Empty, out property)
                        ? Reply(new Dictionary<string, object>(property))
                        : Reply(new Dictionary<string, object>());
                case "CardRequested":
                    return RequestCard(user, request);
                case "CardDonated":
                    return Donate(user, request.GetString("RequestId"));
                case "CardRequestsClaimed":
                    return Claim(user, request);
                case "GetFeed":
                    return Feed(user);
                default:
                    return HandleTournament(user, eventKey, request) ?? Reply(null);
            }
        }

        private static GSData Register(GSData request)
        {
            string userName = request.GetString("userName") ?? string.Empty;
            foreach (var existing in UsersById.Values)
            {
                if (existing.UserName == userName)
                {
                    return Error("USERNAME", "TAKEN");
                }
            }
            var user = CreateUser(userName, request.GetString("password"), request.GetString("displayName"));
            _currentUserId = user.Id;
            return AuthReply(user);
        }

        private static GSData Authenticate(GSData request)
        {
            string userName = request.GetString("userName");
            foreach (var user in UsersById.Values)
            {
                if (user.UserName != null && user.UserName == userName && user.Password == request.GetString("password"))
                {
                    _currentUserId = user.Id;
                    return AuthReply(user);
                }
            }
            return Error("DETAILS", "UNRECOGNISED");
        }

        private static GSData AuthenticateDevice(GSData request)
        {
            string deviceId = request.GetString("deviceId") ?? string.Empty;
            string userId;
            if (!DeviceUsers.TryGetValue(deviceId, out userId))
            {
                userId = CreateUser(null, null, "Player").Id;
                DeviceUsers[deviceId] = userId;
            }
            _currentUserId = userId;
            return AuthReply(UsersById[userId]);
        }

        private static User CreateUser(string userName, string password, string displayName)
        {
            var user = new User
            {
                Id = "user" + _nextId,
                UserName = userName,
                Password = password,
                DisplayName = displayName,
                FriendCode = "FC" + (1000 + _nextId).ToString(CultureInfo.InvariantCulture)
            };
            _nextId++;
            UsersById[user.Id] = user;
            return user;
        }

        private static GSData AuthReply(User user)
        {
            var reply = new Dictionary<string, object>();
            reply["userId"] = user.Id;
            reply["displayName"] = user.DisplayName;
            return new GSData(reply);
        }

        private static GSData CloudSaveReply(User user, string dataId, bool withData)
        {
            var script = new Dictionary<string, object>();
            CloudSave save;
            bool hasSave = user.Saves.TryGetValue(dataId ?? string.Empty, out save);
            script["HasSyncData"] = hasSave;
            script["GameVersion"] = user.GameVersion;
            if (hasSave)
            {
                var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                script["LastSyncDate"] = (long)(save.Date - epoch).TotalMilliseconds;
                script["LastSyncDateDiff"] = (long)(save.Date - DateTime.UtcNow).TotalMilliseconds;
                script["LastSyncMetaData"] = new Dictionary<string, object>(save.MetaData);
                script["DeviceSyncIndices"] = new Dictionary<string, object>(save.DeviceIndices);
                if (withData)
                {
                    script["LastSyncData"] = save.Data;
                }
            }
            return Reply(script);
        }

        private static GSData PushSave(User user, GSData request)
        {
            string dataId = request.GetString("DataID") ?? string.Empty;
            CloudSave save;
            if (!user.Saves.TryGetValue(dataId, out save))
            {
                save = new CloudSave();
                user.Saves[dataId] = save;
            }
            GSData meta = request.GetGSData("MetaData") ?? new GSData();
            save.Date = DateTime.UtcNow;
            save.MetaData = new Dictionary<string, object>(meta.BaseData);
            save.Data = request.GetString("Data") ?? string.Empty;
            string deviceId = meta.GetString("CloudSaveDeviceID");
            long? index = meta.GetLong("CloudSaveLastKnownIndex");
            if (!string.IsNullOrEmpty(deviceId) && index.HasValue)
            {
                save.DeviceIndices[deviceId] = index.Value;
            }
            return Reply(null);
        }

        private static GSData AddFriend(User user, string code)
        {
            foreach (var other in UsersById.Values)
            {
                if (other.FriendCode == code && other != user)
                {
                    if (!user.Friends.Contains(other.Id)) user.Friends.Add(other.Id);
                    if (!other.Friends.Contains(user.Id)) other.Friends.Add(user.Id);
                    return Script("FriendName", other.DisplayName);
                }
            }
            return Error("FriendCode", "UNKNOWN");
        }

        private static GSData Leaderboard(User user, GSData request)
        {
            var ranked = new List<User>();
            bool friendsOnly = FlagOf(request.GetGSData("FriendsOnly"));
            foreach (var other in UsersById.Values)
            {
                if (other.Points > 0 && (!friendsOnly || other == user || user.Friends.Contains(other.Id)))
                {
                    ranked.Add(other);
                }
            }
            ranked.Sort((a, b) => b.Points.CompareTo(a.Points));
            int offset = (int)(request.GetLong("EntryOffset") ?? 0);
            int count = (int)(request.GetLong("EntryCount") ?? ranked.Count);
            var rows = new List<object>();
            for (int i = offset; i < ranked.Count && rows.Count < count; i++)
            {
                var row = new Dictionary<string, object>();
                row["userName"] = ranked[i].DisplayName;
                row["userId"] = ranked[i].Id;
                row["rank"] = (long)(i + 1);
                row["Points"] = ranked[i].Points;
                row["Deck"] = ranked[i].Deck;
                rows.Add(row);
            }
            return Script("data", rows);
        }

        private static GSData RequestCard(User user, GSData request)
        {
            var entryData = new Dictionary<string, object>();
            entryData["CardName"] = request.GetString("CardName");
            entryData["AmountNeeded"] = request.GetLong("AmountNeeded") ?? 0;
            entryData["AmountDonated"] = 0L;
            entryData["RequestStatus"] = "Open";
            entryData["DonatedData"] = new List<object>();
            var record = NewRecord(user, "CardRequest", entryData);
            return Script("data", record);
        }

        private static GSData Donate(User user, string requestId)
        {
            var record = FeedRecords.Find(r => (string)r["Id"] == requestId);
            if (record == null || (string)record["UserId"] == user.Id)
            {
                return Error("RequestId", "INVALID");
            }
            var entryData = (Dictionary<string, object>)record["EntryData"];
            entryData["AmountDonated"] = (long)entryData["AmountDonated"] + 1;
            var donors = (List<object>)entryData["DonatedData"];
            var donor = donors.Find(d => (string)((Dictionary<string, object>)d)["UserId"] == user.Id) as Dictionary<string, object>;
            if (donor == null)
            {
                donor = new Dictionary<string, object>();
                donor["UserId"] = user.Id;
                donor["Amount"] = 0L;
                donors.Add(donor);
            }
            donor["Amount"] = (long)donor["Amount"] + 1;
            return Reply(null);
        }

        private static GSData Claim(User user, GSData request)
        {
            var ids = request.GetGSData("RequestIds");
            var list = ids == null ? null : ids.GetStringList("RequestIds");
            if (list != null)
            {
                foreach (var record in FeedRecords)
                {
                    if ((string)record["UserId"] == user.Id && list.Contains((string)record["Id"]))
                    {
                        ((Dictionary<string, object>)record["EntryData"])["RequestStatus"] = "Claimed";
                    }
                }
            }
            return Reply(null);
        }

        private static GSData Feed(User user)
        {
            var feed = new List<object>();
            var requests = new List<object>();
            foreach (var record in FeedRecords)
            {
                string owner = (string)record["UserId"];
                if (user.Friends.Contains(owner))
                {
                    feed.Add(GSJson.From(GSJson.To(record)));
                }
                if (owner == user.Id && (string)record["Type"] == "CardRequest")
                {
                    requests.Add(GSJson.From(GSJson.To(record)));
                }
            }
            var script = new Dictionary<string, object>();
            script["Feed"] = feed;
            script["Requests"] = requests;
            return Reply(script);
        }

        private static Dictionary<string, object> NewRecord(User user, string type, Dictionary<string, object> entryData)
        {
            var record = new Dictionary<string, object>();
            record["Id"] = "entry" + _nextId++;
            record["UserId"] = user.Id;
            record["Type"] = type;
            record["TimeCreated"] = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            record["EntryData"] = entryData;
            FeedRecords.Add(record);
            return (Dictionary<string, object>)GSJson.From(GSJson.To(record));
        }

        private static bool FlagOf(GSData data)
        {
            bool? value = data == null ? null : data.GetBoolean("value");
            return value.HasValue && value.Value;
        }

        private static GSData Script(string key, object value)
        {
            var script = new Dictionary<string, object>();
            script[key] = value;
            return Reply(script);
        }

        private static GSData Reply(Dictionary<string, object> scriptData)
        {
            var reply = new Dictionary<string, object>();
            if (scriptData != null)
            {
                reply["scriptData"] = scriptData;
            }
            return new GSData(reply);
        }

        private static GSData Error(string key, string value)
        {
            var error = new Dictionary<string, object>();
            error[key] = value;
            var reply = new Dictionary<string, object>();
            reply["error"] = error;
            return new GSData(reply);
        }
    }
}
