/*
 * Reads typed values out of a JSON object node (a missing key, a JSON null or a value of another
 * kind gives the default) and adds typed values to a JSON object. Dates are ISO 8601 texts, read
 * and written in UTC. ToJson writes a dictionary of plain values (strings, numbers, booleans,
 * dates, lists, nested dictionaries, JSON nodes) as JSON text.
 */
using Rainbow.SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Rainbow
{
    public static class UtilJson
    {
        internal const string DATE_FORMAT = "yyyy-MM-dd'T'HH:mm:ss.fff'Z'";

        private static JSONNode GetValue(JSONNode jsonNode, string key)
        {
            if (jsonNode == null || !jsonNode.IsObject)
                return null;
            var node = jsonNode[key];
            return node == null || node.IsNull ? null : node;
        }

        /// <summary>
        /// Returns true when the object has the key (even with a null value).
        /// </summary>
        public static bool CheckJsonNode(this JSONNode jsonNode, string key)
        {
            return jsonNode != null && jsonNode.IsObject && jsonNode[key] != null;
        }

        /// <summary>
        /// Text of a string, number or boolean value; defaultValue otherwise.
        /// </summary>
        public static string AsString(this JSONNode jsonNode, string key, string defaultValue = null)
        {
            var node = GetValue(jsonNode, key);
            if (node == null || node.IsObject || node.IsArray)
                return defaultValue;
            return node.Value;
        }

        /// <summary>
        /// A JSON boolean, or the text "true"/"false" in any case; defaultValue otherwise.
        /// </summary>
        public static bool AsBoolean(this JSONNode jsonNode, string key, bool defaultValue = false)
        {
            var node = GetValue(jsonNode, key);
            if (node != null && (node.IsBoolean || node.IsString) && bool.TryParse(node.Value, out bool result))
                return result;
            return defaultValue;
        }

        public static int AsInt(this JSONNode jsonNode, string key, int defaultValue = 0)
        {
            double? value = AsNumber(jsonNode, key);
            return value.HasValue && value >= int.MinValue && value <= int.MaxValue ? (int)value.Value : defaultValue;
        }

        public static long AsLong(this JSONNode jsonNode, string key, long defaultValue = 0)
        {
            var node = GetValue(jsonNode, key);
            if (node != null && (node.IsNumber || node.IsString) && long.TryParse(node.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long result))
                return result;
            double? value = AsNumber(jsonNode, key);
            return value.HasValue && value >= long.MinValue && value <= long.MaxValue ? (long)value.Value : defaultValue;
        }

        public static double AsDouble(this JSONNode jsonNode, string key, double defaultValue = 0)
        {
            return AsNumber(jsonNode, key) ?? defaultValue;
        }

        /// <summary>
        /// A number, or a string holding a number.
        /// </summary>
        private static double? AsNumber(JSONNode jsonNode, string key)
        {
            var node = GetValue(jsonNode, key);
            if (node != null && (node.IsNumber || node.IsString)
                && double.TryParse(node.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
                return result;
            return null;
        }

        /// <summary>
        /// An ISO 8601 date, as UTC (a text without zone is taken as UTC); DateTime.MinValue when
        /// absent or invalid.
        /// </summary>
        public static DateTime AsDateTime(this JSONNode jsonNode, string key)
        {
            var node = GetValue(jsonNode, key);
            if (node != null && node.IsString
                && DateTime.TryParse(node.Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime result))
                return result;
            return DateTime.MinValue;
        }

        /// <summary>
        /// The texts of an array (its other items are skipped); an empty list when the key is
        /// absent or not an array.
        /// </summary>
        public static List<string> AsStringList(this JSONNode jsonNode, string key)
        {
            var list = new List<string>();
            var node = GetValue(jsonNode, key);
            if (node != null && node.IsArray)
            {
                foreach (JSONNode item in node)
                {
                    if (item.IsString || item.IsNumber || item.IsBoolean)
                        list.Add(item.Value);
                }
            }
            return list;
        }

        /// <summary>
        /// An object as a dictionary of plain values (see ToObject); null when the key is absent or
        /// not an object.
        /// </summary>
        public static Dictionary<string, object> AsDictionaryOfStringAndObject(this JSONNode jsonNode, string key)
        {
            var node = GetValue(jsonNode, key);
            return node != null && node.IsObject ? (Dictionary<string, object>)ToObject(node) : null;
        }

        /// <summary>
        /// A node as a plain value: string, bool, long or double, null, List of objects, or
        /// Dictionary of string and object.
        /// </summary>
        private static object ToObject(JSONNode node)
        {
            if (node == null || node.IsNull)
                return null;
            if (node.IsObject)
            {
                var dictionary = new Dictionary<string, object>();
                foreach (var kv in node)
                    dictionary[kv.Key] = ToObject(kv.Value);
                return dictionary;
            }
            if (node.IsArray)
            {
                var list = new List<object>();
                foreach (JSONNode item in node)
                    list.Add(ToObject(item));
                return list;
            }
            if (node.IsBoolean)
                return node.Value == "true";
            if (node.IsNumber)
            {
                if (long.TryParse(node.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l))
                    return l;
                return double.Parse(node.Value, CultureInfo.InvariantCulture);
            }
            return node.Value;
        }

        /// <summary>
        /// A plain value as a node; see ToObject for the kinds. Any other object is written as its
        /// text.
        /// </summary>
        private static JSONNode ToNode(object value)
        {
            switch (value)
            {
                case null:
                    return new JSONNull();
                case JSONNode node:
                    return node;
                case string s:
                    return new JSONString(s);
                case bool b:
                    return new JSONBool(b);
                case int or long or short or byte or uint or ulong:
                    return new JSONNumber(Convert.ToInt64(value));
                case double or float or decimal:
                    return new JSONNumber(Convert.ToDouble(value));
                case DateTime date:
                    return new JSONString(date.ToUniversalTime().ToString(DATE_FORMAT, CultureInfo.InvariantCulture));
                case Enum e:
                    return new JSONString(e.ToString());
                case IDictionary dictionary:
                    {
                        var obj = new JSONObject();
                        foreach (DictionaryEntry entry in dictionary)
                            obj.Add(entry.Key.ToString(), ToNode(entry.Value));
                        return obj;
                    }
                case IEnumerable enumerable:
                    {
                        var array = new JSONArray();
                        foreach (var item in enumerable)
                            array.Add(ToNode(item));
                        return array;
                    }
                default:
                    return new JSONString(value.ToString());
            }
        }

        public static string ToJson(Dictionary<string, object> dictionary)
        {
            return ToNode(dictionary).ToString();
        }

        // AddNode: a null string, list, dictionary or node is not written; the other values always are.

        public static void AddNode(JSONObject jsonObject, string key, string value)
        {
            if (value != null)
                jsonObject.Add(key, new JSONString(value));
        }

        public static void AddNode(JSONObject jsonObject, string key, bool value) => jsonObject.Add(key, new JSONBool(value));

        public static void AddNode(JSONObject jsonObject, string key, int value) => jsonObject.Add(key, new JSONNumber(value));

        public static void AddNode(JSONObject jsonObject, string key, long value) => jsonObject.Add(key, new JSONNumber(value));

        public static void AddNode(JSONObject jsonObject, string key, double value) => jsonObject.Add(key, new JSONNumber(value));

        public static void AddNode(JSONObject jsonObject, string key, DateTime value) => jsonObject.Add(key, ToNode(value));

        public static void AddNode(JSONObject jsonObject, string key, List<string> value)
        {
            if (value != null)
                jsonObject.Add(key, ToNode(value));
        }

        public static void AddNode(JSONObject jsonObject, string key, Dictionary<string, object> value)
        {
            if (value != null)
                jsonObject.Add(key, ToNode(value));
        }

        public static void AddNode(JSONObject jsonObject, string key, JSONNode value)
        {
            if (value != null)
                jsonObject.Add(key, value);
        }
    }
}
