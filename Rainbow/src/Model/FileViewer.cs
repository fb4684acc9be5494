/*
 * Holds a viewer id and a type read from JSON. ToString formats the pair, and FromJson uses the
 * shared pattern of parsing, optionally stepping into a named child, and returning null on a
 * non-object or an exception.
 */
#nullable enable
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    public class FileViewer
    {
        public string? ViewerId { get; set; }
        public string? Type { get; set; }

        public override string ToString()
        {
            var separator = Util.LogElementSeparator();
            // Each value is wrapped in brackets, so an empty value still shows as "[]".
            return $"{separator}Id:[{ViewerId}]{separator}Type:[{Type}]";
        }

        public static FileViewer? FromJson(string jsonString, string? nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static FileViewer? FromJson(JSONNode? jsonNode, string? nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
                return null;

            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName], null);

            try
            {
                // Missing keys default to empty strings.
                return new FileViewer
                {
                    ViewerId = UtilJson.AsString(jsonNode, "viewerId", ""),
                    Type = UtilJson.AsString(jsonNode, "type", ""),
                };
            }
            catch { }

            return null;
        }
    }
}
