/*
 * Holds what a public bubble link reveals before joining: the bubble's name, topic and lock state
 * and the inviting person's first name, last name and company. FromJson reads them from keys
 * prefixed room and inviting, and TryJsonParse wraps it as a true or false result.
 */
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// The class BubbleValidityByPublicUrl represents informations about a public url to join a bubble without being a member of it.
    /// </summary>
    public class BubbleValidityByPublicUrl
    {
        [Private.RainbowJsonSpecificName("RoomName")]
        public string BubbleName { get; set; }

        [Private.RainbowJsonSpecificName("RoomTopic")]
        public string BubbleTopic { get; set; }

        [Private.RainbowJsonSpecificName("RoomLocked")]
        public bool BubbleLocked { get; set; }

        /// <summary>
        /// Plain text taken from invitingFirstName, invitingLastName and invitingCompanyName; each
        /// becomes an empty string when its key is absent.
        /// </summary>
        public string InvitingFirstName { get; set; }
        public string InvitingLastName { get; set; }
        public string InvitingCompanyName { get; set; }

        /// <summary>
        /// Same as FromJson: false (and null) when the node gives no BubbleValidityByPublicUrl.
        /// </summary>
        public static bool TryJsonParse(JSONNode jsonNode, out BubbleValidityByPublicUrl bubbleValidityByPublicUrl)
        {
            bubbleValidityByPublicUrl = FromJson(jsonNode);
            return bubbleValidityByPublicUrl != null;
        }

        public static BubbleValidityByPublicUrl FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static BubbleValidityByPublicUrl FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if ((jsonNode == null) || (!jsonNode.IsObject)) return null;
            // A node name parses the named child instead; null or non-object input, at either
            // level, gives null.
            if (!string.IsNullOrWhiteSpace(nodeName)) return FromJson(jsonNode[nodeName], null);

            try
            {
                // Missing text keys become empty strings and a missing roomLocked becomes false,
                // so an absent lock flag reads as an unlocked bubble.
                BubbleValidityByPublicUrl returnedObject = new BubbleValidityByPublicUrl()
                {
                    BubbleName = UtilJson.AsString(jsonNode, "roomName", ""),
                    BubbleTopic = UtilJson.AsString(jsonNode, "roomTopic", ""),
                    BubbleLocked = UtilJson.AsBoolean(jsonNode, "roomLocked", false),
                    InvitingFirstName = UtilJson.AsString(jsonNode, "invitingFirstName", ""),
                    InvitingLastName = UtilJson.AsString(jsonNode, "invitingLastName", ""),
                    InvitingCompanyName = UtilJson.AsString(jsonNode, "invitingCompanyName", "")
                };
                return returnedObject;
            }
            catch
            { }

            return null;
        }
    }
}
