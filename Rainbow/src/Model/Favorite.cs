using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// Data Mapper class to represent the data associated to Favorite contact provided by Rainbow server
    /// </summary>
    [RainbowJsonSpecificParser]
    public class Favorite
    {
        /// <summary>
        /// Peer is created here because FromJson fills Peer's fields through a nested initializer.
        /// Without it, the nested initializer would throw and FromJson would return null.
        /// </summary>
        public Favorite()
        {
            Peer = new Model.Peer();
        }

        /// <summary>
        /// The peer id and type are kept on a new Peer, not on the favorite itself.
        /// </summary>
        public Favorite(string id, string peerId, string type, int position)
        {
            Id = id;
            Position = position;
            Peer = new Peer
            {
                Id = peerId,
                Type = type
            };
        }

        public string Id { get; set; }
        public Peer Peer { get; set; }
        public int Position { get; set; }

        /// Returns a favorite object from its JSON string definition.
        public static Favorite FromJson(string jsonString, string nodeName = null)
        {
            return Favorite.FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// Returns a favorite object from its JSON node definition.
        public static Favorite FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject) return null;

            if (!string.IsNullOrWhiteSpace(nodeName))
                return Favorite.FromJson(jsonNode[nodeName]);

            try
            {
                // "peerId" and "type" sit flat in the JSON but are stored on the Peer made by the
                // default constructor.
                Favorite favorite = new Favorite
                {
                    Id = UtilJson.AsString(jsonNode, "id"),
                    Position = UtilJson.AsInt(jsonNode, "position"),
                    Peer =
                    {
                        Id = UtilJson.AsString(jsonNode, "peerId"),
                        Type = UtilJson.AsString(jsonNode, "type")
                    }
                };
                return favorite;
            }
            catch { }
            return null;
        }
    }
}
