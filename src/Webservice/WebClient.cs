/*
 * Sends form-encoded POST requests from the Android client to the game's web API and hands each
 * outcome to a callback as a WWWResult. Every request carries a common set of identity fields
 * built by GenerateRequestParameters. Boot-time calls (user props, player data, crash reports) add
 * device and locale details. Requests run as Unity coroutines on this singleton component.
 * Callbacks fire once the response arrives, with Success meaning only that the transport reported
 * no error. The user key and user id returned by the user-props call are kept in persistent
 * storage and sent back on every later request.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using GameSparks.Core;

using IXBERO.Native2;
using IXBERO.Storage;
using StorageHelpers;

using TCG.Properties;
using TCG.IAP;
using TCG.Controller;

using UnityEngine;

namespace TCG.Webservice
{
    /// <summary>
    /// Response holds the body text whether or not the request failed, so callers can log it on
    /// failure.
    /// </summary>
    public class WWWResult
    {
        public bool Success = false;
        public string Response = string.Empty;
    }

    public sealed class WebClient : MonoBehaviourSingleton<WebClient>
    {
        private const string USERKEY_KEY = "UserKey";
        private const string USERID_KEY = "UserId";
        
        private int PlayerLevel
        {
            get { return global::TCG.Controller.RootController.Instance.GameStats.Level; }
        }

        private double MinutesPlayed
        {
            get { return global::TCG.Controller.RootController.Instance.GameStats.MinutesPlayed; }
        }

        public void DownloadPricePoints(Action<WWWResult> callback)
        {
            // Non-boot calls send only the identity fields, not the device details.
            Dictionary<string, string> getPricePointsFields = GenerateRequestParameters(false);
            getPricePointsFields.Add("action", "getpricepoints");

            DoWebRequest(API_URL, getPricePointsFields, callback);
        }
        
        public void SendPurchaseIntent(StoreProduct product, Action<WWWResult> callback)
        {
            Dictionary<string, string> intentFields = GenerateRequestParameters(false);
            intentFields.Add("action", "purchase_intent");
            intentFields.Add("item", product.Identifier);
                        
            // Level and minutes played are read from the root controller's game stats at call
            // time, so they reflect the moment the intent is sent.
            intentFields.Add("level", PlayerLevel.ToString());
            intentFields.Add("minutesplayed", MinutesPlayed.ToString());
            
            DoWebRequest(API_URL, intentFields, callback);
        }

        public void ValidatePurchase(PurchaseData purchase, Action<WWWResult> callback)
        {
            Dictionary<string, string> validationFields = GenerateRequestParameters(false);
            validationFields.Add("action", "purchase_success_extended");
            validationFields.Add("sku", purchase.sku);
            validationFields.Add("orderId", purchase.orderId);
            validationFields.Add("purchaseData", purchase.purchaseData);
            validationFields.Add("signature", purchase.signature);
            validationFields.Add("level", PlayerLevel.ToString());
            validationFields.Add("minutesplayed", MinutesPlayed.ToString());

            DoWebRequest(API_URL, validationFields, callback);
        }
        
        public void DownloadUserProps(Action<WWWResult, Dictionary<string, string>> callback)
        {
            // Request fields include the extended device info.
            DoWebRequest(USER_PROPS_URL, GenerateRequestParameters(true), result =>
            {
                Dictionary<string, string> props = global::TCG.IAP.Parser.StringToDictionary(result.Response);

                // The user key is saved from any parsed response that contains it, even when
                // result.Success is false.
                if(props.ContainsKey("userKey"))
                    UserKey = props["userKey"];

                long userId;
                if(props.ContainsKey("userId") && long.TryParse(props["userId"], out userId))
                {
                    this.UserId = userId; // Only save it on success
                }

                // Only successful downloads reach the WebController. That call updates pending
                // undelivered currencies and raises its data-downloaded event before this callback
                // runs.
                if (result.Success)
                {
                    RootController.Instance.WebController.SetLastUserPropsResponse(props);
                }
                
                if (callback != null)
                {
                    callback(result, props);
                }
            });
        }

        public void SendPlayerData(Dictionary<string, string> data, Action<WWWResult> callback)
        {
            // The timestamp is stamped before the request goes out, so it records the attempt, not
            // a confirmed delivery.
            RootController.Instance.WebController.LastPlayerDataCallTimestamp = DateTime.UtcNow;
            // The caller's dictionary is filled in place and sent as is. Because Dictionary.Add
            // throws on an existing key, data must not already contain any of the identity or
            // device field names.
            Dictionary<string, string> sendStatsFields = GenerateRequestParameters(data, true);

            DoWebRequest(API_URL, sendStatsFields, callback);
        }

        public void SendCrashReport(string logString, string stackTrace, bool IsException, Action<WWWResult> callback)
        {
            Dictionary<string, string> crashReportFields = GenerateRequestParameters(true);
            crashReportFields.Add("stacktrace", string.Format("{0}\n{1}", logString, stackTrace));
            crashReportFields.Add("log", IsException ? "exception" : "error");
            // The outgoing fields are written to the Android log first, with the user key masked.
            LogCrashReportNative(crashReportFields);

            DoWebRequest(CRASH_REPORT_URL, crashReportFields, callback);
        }
   
        public void SubscribeNewsletter(string name, string email, Action<WWWResult> callback)
        {
            Dictionary<string, string> intentFields = GenerateRequestParameters(false);
            intentFields.Add("action", "register");
            intentFields.Add("name", name);
            intentFields.Add("email", email);

            DoWebRequest(API_URL, intentFields, callback);
        }

        private Dictionary<string, string> GenerateRequestParameters(bool extendedInfo)
        {
            return GenerateRequestParameters(new Dictionary<string, string>(), extendedInfo);
        }

        private Dictionary<string, string> GenerateRequestParameters(Dictionary<string, string> parameters,
            bool extendedInfo)
        {
            // Nulls are turned into empty strings below so that every field is always present in
            // the form. A UserId of -1 means no id has been stored yet.
            parameters.Add("uid", ImportedUid);
            parameters.Add("userKey", UserKey == null ? string.Empty : UserKey);
            parameters.Add("userId", UserId == -1 ? string.Empty : UserId.ToString());
            // A debug build puts "Debug " inside the parentheses, before "Build".
            parameters.Add("game_version", string.Format("{0} ({1}Build {2})", "1.4.5", UnityEngine.Debug.isDebugBuild ? "Debug " : string.Empty, 4362));

			var authenticator = RootController.Instance.GameSparksControllerForever.Authenticator;
			// The username is sent only while the GameSparks authenticator reports a login. The
			// user id is taken as is and sent empty when null.
			var currentUsername = authenticator.IsLoggedIn ? authenticator.CurrentUsername : null;
			var userId = authenticator.UserId;
            parameters.Add("ssuname", currentUsername == null ? string.Empty : currentUsername);
            parameters.Add("ssuid", userId == null ? string.Empty : userId);

            // Additional parameter only needed at boot time
            if (extendedInfo)
            {
                parameters.Add("locale", IXBERO.Localization.Localization.CurrentCulture.Identifier);
                string countryCode = NativeBindings.Instance.CountryCode;
                parameters.Add("country", countryCode == null ? string.Empty : countryCode);
                string deviceUUID = NativeBindings.Instance.DeviceUUID;
                parameters.Add("serial", deviceUUID == null ? string.Empty : deviceUUID);
                parameters.Add("version_release", NativeBindings.Instance.DeviceOSVersion);
                string referrer = Referrer;
                parameters.Add("referer", referrer == null ? string.Empty : referrer);
                parameters.Add("brand", "Unity");
                parameters.Add("device", SystemInfo.deviceName);
                parameters.Add("manufacturer", SystemInfo.graphicsDeviceVendor);
                parameters.Add("model", SystemInfo.deviceModel);
                parameters.Add("product", SystemInfo.deviceType.ToString());
            }

            return parameters;
        }

        private void DoWebRequest(string url, Dictionary<string, string> fields, Action<WWWResult> callback)
        {
            // Supplying a WWWForm makes WWW issue a POST with these fields.
            WWWForm requestParameters = new WWWForm();
            foreach (KeyValuePair<string, string> field in fields)
            {
                requestParameters.AddField(field.Key, field.Value);
            }

			var request = new WWW(url, requestParameters);
			
            // The coroutine is owned by this MonoBehaviour. It only runs to completion while the
            // singleton's GameObject stays active.
            StartCoroutine(DoWebRequestRoutine(request, callback));
        }

        private IEnumerator DoWebRequestRoutine(WWW request, Action<WWWResult> callback)
        {
            // Yielding the WWW object resumes the coroutine once the download has finished, on
            // Unity's main thread.
            yield return request;

            LogCrashReportSentNative(request);

            var result = new WWWResult();
            result.Response = request.text;

            // Success is judged only by a missing transport error. A server error message in a
            // successful response still counts as success.
            if (request.error == null)
            {
                result.Success = true;
            }
            else
            {// failed
                result.Success = false;
                Debug.LogWarning(request.error);
            }
            
            if (callback != null)
            {
                callback(result);
            }
        }

        private void LogCrashReportNative(Dictionary<string, string> fields)
        {
            string fieldDump = "[CALROFEN] Sending crash report:";
            foreach (KeyValuePair<string, string> field in fields)
            {
                // Only the userKey value is masked. The other fields, including identifiers, are
                // written to the log in full.
                fieldDump += "\n    " + field.Key + "=" + (field.Key == "userKey" ? "***" : field.Value);
            }
            AndroidJavaClass cls = new AndroidJavaClass("android.util.Log");
            cls.CallStatic<int>("e", "Unity", fieldDump);
        }

        private void LogCrashReportSentNative(WWW request)
        {
            // Only requests aimed exactly at the crash-report endpoint are logged, by exact string
            // comparison of the URL.
            if (request.url.Equals(CRASH_REPORT_URL))
            {
                AndroidJavaClass cls = new AndroidJavaClass("android.util.Log");
                cls.CallStatic<int>("d", "Unity", "[CALROFEN] Crash report sent " + (request.error == null ? string.Empty : "un") + "successfully");
            }
        }

        public string UserKey
        {
            get
            {
                // The key is read from persistent storage on each access. It defaults to an empty
                // string until a user-props response supplies one.
                return DictionaryField.Get(storage, string.Empty, USERKEY_KEY);
            }
            set
            {
                DictionaryField.Set(storage, USERKEY_KEY, value);
            }
        }

        private string ImportedUid
        {
            get
            {
                return DeviceInfo.UniqueID;
            }
        }

        private long UserId
        {
            get
            {
                // -1 is the stored default and means no user id has been received yet.
                return DictionaryField.Get(storage, -1L, USERID_KEY);
            }
            set
            {
                DictionaryField.Set(storage, USERID_KEY, value);
            }
        }

        /// <summary>
        /// Gets the referrer, potentially loading it from disk on the first usage.
        /// </summary>
        /// <returns>The referrer, or null/empty string.</returns>
        private string Referrer
        {
            get
            {
                // The value is cached in the root of the Forever storage. It is fetched again from
                // the native bindings whenever it is missing or empty, so an empty native answer
                // is retried on the next request.
                Dictionary<string, object> entry = IXBERO.Storage.Storage.Get(StorageLifecycle.Forever).Root;
                if (!entry.ContainsKey("Referrer") || string.IsNullOrEmpty(entry["Referrer"] as string)	)
                {
                    entry["Referrer"] = NativeBindings.Instance.Referrer;
                }

                return entry["Referrer"] as string;
            }
        }

        private string API_DOMAIN
        {
            get
            {
                return "https://gamesapi.example/calrofen-loc/";
            }
        }

        private string USER_PROPS_URL
        {
            get
            {
                // All three endpoints share API_DOMAIN as their base, so changing the domain moves
                // them together.
                return API_DOMAIN + "userprops.php";
            }
        }

        private string API_URL
        {
            get
            {
                return API_DOMAIN + "api.php";
            }
        }

        private string CRASH_REPORT_URL
        {
            get
            {
                return API_DOMAIN + "error.php";
            }
        }

        private Dictionary<string, object> storage
        {
            get
            {
                // The dictionary is looked up on each access rather than cached in a field.
                return IXBERO.Storage.Storage.Get(StorageLifecycle.Forever).GetDictionary("WebClientStorage");
            }
        }
    }
}
