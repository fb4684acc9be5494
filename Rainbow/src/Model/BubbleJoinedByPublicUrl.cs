/*
 * Reads the answer to joining a bubble through a public link: a JSON object with the keys roomId
 * and hasAlreadyJoinThisRoom becomes a BubbleJoinedByPublicUrl, whose properties say Bubble where
 * the JSON says room. Missing keys give an empty id and false.
 */
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// The class BubbleJoinedByPublicUrl represents informations about a confirmation that an invitee has joined a bubble.
    /// </summary>
    public class BubbleJoinedByPublicUrl
    {
        [Private.RainbowJsonSpecificName("RoomId")]
        public string BubbleId { get; set; }

        [Private.RainbowJsonSpecificName("HasAlreadyJoinThisRoom")]
        public bool HasAlreadyJoinThisBubble { get; set; }

        /// <summary>
        /// Same as FromJson: false (and null) when the node gives no BubbleJoinedByPublicUrl.
        /// </summary>
        public static bool TryJsonParse(JSONNode jsonNode, out BubbleJoinedByPublicUrl bubbleJoinedByPublicUrl)
        {
            // No node name is passed, so the given node itself must hold the keys.
            bubbleJoinedByPublicUrl = FromJson(jsonNode);
            return bubbleJoinedByPublicUrl != null;
        }

        public static BubbleJoinedByPublicUrl FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static BubbleJoinedByPublicUrl FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if ((jsonNode == null) || (!jsonNode.IsObject)) return null;
            // A node name selects a child object one level down; a null, non-object or missing
            // child returns null.
            if (!string.IsNullOrWhiteSpace(nodeName)) return FromJson(jsonNode[nodeName], null);

            try
            {
                BubbleJoinedByPublicUrl returnedObject = new BubbleJoinedByPublicUrl()
                {
                    BubbleId = UtilJson.AsString(jsonNode, "roomId", ""),
                    HasAlreadyJoinThisBubble = UtilJson.AsBoolean(jsonNode, "hasAlreadyJoinThisRoom", false)
                };
                return returnedObject;
            }
            catch
            { }

            // Reached only when building the object threw; the failure is swallowed and shows up
            // as null.
            return null;
        }
    }
}
