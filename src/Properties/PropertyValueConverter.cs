/*
 * Turns the text of a balance property into the type a reader asks for: strings as they are;
 * whole numbers, decimal numbers (with '.') and booleans in the invariant culture; enum names
 * ignoring case; and lists as comma-separated items, trimmed, with empty items dropped
 * ("1, 2,,3" gives [1, 2, 3]).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace TCG.Properties
{
    /// <summary>
    /// Backs the reads of the properties managers: Read looks up the text of a key, and the private
    /// TryConvert turns that text into the requested type, calling itself for each item of a list.
    /// </summary>
    internal static class PropertyValueConverter
    {
        /// <summary>
        /// Reads key from values; a missing key gives defaultValue, with a warning when
        /// warnIfMissing, and text that doesn't convert gives defaultValue with an error.
        /// </summary>
        public static T Read<T>(IDictionary<string, string> values, string key, T defaultValue, bool warnIfMissing)
        {
            string text;
            // A missing key returns defaultValue without trying any conversion.
            if (!values.TryGetValue(key, out text))
            {
                if (warnIfMissing)
                {
                    Debug.LogWarningFormat("Property {0} is missing, using the default value {1}.", key, defaultValue);
                }
                return defaultValue;
            }
            T result;
            // When the key exists but its text does not convert, the error is logged whatever
            // warnIfMissing says.
            if (!TryConvert(text, out result))
            {
                Debug.LogErrorFormat("Property {0} = '{1}' is not a {2}, using the default value {3}.", key, text, typeof(T).Name, defaultValue);
                return defaultValue;
            }
            return result;
        }

        public static bool TryConvert<T>(string text, out T result)
        {
            object value;
            if (TryConvert(text, typeof(T), out value))
            {
                // The cast holds because each branch of the inner TryConvert produces a value of
                // exactly the requested type, including the List created through Activator.
                result = (T)value;
                return true;
            }
            result = default(T);
            return false;
        }

        private static bool TryConvert(string text, Type type, out object result)
        {
            result = null;
            // Null text fails, so Read falls back to the default.
            if (text == null)
            {
                return false;
            }
            // Strings are returned before the trim on the next step, so " a " stays " a ".
            if (type == typeof(string))
            {
                result = text;
                return true;
            }
            text = text.Trim();
            if (type.IsEnum)
            {
                try
                {
                    // Enum.Parse ignores case here and also accepts numeric text; text that does
                    // not parse throws ArgumentException, which is turned into a failed
                    // conversion.
                    result = Enum.Parse(type, text, true);
                    return true;
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type itemType = type.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(type);
                // RemoveEmptyEntries drops only truly empty items. In "1, ,2" the item " "
                // survives the split, so it is trimmed and skipped below.
                foreach (string item in text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string trimmed = item.Trim();
                    if (trimmed.Length == 0)
                    {
                        continue;
                    }
                    object converted;
                    // A single bad item fails the whole list, so Read returns the default list and
                    // not a partial one.
                    if (!TryConvert(trimmed, itemType, out converted))
                    {
                        return false;
                    }
                    list.Add(converted);
                }
                result = list;
                return true;
            }
            if (type == typeof(bool))
            {
                bool b;
                // bool.TryParse accepts "true" and "false" in any letter case; "1" and "yes" fail.
                if (!bool.TryParse(text, out b))
                {
                    return false;
                }
                result = b;
                return true;
            }
            if (type == typeof(float) || type == typeof(double))
            {
                double number;
                // NumberStyles.Float with the invariant culture accepts "1.5" and "2e3" but
                // rejects "1,5", because thousands separators are not allowed.
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    return false;
                }
                result = Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
                return true;
            }
            if (type == typeof(int) || type == typeof(long))
            {
                long whole;
                // Text is parsed as a long and then range-checked for int, so "3000000000" fails
                // for an int instead of wrapping around. "5.0" fails for both types.
                if (!long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole)
                    || (type == typeof(int) && (whole < int.MinValue || whole > int.MaxValue)))
                {
                    return false;
                }
                result = Convert.ChangeType(whole, type, CultureInfo.InvariantCulture);
                return true;
            }
            // Any other type is unsupported, so reads of it always return the default.
            return false;
        }
    }
}
