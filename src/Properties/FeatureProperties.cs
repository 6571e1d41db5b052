/*
 * Turns string feature switches from the "features" balance properties into booleans. A switch
 * counts as on only when its stored string is exactly "on". Any other value, such as "On", "off"
 * or a blank, reads as off.
 */
using UnityEngine;

namespace TCG.Properties
{
#pragma warning disable 0414
    [BalancePropertyClass("features", true)]
    public class FeatureProperties : BaseProperties
    {
        private const string PvpTabKey = "pvpTab";
        private const string GlobalFeedKey = "globalFeed";
        private const string EnduranceKey = "endurance";

        public FeatureProperties(): base("features"){
        }
        
        [BalanceProperty("pvpTab", ParseType = typeof(string))]
        public bool IsTournamentEnabled
        {
            get
            {
                // The setting is read again on every access, so a properties update takes effect
                // the next time this getter runs.
                bool isFeatureEnabled = IsFeatureEnabled(PvpTabKey);

                // The error is logged on every read while the switch is off. Callers that poll
                // this property will repeat the message.
                if(!isFeatureEnabled)
                    Debug.LogErrorFormat("Tournaments are turned off for this user! This shouldn't be happening. Value in the properties is {0}", GetOptionalProperty<string>(PvpTabKey));

                return isFeatureEnabled;
            }
        }

        [BalanceProperty("globalFeed", ParseType = typeof(string))]
        public bool IsGlobalFeedEnabled
        {            
            get { return false; }
        }

        [BalanceProperty("endurance", ParseType = typeof(string))]
        public bool IsEnduranceModeEnabled
        {
            // The switch is case-sensitive. "ON" leaves endurance mode disabled.
            get { return IsFeatureEnabled(EnduranceKey); }
        }        
        #region private

        private bool IsFeatureEnabled(string key)
        {
            return GetOptionalProperty<string>(key) == "on";
        }
        #endregion
    }
#pragma warning disable 0414
}
