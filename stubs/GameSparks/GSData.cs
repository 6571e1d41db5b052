// Stand-in for the GameSparks SDK's data classes (GameSparks.Core.GSData, GSRequestData), written for
// this port: a string-keyed map with typed getters that convert numbers and nested maps/lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace GameSparks.Core
{
    public class GSData
    {
        public GSData()
        {
            BaseData = new Dictionary<string, object>();
        }

        public GSData(IDictionary<string, object> data)
        {
            BaseData = data ?? new Dictionary<string, object>();
        }

        public IDictionary<string, object> BaseData { get; private set; }

        public string JSON
        {
            get { return GSJson.To(BaseData); }
        }

        public bool ContainsKey(string key)
        {
            return BaseData.ContainsKey(key);
        }

        public object GetObject(string key)
        {
            object value;
            return BaseData.TryGetValue(key, out value) ? value : null;
        }

        public string GetString(string key)
        {
            object value = GetObject(key);
            if (value == null) return null;
            return value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public long? GetLong(string key)
        {
            object value = GetObject(key);
            if (value == null || value is bool) return null;
            if (value is string)
            {
                long parsed;
                return long.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed) ? parsed : (long?)null;
            }
            try
            {
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public int? GetInt(string key)
        {
            long? value = GetLong(key);
            return value.HasValue ? (int)value.Value : (int?)null;
        }

        public bool? GetBoolean(string key)
        {
            object value = GetObject(key);
            return value is bool ? (bool)value : (bool?)null;
        }

        public GSData GetGSData(string key)
        {
            return ToGSData(GetObject(key));
        }

        public List<GSData> GetGSDataList(string key)
        {
            var list = GetObject(key) as IEnumerable;
            if (list == null || list is string || list is IDictionary<string, object>) return null;
            var result = new List<GSData>();
            foreach (object item in list)
            {
                GSData data = ToGSData(item);
                if (data != null) result.Add(data);
            }
            return result;
        }

        public List<string> GetStringList(string key)
        {
            var list = GetObject(key) as IEnumerable;
            if (list == null || list is string) return null;
            var result = new List<string>();
            foreach (object item in list)
            {
                result.Add(item == null ? null : Convert.ToString(item, CultureInfo.InvariantCulture));
            }
            return result;
        }

        public override string ToString()
        {
            return JSON;
        }

        private static GSData ToGSData(object value)
        {
            if (value is GSData) return (GSData)value;
            var dict = value as IDictionary<string, object>;
            return dict == null ? null : new GSData(dict);
        }
    }

    /// <summary>
    /// This stub's GSRequestData has only AddString and AddBoolean, unlike the SDK's GSRequestData,
    /// which also has adders for numbers, lists and nested data.
    /// </summary>
    public class GSRequestData : GSData
    {
        public GSRequestData AddString(string key, string value)
        {
            BaseData[key] = value;
            return this;
        }

        public GSRequestData AddBoolean(string key, bool value)
        {
            BaseData[key] = value;
            return this;
        }
    }
}
