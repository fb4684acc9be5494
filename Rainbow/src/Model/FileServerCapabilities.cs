/*
 * Reads the file server's upload and download chunk-size limits from JSON. It uses the same
 * pattern as the other model parsers: parse the string, optionally step into a named child object,
 * then read the fields, returning null on a non-object or on any exception.
 */
#nullable enable
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    internal class FileServerCapabilities
    {
        public long MaxChunkSizeUpload { get; set; }
        public long MaxChunkSizeDownload { get; set; }

        public static FileServerCapabilities? FromJson(string jsonString, string? nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static FileServerCapabilities? FromJson(JSONNode? jsonNode, string? nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
                return null;

            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName], null);

            try
            {
                // A missing key leaves its chunk size at 0.
                return new FileServerCapabilities
                {
                    MaxChunkSizeUpload = UtilJson.AsLong(jsonNode, "maxChunkSizeUpload", 0),
                    MaxChunkSizeDownload = UtilJson.AsLong(jsonNode, "maxChunkSizeDownload", 0)
                };
            }
            catch { }

            return null;
        }
    }
}
