/*
 * Game-wide settings. VersionLockDates maps an app version to the UTC time from which that
 * version is locked. The property is a list of "version@date" entries, e.g.
 * "game.versionLockDates = 1.3.0@2017-06-01T00:00:00Z, 1.3.1@2017-07-01T12:00:00Z".
 * RequiredVersion and LatestVersion name the lowest version that may still be played and the
 * newest one; empty means none.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace TCG.Properties
{
    [BalancePropertyClass("game", true)]
    public class GameProperties : BaseProperties
    {
        private const string VersionLockDatesKey = "versionLockDates";

        public GameProperties() : base("game")
        {
        }

        [BalanceProperty(VersionLockDatesKey, ParseType = typeof(List<string>))]
        public Dictionary<string, DateTime> VersionLockDates
        {
            get
            {
                var dates = new Dictionary<string, DateTime>();
                foreach (var entry in GetProperty(VersionLockDatesKey, new List<string>()))
                {
                    int separator = entry.IndexOf('@');
                    DateTime date;
                    if (separator <= 0 || !DateTime.TryParse(entry.Substring(separator + 1).Trim(), CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out date))
                    {
                        Debug.LogErrorFormat("Invalid version lock date '{0}' in {1}.{2}.", entry, BaseKey, VersionLockDatesKey);
                        continue;
                    }
                    dates[entry.Substring(0, separator).Trim()] = date;
                }
                return dates;
            }
        }

        [BalanceProperty("requiredVersion", RequiredKey = false)]
        public string RequiredVersion
        {
            get { return GetOptionalProperty("requiredVersion", string.Empty); }
        }

        [BalanceProperty("latestVersion", RequiredKey = false)]
        public string LatestVersion
        {
            get { return GetOptionalProperty("latestVersion", string.Empty); }
        }
    }
}
