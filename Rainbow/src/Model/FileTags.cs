/*
 * Holds the message id, message type and duration tags read from JSON. ToString formats them for
 * logging, and FromJson follows the shared parse, step into a named child, then read pattern,
 * returning null on failure.
 */
#nullable enable
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    public class FileTags
    {
        public string? MsgId { get; set; }
        public string? MessageType { get; set; }
        public long Duration { get; set; }

        public override string ToString()
        {
            var separator = Util.LogElementSeparator();
            // MessageType is not part of this text; only the id and the duration appear.
            return $"{separator}Id:{MsgId}{separator}Duration:{Duration}";
        }

        public static FileTags? FromJson(string jsonString, string? nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static FileTags? FromJson(JSONNode? jsonNode, string? nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
                return null;

            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName], null);

            try
            {
                // Absent keys give empty strings for the id and the type, and 0 for the duration.
                return new FileTags
                {
                    MsgId = UtilJson.AsString(jsonNode, "msgId", ""),
                    MessageType = UtilJson.AsString(jsonNode, "messageType", ""),
                    Duration = UtilJson.AsLong(jsonNode, "duration", 0),
                };
            }
            catch { }

            return null;
        }
    }
}
