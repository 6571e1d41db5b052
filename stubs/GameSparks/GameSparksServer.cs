// Stand-in for the game's GameSparks server (its cloud code), written for this port and run in-process.
// It registers users (a user name and a password are required) and authenticates them (a wrong password
// is an error), authenticates devices, stores cloud saves with their metadata and per-device indices,
// gives friend codes and links friends, keeps each leaderboard's entries apart (campaign wins go to
// GlobalScoreLB), returns properties set on it or held of its own, keeps the friends' feed with card
// unlocks, upgrades, requests and donations, and answers every other event with no script data.
// Its state is kept in the server folder (StandIns.ServerFolder, under "gamesparks"): read at its first
// use after a start, written after each request. The current user is the one the client's session
// names, as at a start the client comes back authenticated.
// Setting Available to false makes every request fail with a timeout, so the offline paths run.
using System;
using System.Collections.Generic;
using System.Globalization;
using GameSparks.Core;
using StandIns;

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
            /// <summary>The points on each leaderboard, by its short code.</summary>
            public readonly Dictionary<string, long> Points = new Dictionary<string, long>();
            public string Deck = string.Empty;
            public string GameVersion;

            public long PointsOn(string shortCode)
            {
                long points;
                return Points.TryGetValue(shortCode, out points) ? points : 0;
            }

            public Dictionary<string, object> ToData()
            {
                var saves = new Dictionary<string, object>();
                foreach (var pair in Saves)
                {
                    saves[pair.Key] = pair.Value.ToData();
                }
                return new Dictionary<string, object>
                {
                    { "Id", Id }, { "UserName", UserName }, { "Password", Password }, { "DisplayName", DisplayName },
                    { "FriendCode", FriendCode }, { "Friends", Friends }, { "Saves", saves }, { "Points", Points },
                    { "Deck", Deck }, { "GameVersion", GameVersion }
                };
            }

            public static User From(GSData data)
            {
                var user = new User
                {
                    Id = data.GetString("Id"), UserName = data.GetString("UserName"), Password = data.GetString("Password"),
                    DisplayName = data.GetString("DisplayName"), FriendCode = data.GetString("FriendCode"),
                    Deck = data.GetString("Deck"), GameVersion = data.GetString("GameVersion")
                };
                user.Friends.AddRange(data.GetStringList("Friends"));
                foreach (var pair in data.GetGSData("Saves").BaseData)
                {
                    user.Saves[pair.Key] = CloudSave.From(new GSData((IDictionary<string, object>)pair.Value));
                }
                foreach (var pair in data.GetGSData("Points").BaseData)
                {
                    user.Points[pair.Key] = (long)pair.Value;
                }
                return user;
            }
        }

        private class CloudSave
        {
            public DateTime Date;
            public Dictionary<string, object> MetaData = new Dictionary<string, object>();
            public string Data = string.Empty;
            public Dictionary<string, object> DeviceIndices = new Dictionary<string, object>();

            public Dictionary<string, object> ToData()
            {
                return new Dictionary<string, object> { { "Date", Date.Ticks }, { "MetaData", MetaData }, { "Data", Data }, { "DeviceIndices", DeviceIndices } };
            }

            public static CloudSave From(GSData data)
            {
                return new CloudSave
                {
                    Date = new DateTime(data.GetLong("Date") ?? 0, DateTimeKind.Utc), Data = data.GetString("Data"),
                    MetaData = (Dictionary<string, object>)data.GetObject("MetaData"),
                    DeviceIndices = (Dictionary<string, object>)data.GetObject("DeviceIndices")
                };
            }
        }

        private const string StateName = "gamesparks";
        private const string CampaignLeaderboard = "GlobalScoreLB";

        /// <summary>The server's own 'BattlegroundScoreSettings' property: the victory points of each
        /// territory's arenas and boss, as the bundled balance data has them.</summary>
        private const string BattlegroundScoreSettings =
            "{\"List\":[{\"PointsArena\":1,\"PointsBoss\":3},{\"PointsArena\":2,\"PointsBoss\":6},{\"PointsArena\":3,\"PointsBoss\":6}]}";

        private static readonly Dictionary<string, User> UsersById = new Dictionary<string, User>();
        private static readonly Dictionary<string, string> DeviceUsers = new Dictionary<string, string>();
        private static readonly Dictionary<string, Dictionary<string, object>> Properties = new Dictionary<string, Dictionary<string, object>>();
        private static readonly List<Dictionary<string, object>> FeedRecords = new List<Dictionary<string, object>>();
        private static int _nextId = 1;
        private static string _currentUserId;
        private static bool _loaded;

        public static bool Available = true;

        /// <summary>Every event received, in order (event key, attributes as JSON).</summary>
        public static readonly List<KeyValuePair<string, string>> ReceivedEvents = new List<KeyValuePair<string, string>>();

        /// <summary>A new start: forgets the state in memory, which comes back from the server folder at the
        /// next use, and resets the client.</summary>
        public static void Reset()
        {
            UsersById.Clear();
            DeviceUsers.Clear();
            Properties.Clear();
            FeedRecords.Clear();
            ReceivedEvents.Clear();
            _nextId = 1;
            _currentUserId = null;
            _loaded = false;
            Available = true;
            ResetTournament();
            GS.ResetClient();
        }

        /// <summary>Sets the property GetProperties returns for the short code, with its time to live.</summary>
        public static void SetProperty(string shortCode, string propertyJson, long timeToLiveSeconds)
        {
            Load();
            Properties[shortCode] = PropertyEntry(propertyJson, timeToLiveSeconds);
            Save();
        }

        private static Dictionary<string, object> PropertyEntry(string propertyJson, long timeToLiveSeconds)
        {
            var entry = new Dictionary<string, object>();
            entry["Property"] = GSJson.From(propertyJson);
            entry["TimeToLiveSeconds"] = timeToLiveSeconds;
            return entry;
        }

        internal static GSData Handle(string requestType, GSData request)
        {
            if (!Available)
            {
                return Error("error", "timeout");
            }

            Load();
            GSData reply = HandleRequest(requestType, request);
            Save();
            return reply;
        }

        private static void Load()
        {
            if (_loaded)
            {
                return;
            }
            _loaded = true;
            _currentUserId = GS.Authenticated ? GS.GSPlatform.UserId : null;
            var state = ServerFolder.Load(StateName);
            if (state == null)
            {
                return;
            }
            var data = new GSData(state);
            foreach (var userData in data.GetGSDataList("Users"))
            {
                var user = User.From(userData);
                UsersById[user.Id] = user;
            }
            foreach (var pair in data.GetGSData("DeviceUsers").BaseData)
            {
                DeviceUsers[pair.Key] = (string)pair.Value;
            }
            foreach (var pair in data.GetGSData("Properties").BaseData)
            {
                Properties[pair.Key] = (Dictionary<string, object>)pair.Value;
            }
            foreach (var record in data.GetGSDataList("FeedRecords"))
            {
                FeedRecords.Add((Dictionary<string, object>)record.BaseData);
            }
            _nextId = data.GetInt("NextId") ?? 1;
        }

        private static void Save()
        {
            var users = new List<object>();
            foreach (var user in UsersById.Values)
            {
                users.Add(user.ToData());
            }
            var state = new Dictionary<string, object>();
            state["Users"] = users;
            state["DeviceUsers"] = DeviceUsers;
            state["Properties"] = Properties;
            state["FeedRecords"] = FeedRecords;
            state["NextId"] = _nextId;
            ServerFolder.Save(StateName, state);
        }

        private static GSData HandleRequest(string requestType, GSData request)
        {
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
                    user.Points[CampaignLeaderboard] = user.PointsOn(CampaignLeaderboard) + 1;
                    user.Deck = GSJson.To(request.GetObject("deck"));
                    return Reply(null);
                case "CampaignBattlesWon":
                    var battles = request.GetGSData("BattlesWon");
                    var events = battles == null ? null : battles.GetGSDataList("Events");
                    user.Points[CampaignLeaderboard] = user.PointsOn(CampaignLeaderboard) + (events == null ? 0 : events.Count);
                    user.Deck = GSJson.To(request.GetObject("deck"));
                    return Reply(null);
                case "UpdateGameVersion":
                    user.GameVersion = request.GetString("Version");
                    return Reply(null);
                case "GetLeaderboardData":
                    return Leaderboard(user, request);
                case "GetProperties":
                    Dictionary<string, object> property;
                    string shortCode = request.GetString("ShortCode") ?? string.Empty;
                    return Properties.TryGetValue(shortCode, out property)
                        ? Reply(new Dictionary<string, object>(property))
                        : Reply(shortCode == "BattlegroundScoreSettings" ? PropertyEntry(BattlegroundScoreSettings, 3600) : new Dictionary<string, object>());
                case "CardUnlocked":
                    return Post(user, "CardUnlock", request, "CardName", "Source");
                case "CardUpgraded":
                    return Post(user, "CardUpgrade", request, "CardName", "CardLevel");
                case "CardRequested":
                    return RequestCard(user, request);
                case "CardDonated":
                    return Donate(user, request.GetString("RequestId"));
                case "CardRequestsClaimed":
                    return Claim(user, request);
                case "GetFeed":
                    return Feed(user, request);
                default:
                    return HandleTournament(user, eventKey, request) ?? Reply(null);
            }
        }

        private static GSData Register(GSData request)
        {
            string userName = request.GetString("userName") ?? string.Empty;
            if (userName.Length == 0 || string.IsNullOrEmpty(request.GetString("password")))
            {
                return Error(userName.Length == 0 ? "userName" : "password", "REQUIRED");
            }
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
                script["LastSyncDate"] = Millis(save.Date);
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
            string board = request.GetString("LeaderboardShortCode") ?? string.Empty;
            var ranked = new List<User>();
            bool friendsOnly = FlagOf(request.GetGSData("FriendsOnly"));
            foreach (var other in UsersById.Values)
            {
                if (other.PointsOn(board) > 0 && (!friendsOnly || other == user || user.Friends.Contains(other.Id)))
                {
                    ranked.Add(other);
                }
            }
            ranked.Sort((a, b) => b.PointsOn(board).CompareTo(a.PointsOn(board)));
            int offset = (int)(request.GetLong("EntryOffset") ?? 0);
            int count = (int)(request.GetLong("EntryCount") ?? ranked.Count);
            if (FlagOf(request.GetGSData("AroundMe")))
            {
                // The rows around the player's own; none while the player has no entry on the board.
                int own = ranked.IndexOf(user);
                offset = own < 0 ? ranked.Count : Math.Max(0, Math.Min(own - count / 2, ranked.Count - count));
            }
            var rows = new List<object>();
            for (int i = offset; i < ranked.Count && rows.Count < count; i++)
            {
                var row = new Dictionary<string, object>();
                row["userName"] = ranked[i].DisplayName;
                row["userId"] = ranked[i].Id;
                row["rank"] = (long)(i + 1);
                row["Points"] = ranked[i].PointsOn(board);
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

        /// <summary>Newest first: the friends' records made up to Before, at most Count of them, and all the
        /// player's own card requests.</summary>
        private static GSData Feed(User user, GSData request)
        {
            long before = request.GetLong("Before") ?? long.MaxValue;
            long count = request.GetLong("Count") ?? long.MaxValue;
            var feed = new List<object>();
            var requests = new List<object>();
            for (int i = FeedRecords.Count - 1; i >= 0; i--)
            {
                var record = FeedRecords[i];
                string owner = (string)record["UserId"];
                if (user.Friends.Contains(owner) && (long)record["TimeCreated"] <= before && feed.Count < count)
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

        /// <summary>Keeps the event's attributes as a feed record of the type, for the player's friends.</summary>
        private static GSData Post(User user, string type, GSData request, params string[] attributes)
        {
            var entryData = new Dictionary<string, object>();
            foreach (string attribute in attributes)
            {
                entryData[attribute] = request.GetObject(attribute);
            }
            NewRecord(user, type, entryData);
            return Reply(null);
        }

        private static Dictionary<string, object> NewRecord(User user, string type, Dictionary<string, object> entryData)
        {
            var record = new Dictionary<string, object>();
            record["Id"] = "entry" + _nextId++;
            record["UserId"] = user.Id;
            record["Type"] = type;
            record["TimeCreated"] = Millis(DateTime.UtcNow);
            record["EntryData"] = entryData;
            FeedRecords.Add(record);
            return (Dictionary<string, object>)GSJson.From(GSJson.To(record));
        }

        /// <summary>Milliseconds since 1970 (UTC), as the server's times are sent.</summary>
        private static long Millis(DateTime utc)
        {
            return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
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
