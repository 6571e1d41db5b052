/*
 * Base of every class that reads one block of balance properties. A member reads the property
 * BaseKey + "." + key from the game's properties manager, so "territory" read by the block
 * "campaign_1_3" is the full key "campaign_1_3.territory".
 */
using TCG.Controller;

namespace TCG.Properties
{
    public abstract class BaseProperties
    {
        protected BaseProperties(string baseKey)
        {
            BaseKey = baseKey;
        }

        /// <summary>
        /// The block name; for cards it is the card's name.
        /// </summary>
        public string BaseKey { get; private set; }

        protected static IPropertiesManager PropsManager
        {
            get { return RootController.Instance.PropertiesManager; }
        }

        protected T GetProperty<T>(string key, T defaultValue)
        {
            return PropsManager.GetProperty(GetFullKey(key), defaultValue);
        }

        protected T GetOptionalProperty<T>(string key, T defaultValue = default(T))
        {
            return PropsManager.GetOptionalProperty(GetFullKey(key), defaultValue);
        }

        protected bool HasProperty(string key)
        {
            return PropsManager.HasProperty(GetFullKey(key));
        }

        private string GetFullKey(string key)
        {
            return BaseKey + "." + key;
        }
    }
}
