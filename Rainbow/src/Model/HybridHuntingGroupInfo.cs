/*
 * Holds a hunting group's number, name, domain identifier, PBX type, cyclic search mode and
 * connection category, all read as strings from JSON. It uses the shared pattern of parsing,
 * optionally stepping into a named child, and returning null for a non-object or on any exception.
 */
#nullable enable
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    public class HybridHuntingGroupInfo
    {
        public string? HuntingGroupNumber { get; set; }
        public string? HuntingGroupName { get; set; }
        public string? DomainIdentifier { get; set; }
        public string? PbxType { get; set; }
        public string? CyclicSearchMode { get; set; }
        public string? ConnectionCategoryId { get; set; }

        public static HybridHuntingGroupInfo? FromJson(string jsonString, string? nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static HybridHuntingGroupInfo? FromJson(JSONNode? jsonNode, string? nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
                return null;

            // A named child is read in place of the given node; one that is missing or not an
            // object leads to null.
            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName], null);

            try
            {
                // Every property defaults to an empty string when its key is absent, so a parsed
                // object never holds null strings for keys that are merely missing.
                return new HybridHuntingGroupInfo
                {
                    HuntingGroupNumber = UtilJson.AsString(jsonNode, "huntingGroupNumber", ""),
                    HuntingGroupName = UtilJson.AsString(jsonNode, "huntingGroupName", ""),
                    DomainIdentifier = UtilJson.AsString(jsonNode, "domainIdentifier", ""),
                    PbxType = UtilJson.AsString(jsonNode, "pbxType", ""),
                    CyclicSearchMode = UtilJson.AsString(jsonNode, "cyclicSearchMode", ""),
                    ConnectionCategoryId = UtilJson.AsString(jsonNode, "connectionCategoryId", ""),
                };
            }
            catch { }

            return null;
        }
    }
}
