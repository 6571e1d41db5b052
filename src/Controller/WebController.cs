/*
 * Keeps the web data the rest of the client reads between sessions. It stores the last user-props
 * response, the time of the last player-data send, and a string of currencies the server reports
 * as undelivered. WebClient calls SetLastUserPropsResponse after each successful props download.
 * That appends any new undelivered entries and then notifies DataDownloadedEvent listeners.
 * Pending currencies accumulate until one caller takes them with TakeUndeliveredCurrencies.
 * Serialize writes all three values, so currencies not yet taken survive a restart.
 */
using System;
using System.Collections.Generic;

using StorageHelpers;

using UnityEngine;

namespace TCG.Controller
{
    public class WebController : IController
    {
        public delegate void DataDownloadedEventHandler();

        public event DataDownloadedEventHandler DataDownloadedEvent;

        private const string LastPlayerDataCallTimestampKey = "LastPlayerDataCallTimestamp";
        private const string LastUserPropsResponseKey = "LastUserPropsResponse";

        private const string UndeliveredKey = "Undelivered";
        /// <summary>
        /// Holds a comma-joined list with a leading comma. Example: "" becomes ",X" after one
        /// response and ",X,Y" after another.
        /// </summary>
        private string _undelivered = string.Empty;

        private const string UndeliveredCallKey = "undelivered";
        private Dictionary<string, string> _lastUserPropsResponse = new Dictionary<string, string>();

        public DateTime LastPlayerDataCallTimestamp { get; set; }
        public Dictionary<string, string> LastUserPropsResponse { get { return _lastUserPropsResponse; } }

        public WebController(Dictionary<string, object> storage)
        {
            Deserialize(storage);
        }

        public void Delete()
        {
            // Nothing to do
        }

        #region Serialization
        private void Deserialize(Dictionary<string, object> storage)
        {
            // The timestamp is kept as ticks and rebuilt as UTC. A missing entry gives tick 0.
            LastPlayerDataCallTimestamp = new DateTime(DictionaryField.Get(storage, 0L, LastPlayerDataCallTimestampKey), DateTimeKind.Utc);
            _lastUserPropsResponse = SubDictionary.Get(storage, new Dictionary<string, string>(), LastUserPropsResponseKey);
            _undelivered = DictionaryField.Get(storage, string.Empty, UndeliveredKey);
        }

        public Dictionary<string, object> Serialize()
        {
            var entry = new Dictionary<string, object>();
            DictionaryField.Set(entry, LastPlayerDataCallTimestampKey, LastPlayerDataCallTimestamp.Ticks);
            SubDictionary.Set(entry, LastUserPropsResponseKey, _lastUserPropsResponse);
            DictionaryField.Set(entry, UndeliveredKey, _undelivered);

            return entry;
        }
        #endregion

        #region Undelivered Purchases
        public string TakeUndeliveredCurrencies()
        {
            // Reading clears the pending value, so only the first caller receives it. Later calls
            // get an empty string until new entries arrive.
            var currencies = _undelivered;
            _undelivered = string.Empty;
            return currencies;
        }
        #endregion

        #region User Properties

        public void SetLastUserPropsResponse(Dictionary<string, string> props)
        {
            // The dictionary passed in is stored by reference and replaces the previous response
            // entirely.
            _lastUserPropsResponse = props;

            if (_lastUserPropsResponse.ContainsKey(UndeliveredCallKey))
            {
                UpdateUndeliveredCurrencies();
            }

            // Listeners are notified on every successful download, whether or not it carried
            // undelivered currencies. They run synchronously, after the undelivered string has
            // been updated.
            FireDataDownloadedEvent();
        }

        private void UpdateUndeliveredCurrencies()
        {
            // An empty value appends nothing. A non-empty value is appended on every response that
            // carries it, so the same value received twice appears twice.
            if (!_lastUserPropsResponse.ContainsKey(UndeliveredCallKey) || string.IsNullOrEmpty(_lastUserPropsResponse[UndeliveredCallKey]))
            {
                return;
            }

            _undelivered += string.Format(",{0}", _lastUserPropsResponse[UndeliveredCallKey]);
        }
        #endregion
       
        private void FireDataDownloadedEvent()
        {
            if (DataDownloadedEvent != null)
            {
                DataDownloadedEvent();
            }
        }
    }
}
