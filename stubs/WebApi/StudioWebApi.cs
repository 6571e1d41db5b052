// Stand-in for the studio's web API (api.php, userprops.php, error.php), written for this port and
// plugged into the engine stand-in's WWW.Handler by Install. userprops.php registers an unknown user
// (a new userKey and userId) and answers, as a flat JSON object, the userKey, userId, the tournament
// opponents built from the other users' kept stats (those with a battle deck: "opponent[i].name",
// ".trophies", ".xp_level", ".battle_deck", and the signed trophy changes for a win and a loss,
// ".trophiesDeltaWin"/".trophiesDeltaLost"; their count in "totalOpponents"), the properties kept for
// that user ("property.<key>") and the currencies not yet delivered to it (each handed out in one
// answer only, "<currency>:<amount>" joined by commas). api.php keeps, per user, the stats of its
// latest player-data upload (the "stats_" and "ab_" fields) and each purchase intent (item, level,
// minutesplayed); it answers purchase validation "valid" only for an order the store stand-in
// (Billing.BillingStore) holds as paid for that sku, else "unpaid", and every other call with "ok".
// error.php records the reports, in memory. The users and the next user id are kept in the server
// folder (StandIns.ServerFolder, under "webapi"): read at first use, written after each change.
using System;
using System.Collections.Generic;
using System.Globalization;
using Billing;
using GameSparks.Core;
using StandIns;
using UnityEngine;

namespace StudioWebApi
{
    public static class WebApiServer
    {
        public class User
        {
            public string UserKey;
            public long UserId;
            public readonly Dictionary<string, string> Properties = new Dictionary<string, string>();
            /// <summary>Other fields answered as they are (e.g. the tournament opponents).</summary>
            public readonly Dictionary<string, string> Fields = new Dictionary<string, string>();
            public readonly List<string> Undelivered = new List<string>();
            /// <summary>The stats of the latest player-data upload.</summary>
            public readonly Dictionary<string, string> Stats = new Dictionary<string, string>();
            /// <summary>The purchase intents, in order.</summary>
            public readonly List<Dictionary<string, string>> Intents = new List<Dictionary<string, string>>();
        }

        private const string FolderName = "webapi";
        private const string TrophiesDeltaWin = "30";
        private const string TrophiesDeltaLost = "-20";

        private static List<User> _users;
        private static long _nextUserId;

        /// <summary>Every error.php report's fields, in order.</summary>
        public static readonly List<Dictionary<string, string>> ErrorReports = new List<Dictionary<string, string>>();

        public static void Install()
        {
            WWW.Handler = Handle;
        }

        /// <summary>A new start: memory is dropped and the users are read from the server folder at next use.</summary>
        public static void Reset()
        {
            _users = null;
            ErrorReports.Clear();
            Install();
        }

        private static List<User> Users
        {
            get
            {
                if (_users == null)
                {
                    Load();
                }
                return _users;
            }
        }

        public static User FindUser(string userKey)
        {
            return Users.Find(u => u.UserKey == userKey);
        }

        /// <summary>Keeps a property for the user, answered by userprops.php as "property.key".</summary>
        public static void SetUserProperty(string userKey, string key, string value)
        {
            FindUser(userKey).Properties[key] = value;
            Save();
        }

        /// <summary>Keeps a currency amount the user has not received yet.</summary>
        public static void AddUndeliveredCurrency(string userKey, string currency, long amount)
        {
            FindUser(userKey).Undelivered.Add(currency + ":" + amount.ToString(CultureInfo.InvariantCulture));
            Save();
        }

        public static string Handle(string url, WWWForm form)
        {
            var fields = new Dictionary<string, string>();
            if (form != null)
            {
                foreach (var field in form.Fields)
                {
                    fields[field.Key] = field.Value;
                }
            }

            string page = url.Substring(url.LastIndexOf('/') + 1);
            switch (page)
            {
                case "userprops.php":
                    return UserProps(fields);
                case "api.php":
                    return Api(fields);
                case "error.php":
                    ErrorReports.Add(fields);
                    return "{\"status\":\"ok\"}";
                default:
                    throw new Exception("404 Not Found");
            }
        }

