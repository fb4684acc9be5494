/*
 * Holds a URL and its expiration date read from JSON, plus a FileDescriptor slot. The parsers use
 * the shared string-to-node pattern and return null for a non-object or on any exception.
 */
#nullable enable
using System;
using Rainbow.SimpleJSON;
using Rainbow.Private;

namespace Rainbow.Model
{
    public class FileUrl
    {
        /// <summary>
        /// FromJson never fills this property, so after parsing it stays null until a caller sets
        /// it.
        /// </summary>
        [RainbowJsonAvoidParser]
        public FileDescriptor? FileDescriptor { get; set; }
        public string? Url { get; set; }
        public DateTime ExpirationDate { get; set; }

        public static FileUrl? FromJson(string jsonString, string? nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static FileUrl? FromJson(JSONNode? jsonNode, string? nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
                return null;

            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName], null);

            try
            {
                // Url defaults to an empty string, and the date is whatever UtilJson.AsDateTime
                // returns for "expirationDate".
                return new FileUrl
                {
                    Url = UtilJson.AsString(jsonNode, "url", ""),
                    ExpirationDate = UtilJson.AsDateTime(jsonNode, "expirationDate"),
                };
            }
            catch { }

            return null;
        }
    }
}
