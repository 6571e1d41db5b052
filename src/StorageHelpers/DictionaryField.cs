/*
 * Reads and writes single fields of a storage dictionary. A stored number comes back as the
 * type asked for, whatever type it was saved or reloaded as (an int may come back from a saved
 * file as a long or a double); a missing, null or unconvertible field gives the default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace StorageHelpers
{
    public static class DictionaryField
    {
        public static T Get<T>(Dictionary<string, object> storage, T defaultValue, string key)
        {
            object value;
            T result;
            if (storage == null || !storage.TryGetValue(key, out value) || !TryConvert(value, out result))
            {
                return defaultValue;
            }
            return result;
        }

        public static void Set<T>(Dictionary<string, object> storage, string key, T value)
        {
            storage[key] = value;
        }

        internal static bool TryConvert<T>(object value, out T result)
        {
            result = default(T);
            if (value == null)
            {
                return false;
            }
            if (value is T)
            {
                result = (T)value;
                return true;
            }
            Type type = typeof(T);
            try
            {
                if (type.IsEnum)
                {
                    result = (T)(value is string
                        ? Enum.Parse(type, (string)value, true)
                        : Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture)));
                    return true;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                {
                    if (IsWholeNumberType(type) && (value is double || value is float || value is decimal))
                    {
                        // Whole numbers saved as decimals (5.0) are rounded, not truncated.
                        value = Math.Round(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    }
                    result = (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception e)
            {
                if (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
                {
                    return false;
                }
                throw;
            }
            return false;
        }

        private static bool IsWholeNumberType(Type type)
        {
            return type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte)
                || type == typeof(uint) || type == typeof(ulong) || type == typeof(ushort) || type == typeof(sbyte);
        }
    }
}