        private static string UserProps(Dictionary<string, string> fields)
        {
            string key;
            fields.TryGetValue("userKey", out key);
            User user = string.IsNullOrEmpty(key) ? null : FindUser(key);
            if (user == null)
            {
                // Users is read (and the next id loaded) before the new user takes its id.
                Users.Add(user = new User { UserKey = Guid.NewGuid().ToString("N"), UserId = _nextUserId++ });
            }

            var reply = new Dictionary<string, string>();
            reply["userKey"] = user.UserKey;
            reply["userId"] = user.UserId.ToString(CultureInfo.InvariantCulture);
            AddOpponents(user, reply);
            foreach (var field in user.Fields)
            {
                reply[field.Key] = field.Value;
            }
            foreach (var property in user.Properties)
            {
                reply["property." + property.Key] = property.Value;
            }
            if (user.Undelivered.Count > 0)
            {
                reply["undelivered"] = string.Join(",", user.Undelivered.ToArray());
                user.Undelivered.Clear();
            }
            Save();
            return GSJson.To(reply);
        }

        private static void AddOpponents(User user, Dictionary<string, string> reply)
        {
            int total = 0;
            foreach (var other in Users)
            {
                string deck;
                if (other == user || !other.Stats.TryGetValue("stats_battle_deck", out deck) || deck.Length == 0)
                {
                    continue;
                }
                string opponent = "opponent[" + total++ + "]";
                reply[opponent + ".name"] = other.Stats["stats_name"];
                reply[opponent + ".trophies"] = other.Stats["stats_trophies"];
                reply[opponent + ".trophiesDeltaWin"] = TrophiesDeltaWin;
                reply[opponent + ".trophiesDeltaLost"] = TrophiesDeltaLost;
                reply[opponent + ".xp_level"] = other.Stats["stats_level"];
                reply[opponent + ".battle_deck"] = deck;
            }
            reply["totalOpponents"] = total.ToString(CultureInfo.InvariantCulture);
        }

        private static string Api(Dictionary<string, string> fields)
        {
            string action, key;
            fields.TryGetValue("action", out action);
            fields.TryGetValue("userKey", out key);
            User user = string.IsNullOrEmpty(key) ? null : FindUser(key);
            var reply = new Dictionary<string, string>();
            reply["status"] = action != "purchase_success_extended" ? "ok" : BillingStore.IsPaid(fields["orderId"], fields["sku"]) ? "valid" : "unpaid";
            if (user != null && action == "purchase_intent")
            {
                user.Intents.Add(new Dictionary<string, string> { { "item", fields["item"] }, { "level", fields["level"] }, { "minutesplayed", fields["minutesplayed"] } });
                Save();
            }
            else if (user != null && action == null)
            {
                foreach (var field in fields)
                {
                    if (field.Key.StartsWith("stats_", StringComparison.Ordinal) || field.Key.StartsWith("ab_", StringComparison.Ordinal))
                    {
                        user.Stats[field.Key] = field.Value;
                    }
                }
                Save();
            }
            return GSJson.To(reply);
        }

        private static void Load()
        {
            _users = new List<User>();
            _nextUserId = 1000;
            Dictionary<string, object> state = ServerFolder.Load(FolderName);
            if (state == null)
            {
                return;
            }
            _nextUserId = (long)state["NextUserId"];
            foreach (Dictionary<string, object> entry in (List<object>)state["Users"])
            {
                var user = new User { UserKey = (string)entry["UserKey"], UserId = (long)entry["UserId"] };
                Strings(entry["Properties"], user.Properties);
                Strings(entry["Fields"], user.Fields);
                Strings(entry["Stats"], user.Stats);
                foreach (object currency in (List<object>)entry["Undelivered"])
                {
                    user.Undelivered.Add((string)currency);
                }
                foreach (object intent in (List<object>)entry["Intents"])
                {
                    user.Intents.Add(Strings(intent, new Dictionary<string, string>()));
                }
                _users.Add(user);
            }
        }

        private static Dictionary<string, string> Strings(object stored, Dictionary<string, string> into)
        {
            foreach (var pair in (Dictionary<string, object>)stored)
            {
                into[pair.Key] = (string)pair.Value;
            }
            return into;
        }

        private static void Save()
        {
            var users = new List<object>();
            foreach (var user in Users)
            {
                users.Add(new Dictionary<string, object>
                {
                    { "UserKey", user.UserKey }, { "UserId", user.UserId }, { "Properties", user.Properties }, { "Fields", user.Fields },
                    { "Undelivered", user.Undelivered }, { "Stats", user.Stats }, { "Intents", user.Intents }
                });
            }
            ServerFolder.Save(FolderName, new Dictionary<string, object> { { "NextUserId", _nextUserId }, { "Users", users } });
        }
    }
}
