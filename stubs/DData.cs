// Stand-in for the game server's DData (ETModel): a dictionary of values that reads and writes JSON and HTTP parameters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.Json;

namespace ETModel
{
    public class DData : Dictionary<string, object>
    {
        public DData()
        {
        }

        public DData(string json)
        {
            Copy((DData)FromJson(JsonDocument.Parse(json).RootElement));
        }

        public DData(params object[] keyValues)
        {
            for (int i = 0; i + 1 < keyValues.Length; i += 2)
            {
                Set((string)keyValues[i], keyValues[i + 1]);
            }
        }

        public static DData RestoreJson(string json)
        {
            return string.IsNullOrEmpty(json) ? new DData() : new DData(json);
        }

        public void Set(string key, object value)
        {
            this[key] = value;
        }

        public void Copy(DData other)
        {
            foreach (var pair in other)
            {
                this[pair.Key] = pair.Value;
            }
        }

        public object Query(string key)
        {
            return TryGetValue(key, out object value) ? value : null;
        }

        public string QueryString(string key)
        {
            object value = Query(key);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public long QueryLong(string key)
        {
            object value = Query(key);
            return value == null ? 0 : Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        public int QueryInt(string key)
        {
            return (int)QueryLong(key);
        }

        public DData QueryData(string key)
        {
            return Query(key) as DData;
        }

        public string ToJson()
        {
            return JsonSerializer.Serialize<Dictionary<string, object>>(this);
        }

        public string ToHttpParam()
        {
            return string.Join("&", this.Select(p => p.Key + "=" + WebUtility.UrlEncode(Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
        }

        public string BuilHttpUrl(string url)
        {
            return url + "?" + ToHttpParam();
        }

        public override string ToString()
        {
            return ToJson();
        }

        static object FromJson(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    DData data = new DData();
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        data[p.Name] = FromJson(p.Value);
                    }
                    return data;
                case JsonValueKind.Array:
                    return e.EnumerateArray().Select(FromJson).ToList();
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    return e.TryGetInt64(out long n) ? n : e.GetDouble();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return e.GetBoolean();
                default:
                    return null;
            }
        }
    }
}
