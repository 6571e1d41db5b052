/*
 * A source of balance properties, addressed by full keys of the form "block.attribute". Values
 * are kept as text and converted to the type asked for on each read.
 */
using System;
using System.Collections.Generic;

namespace TCG.Properties
{
    public interface IPropertiesManager
    {
        IEnumerable<string> Keys { get; }

        /// <summary>
        /// Fired once for each key that was added, changed or removed.
        /// </summary>
        event Action<string, PropertyChange> PropertyChangedEvent;

        /// <summary>
        /// Fired once after a batch of properties has been set.
        /// </summary>
        event Action PropertiesSetEvent;

        void Deserialize(Dictionary<string, object> storage);
        Dictionary<string, object> Serialize();
        void Initialize();
        void Delete();

        bool HasProperty(string key);

        /// <summary>
        /// Returns the value converted to T, or defaultValue (with a warning) when the key is
        /// missing or its text does not convert.
        /// </summary>
        T GetProperty<T>(string key, T defaultValue);

        /// <summary>
        /// Like GetProperty, but a missing key is not reported.
        /// </summary>
        T GetOptionalProperty<T>(string key, T defaultValue);
    }
}
