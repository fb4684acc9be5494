using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// A conversation with a Peer: a user ("user"), a bubble ("room") or a bot ("bot").
    /// </summary>
    public class Conversation
    {
        public string Id { get; set; }

        public Peer Peer { get; set; }

        public override string ToString() => $"Id:[{Id}] - Peer:[{Peer}]";

        public static Conversation FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Non-objects give null, and a node name descends one level before parsing. The server
        /// names a user peer "user", a bubble "room" and a bot "bot".
        /// </summary>
        public static Conversation FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
                return null;
            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName]);
            return new Conversation
            {
                Id = UtilJson.AsString(jsonNode, "id", ""),
                Peer = new Peer
                {
                    Id = UtilJson.AsString(jsonNode, "peerId", ""),
                    Jid = UtilJson.AsString(jsonNode, "jid_im", ""),
                    DisplayName = UtilJson.AsString(jsonNode, "name", ""),
                    Type = UtilJson.AsString(jsonNode, "type", "")
                }
            };
        }
    }
}
