/*
 * The game's bundled balance properties: the text of the properties file, parsed once by Load.
 * It is never changed while the game runs, so it saves nothing and fires no events.
 */
using System;
using System.Collections.Generic;

namespace TCG.Properties
{
    /// <summary>
    /// Holds the raw properties text until Load parses it with Parser.ParsePropertyFileFormat into
    /// a key-to-string map, treating null text as empty. Until then every lookup sees an empty map,
    /// and HasProperty answers false. GetProperty and GetOptionalProperty both read through
    /// PropertyValueConverter.Read and differ only in its last flag, true versus false.
    /// Deserialize, Initialize and Delete do nothing, Serialize returns a new empty dictionary, and
    /// this class never raises either event.
    /// </summary>
    public class CachedPropertiesManager : IPropertiesManager
    {
        private readonly string _propertiesText;
        private Dictionary<string, string> _properties = new Dictionary<string, string>();

        public CachedPropertiesManager(string propertiesText)
        {
            _propertiesText = propertiesText;
        }

        public event Action<string, PropertyChange> PropertyChangedEvent;
        public event Action PropertiesSetEvent;

        public IEnumerable<string> Keys
        {
            get { return _properties.Keys; }
        }

        public CachedPropertiesManager Load()
        {
            _properties = Parser.ParsePropertyFileFormat(_propertiesText ?? string.Empty);
            return this;
        }

        public void Deserialize(Dictionary<string, object> storage)
        {
        }

        public Dictionary<string, object> Serialize()
        {
            return new Dictionary<string, object>();
        }

        public void Initialize()
        {
        }

        public void Delete()
        {
        }

        public bool HasProperty(string key)
        {
            return _properties.ContainsKey(key);
        }

        public T GetProperty<T>(string key, T defaultValue)
        {
            return PropertyValueConverter.Read(_properties, key, defaultValue, true);
        }

        public T GetOptionalProperty<T>(string key, T defaultValue)
        {
            return PropertyValueConverter.Read(_properties, key, defaultValue, false);
        }
    }
}
