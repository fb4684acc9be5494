/*
 * Builds a Channel from a server JSON object. The topic is read but left out of ToString.
 */
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// A channel (a feed of items published to its members): its id, name, topic and category.
    /// </summary>
    public class Channel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Topic { get; set; }

        public string Category { get; set; }

        public override string ToString() => $"Id:[{Id}] - Name:[{Name}] - Category:[{Category}]";

        public static Channel FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
                return null;
            // A non-blank nodeName descends to that child and parses it with no name, so only one
            // level is followed.
            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName]);
            // Each missing key gives an empty string rather than null, so callers can compare
            // fields without null checks.
            return new Channel
            {
                Id = UtilJson.AsString(jsonNode, "id", ""),
                Name = UtilJson.AsString(jsonNode, "name", ""),
                Topic = UtilJson.AsString(jsonNode, "topic", ""),
                Category = UtilJson.AsString(jsonNode, "category", "")
            };
        }
    }
}
