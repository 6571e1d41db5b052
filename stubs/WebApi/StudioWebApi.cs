// Stand-in for the studio's web API (api.php, userprops.php, error.php), written for this port and
// plugged into the engine stand-in's WWW.Handler by Install. userprops.php registers an unknown user
// (a new userKey and userId) and answers, as a flat JSON object, the userKey, userId, the properties
// kept for that user ("property.<key>") and the currencies not yet delivered to it (each handed out in
// one answer only, "<currency>:<amount>" joined by commas). api.php answers purchase validation
// unpaid and every other call with "ok". error.php records the reports.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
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
        }

        private static readonly List<User> Users = new List<User>();
        private static long _nextUserId = 1000;

        /// <summary>Every error.php report's fields, in order.</summary>
        public static readonly List<Dictionary<string, string>> ErrorReports = new List<Dictionary<string, string>>();

        public static void Install()
        {
            WWW.Handler = Handle;
        }

        public static void Reset()
        {
            Users.Clear();
            ErrorReports.Clear();
            _nextUserId = 1000;
            Install();
        }

        public static User FindUser(string userKey)
        {
            return Users.Find(u => u.UserKey == userKey);
        }

        /// <summary>Keeps a property for the user, answered by userprops.php as "property.key".</summary>
        public static void SetUserProperty(string userKey, string key, string value)
        {
            FindUser(userKey).Properties[key] = value;
        }

        /// <summary>Keeps a currency amount the user has not received yet.</summary>
        public static void AddUndeliveredCurrency(string userKey, string currency, long amount)
        {
            FindUser(userKey).Undelivered.Add(currency + ":" + amount.ToString(CultureInfo.InvariantCulture));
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
                user = new User { UserKey = Guid.NewGuid().ToString("N"), UserId = _nextUserId++ };
                Users.Add(user);
            }

            var reply = new Dictionary<string, string>();
            reply["userKey"] = user.UserKey;
            reply["userId"] = user.UserId.ToString(CultureInfo.InvariantCulture);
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
            return ToJson(reply);
        }

        private static string Api(Dictionary<string, string> fields)
        {
            string action;
            fields.TryGetValue("action", out action);
            var reply = new Dictionary<string, string>();
            reply["status"] = action == "purchase_success_extended" ? "unpaid" : "ok";
            return ToJson(reply);
        }

        private static string ToJson(Dictionary<string, string> values)
        {
            var sb = new StringBuilder("{");
            bool first = true;
            foreach (var pair in values)
            {
                if (!first) sb.Append(',');
                first = false;
                sb.Append(Quote(pair.Key)).Append(':').Append(Quote(pair.Value));
            }
            return sb.Append('}').ToString();
        }

        private static string Quote(string s)
        {
            return "\"" + (s ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
        }
    }
}
