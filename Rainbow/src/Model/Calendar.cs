/*
 * Stores a calendar's email and whether it is enabled, and converts it both ways with JSON using
 * the same two keys, email and enabled, so ToJson output read back by FromJson gives the same
 * values.
 */
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    [Private.RainbowJsonNeedSerialization]
    public class Calendar
    {
        /// <summary>
        /// The empty constructor leaves Email null and Enabled false; FromJson uses it and then
        /// fills both values.
        /// </summary>
        public Calendar()
        { }

        public Calendar(string email, bool enabled)
        {
            this.Email = email;
            this.Enabled = enabled;
        }

        public string Email { get; set; }
        public bool Enabled { get; set; }

        public static Calendar FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static Calendar FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if ((jsonNode == null) || (!jsonNode.IsObject)) return null;
            if (!string.IsNullOrWhiteSpace(nodeName)) return FromJson(jsonNode[nodeName], null);

            try
            {
                Calendar returnedObject = new Calendar()
                {
                    Email = UtilJson.AsString(jsonNode, "email", ""),
                    Enabled = UtilJson.AsBoolean(jsonNode, "enabled", false)
                };
                return returnedObject;
            }
            catch
            { }

            return null;
        }

        /// <summary>
        /// Returns the JSON text of ToJsonNode, or null when the calendar is null or the conversion
        /// fails.
        /// </summary>
        public static string ToJson(Calendar calendar)
        {
            try
            {
                JSONNode jsonNode = ToJsonNode(calendar);
                if (jsonNode != null) return jsonNode.ToString();
            }
            catch
            { }

            return null;
        }

        public static JSONNode ToJsonNode(Calendar calendar)
        {
            // A null calendar gives null rather than an empty object.
            if (calendar == null) return null;

            try
            {
                // The node is built as a JSON object holding just the two fields that FromJson
                // reads.
                JSONObject instance = new JSONObject();
                UtilJson.AddNode(instance, "email", calendar.Email);
                UtilJson.AddNode(instance, "enabled", calendar.Enabled);
                return instance;
            }
            catch
            { }

            return null;
        }
    }
}
