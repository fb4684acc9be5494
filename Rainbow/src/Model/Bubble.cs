using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// A bubble (a chat room of several users): its id, jid, name and topic.
    /// </summary>
    public class Bubble
    {
        public string Id { get; set; }

        public string Jid { get; set; }

        public string Name { get; set; }

        public string Topic { get; set; }

        public override string ToString() => ToStringInternal(false, "medium", false);

        /// <summary>
        /// "small" gives the name only; other details add the ids and the topic. The text starts
        /// with a separator when separatorFirst is set. For a log, name and topic are masked.
        /// </summary>
        internal string ToStringInternal(bool asLog, string details, bool separatorFirst)
        {
            string separator = Util.LogElementSeparator();
            string result = (separatorFirst ? separator : "") + $"Name:[{Util.ToStringInternal(asLog, Name)}]";
            if (details == "small")
                return result;
            return result + $"{separator}Id:[{Id}]{separator}Jid:[{Jid}]{separator}Topic:[{Util.ToStringInternal(asLog, Topic)}]";
        }

        public static Bubble FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Non-objects give null, and a node name descends one level before parsing.
        /// </summary>
        public static Bubble FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
                return null;
            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName]);
            return new Bubble
            {
                Id = UtilJson.AsString(jsonNode, "id", ""),
                Jid = UtilJson.AsString(jsonNode, "jid", ""),
                Name = UtilJson.AsString(jsonNode, "name", ""),
                Topic = UtilJson.AsString(jsonNode, "topic", "")
            };
        }
    }
}
