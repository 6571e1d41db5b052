/*
 * Layers balance settings: a read goes to the last override layer that defines the key and falls
 * back to the main source otherwise. Change events from every override layer are re-fired as this
 * object's own events. Only the override layers are saved and loaded, each under its own name in
 * the storage dictionary, and the main source is never written. Delete must be called to unhook
 * the handlers added in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TCG.Utilities;
using UnityEngine;

namespace TCG.Properties
{
	public class CombinedPropertiesManager : IPropertiesManager
	{
		protected readonly IPropertiesManager _mainProperties;
		/// <summary>
		/// Order matters here: later entries win over earlier ones in FindPropertiesForKey.
		/// </summary>
		protected readonly ReadOnlyCollection<CustomPropertiesManager> _overriddenProperties;

		private int _errorLevel = 0;

		public CombinedPropertiesManager(IPropertiesManager mainProperties, params CustomPropertiesManager[] overriddenProperties)
		{
			_mainProperties = mainProperties;
			_overriddenProperties = new ReadOnlyCollection<CustomPropertiesManager>(overriddenProperties);

			foreach (var property in _overriddenProperties)
			{
				property.PropertyChangedEvent += OnPropertyChanged;
				property.PropertiesSetEvent += OnPropertiesSet;
			}
		}

		public IPropertiesManager MainProperties => _mainProperties;

		public IList<CustomPropertiesManager> OverriddenProperties => _overriddenProperties;

		/// <summary>
		/// Keys and HasProperty answer from the main source alone, so a key set only in an override
		/// layer is not listed or reported here, although GetProperty still finds it through
		/// FindPropertiesForKey.
		/// </summary>
		public IEnumerable<string> Keys => _mainProperties.Keys;

		public event Action<string, PropertyChange> PropertyChangedEvent;
		public event Action PropertiesSetEvent;

		public void Deserialize(Dictionary<string, object> storage)
		{
			foreach (var subproperty in OverriddenProperties)
			{
				// Each layer reads only the sub-dictionary stored under its own Name.
				subproperty.Deserialize(StorageHelpers.SubDictionary.GetOrCreate(storage, subproperty.Name));
			}
		}

		public Dictionary<string, object> Serialize()
		{
			var serializedStorage = new Dictionary<string, object>();
			foreach (var subproperty in OverriddenProperties)
			{
				StorageHelpers.DictionaryField.Set(serializedStorage, subproperty.Name, subproperty.Serialize());
			}
			return serializedStorage;
		}

		public void Initialize()
		{
			// Built only to log which balance version is in use.
			var defaultProperties = new DefinitionProperties();
			Debug.LogFormat("Using property version: {0}", defaultProperties.BalanceVersion);
		}

		public void Delete()
		{
			foreach (var property in _overriddenProperties)
			{
				property.PropertyChangedEvent -= OnPropertyChanged;
				property.PropertiesSetEvent -= OnPropertiesSet;
			}
		}

		public bool HasProperty(string key)
		{
			return _mainProperties.HasProperty(key);
		}

		public T GetProperty<T>(string key, T defaultvalue)
		{
			return FindPropertiesForKey(key).GetProperty(key, defaultvalue);
		}

		public T GetOptionalProperty<T>(string key, T defaultvalue)
		{
			return FindPropertiesForKey(key).GetOptionalProperty(key, defaultvalue);
		}

		public CustomPropertiesManager GetOverriddenProperties(string name)
		{
			foreach (var property in _overriddenProperties)
			{
				if (property.Name == name)
				{
					return property;
				}
			}
			return null;
		}

		private IPropertiesManager FindPropertiesForKey(string key)
		{
			// Walks backwards so the last layer wins; e.g. with layers [A, B] both defining "x", B
			// answers, and if neither defines it the main source does.
			for (var i = _overriddenProperties.Count - 1; i >= 0; i--)
			{
				if (_overriddenProperties[i].HasProperty(key))
				{
					return _overriddenProperties[i];
				}
			}
			return _mainProperties;
		}

		private void OnPropertyChanged(string key, PropertyChange change)
		{
			EventTools.Fire(PropertyChangedEvent, key, change);
		}

		private void OnPropertiesSet()
		{
			EventTools.Fire(PropertiesSetEvent);
		}
	}
}
