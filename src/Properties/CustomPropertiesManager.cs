/*
 * A named layer of balance properties set while the game runs (from the game's servers) that
 * overrides the bundled ones. Every key that is added, changed or removed fires
 * PropertyChangedEvent, and each batch ends with PropertiesSetEvent. The layer is saved with
 * Serialize and restored with Deserialize.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TCG.Utilities;

namespace TCG.Properties
{
    /// <summary>
    /// Keeps the layer's values as raw text under their full keys and converts them only when read.
    /// SetProperties, ReplaceProperties and RemoveProperties each collect their changes in a list
    /// and fire them after the dictionary has been fully updated, so handlers already see the
    /// finished layer.
    /// </summary>
    public class CustomPropertiesManager : IPropertiesManager
    {
        /// <summary>
        /// Holds exactly the override keys; a key absent here is not overridden by this layer, even
        /// if another layer has it.
        /// </summary>
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        public CustomPropertiesManager(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public event Action<string, PropertyChange> PropertyChangedEvent;
        public event Action PropertiesSetEvent;

        public IEnumerable<string> Keys
        {
            get { return _properties.Keys; }
        }

        /// <summary>
        /// Adds the given properties to the layer; keys not given keep their values.
        /// </summary>
        public void SetProperties(Dictionary<string, string> properties)
        {
            // Changes are gathered first and fired together at the end, so no handler runs while
            // the batch is half applied.
            var changes = new List<KeyValuePair<string, PropertyChange>>();
            foreach (var property in properties)
            {
                SetProperty(property.Key, property.Value, changes);
            }
            FireChanges(changes);
        }

        /// <summary>
        /// Makes the given properties the whole layer; keys not given are removed.
        /// </summary>
        public void ReplaceProperties(Dictionary<string, string> properties)
        {
            var changes = new List<KeyValuePair<string, PropertyChange>>();
            // Iterates over a copy of the keys, because removing from a Dictionary while
            // enumerating its own Keys throws InvalidOperationException.
            foreach (var key in new List<string>(_properties.Keys))
            {
                // Removals are recorded before the new values are set, so they are fired first.
                // For example, with a layer of {a, b} and a new set of {b, c}: a is Removed, b is
                // Changed only if its text differs, and c is Added.
                if (!properties.ContainsKey(key))
                {
                    _properties.Remove(key);
                    changes.Add(new KeyValuePair<string, PropertyChange>(key, PropertyChange.Removed));
                }
            }
            foreach (var property in properties)
            {
                SetProperty(property.Key, property.Value, changes);
            }
            FireChanges(changes);
        }

        public void RemoveProperties(IEnumerable<string> keys)
        {
            var changes = new List<KeyValuePair<string, PropertyChange>>();
            foreach (var key in keys)
            {
                // Remove returns false for a key that is absent, so unknown or repeated keys give
                // no event. An empty batch still ends with PropertiesSetEvent.
                if (_properties.Remove(key))
                {
                    changes.Add(new KeyValuePair<string, PropertyChange>(key, PropertyChange.Removed));
                }
            }
            FireChanges(changes);
        }

        public void Deserialize(Dictionary<string, object> storage)
        {
            // Restores the layer silently: no change events are fired. Null values are skipped,
            // and other values become invariant-culture text, so a stored double 1.5 reads back as
            // "1.5" rather than "1,5".
            _properties.Clear();
            foreach (var entry in storage)
            {
                if (entry.Value != null)
                {
                    _properties[entry.Key] = Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
                }
            }
        }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            foreach (var property in _properties)
            {
                // Values go out as strings, which is the same form Deserialize turns them back
                // into.
                storage[property.Key] = property.Value;
            }
            return storage;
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
            // Passing true means a missing key is logged as a warning before the default is
            // returned.
            return PropertyValueConverter.Read(_properties, key, defaultValue, true);
        }

        public T GetOptionalProperty<T>(string key, T defaultValue)
        {
            // Passing false means a missing key returns the default without a warning; text that
            // does not convert is still logged as an error.
            return PropertyValueConverter.Read(_properties, key, defaultValue, false);
        }

        private void SetProperty(string key, string value, List<KeyValuePair<string, PropertyChange>> changes)
        {
            string oldValue;
            // A key that is absent is Added. An existing key is Changed only when its text differs
            // by ordinal comparison, so re-setting "10" to "10" fires nothing, although the value
            // is still written.
            if (!_properties.TryGetValue(key, out oldValue))
            {
                changes.Add(new KeyValuePair<string, PropertyChange>(key, PropertyChange.Added));
            }
            else if (oldValue != value)
            {
                changes.Add(new KeyValuePair<string, PropertyChange>(key, PropertyChange.Changed));
            }
            _properties[key] = value;
        }

        private void FireChanges(List<KeyValuePair<string, PropertyChange>> changes)
        {
            foreach (var change in changes)
            {
                // Events fire in the order they were collected, one for each key, and then
                // PropertiesSetEvent fires once.
                PropertyChangedEvent.Fire(change.Key, change.Value);
            }
            PropertiesSetEvent.Fire();
        }
    }
}
