/*
 * Holds one call-forward setting read from JSON: its type, whether it is active, its destination
 * and number, and its no-reply delay. It uses the shared pattern of parsing, optionally stepping
 * into a named child, and returning null for a non-object or on any exception.
 */
#nullable enable
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    public class HubCallForwardStatus
    {
        public string? Type { get; set; }
        public bool Activate { get; set; }
        public string? DestinationType { get; set; }
        public string? DestinationId { get; set; }
        public string? Number { get; set; }
        public int NoReplyDelay { get; set; }

        public static HubCallForwardStatus? FromJson(string jsonString, string? nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static HubCallForwardStatus? FromJson(JSONNode? jsonNode, string? nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
                return null;

            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName], null);

            try
            {
                // Absent keys give empty strings, false for Activate and 0 for NoReplyDelay. Any
                // exception thrown by a UtilJson reader discards the whole object and returns
                // null.
                return new HubCallForwardStatus
                {
                    Type = UtilJson.AsString(jsonNode, "type", ""),
                    Activate = UtilJson.AsBoolean(jsonNode, "activate", false),
                    DestinationType = UtilJson.AsString(jsonNode, "destinationType", ""),
                    DestinationId = UtilJson.AsString(jsonNode, "destinationId", ""),
                    Number = UtilJson.AsString(jsonNode, "number", ""),
                    NoReplyDelay = UtilJson.AsInt(jsonNode, "noReplyDelay", 0),
                };
            }
            catch { }

            return null;
        }
    }
}
