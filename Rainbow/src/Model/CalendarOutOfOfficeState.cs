/*
 * Reads the automatic-reply state of a user's calendar from a server JSON object into a plain data
 * class. Its ToString shows the switch and the period but never the message text.
 */
using System;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// The automatic reply (out of office) of a user's calendar: whether it is on, its period
    /// and its message.
    /// </summary>
    public class CalendarOutOfOfficeState
    {
        public bool Enabled { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public string Message { get; set; }

        public override string ToString() => $"Enabled:[{Enabled}] - Start:[{Start:o}] - End:[{End:o}]";

        public static CalendarOutOfOfficeState FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Null or a non-object node gives null. A non-blank nodeName parses that child instead,
        /// with no name, so only one level is followed.
        /// </summary>
        public static CalendarOutOfOfficeState FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
                return null;
            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName]);
            // Missing keys fall back to disabled and an empty message. The message text comes from
            // the key message_text, not message.
            return new CalendarOutOfOfficeState
            {
                Enabled = UtilJson.AsBoolean(jsonNode, "enabled", false),
                Start = UtilJson.AsDateTime(jsonNode, "start"),
                End = UtilJson.AsDateTime(jsonNode, "end"),
                Message = UtilJson.AsString(jsonNode, "message_text", "")
            };
        }
    }
}
