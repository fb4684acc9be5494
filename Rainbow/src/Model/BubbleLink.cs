using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// The class BubbleLink represents informations about link to join a bubble.
    /// </summary>
    internal class BubbleLink
    {
        #region Public Properties

        /// <summary>
        /// The identifier number of the bubble
        /// </summary>
        [Private.RainbowJsonSpecificName("RoomId")]
        public string BubbleId { get; set; }

        /// <summary>
        /// The public URL to invite someone and open access to the room.
        /// </summary>
        public string InvitationURL { get; set; }

        /// <summary>
        /// The identifier number of the invite, necessary to retrieve invite details.
        /// </summary>
        public string OpenInviteId { get; set; }
        #endregion Public Properties

        public static BubbleLink FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Every field defaults to "" when its key is absent, so callers should check for an empty
        /// InvitationURL rather than null. A non-object node or an exception returns null.
        /// </summary>
        public static BubbleLink FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if ((jsonNode == null) || (!jsonNode.IsObject)) return null;
            if (!string.IsNullOrWhiteSpace(nodeName)) return FromJson(jsonNode[nodeName], null);

            try
            {
                BubbleLink returnedObject = new BubbleLink()
                {
                    BubbleId = UtilJson.AsString(jsonNode, "roomId", ""),
                    InvitationURL = UtilJson.AsString(jsonNode, "invitationURL", ""),
                    OpenInviteId = UtilJson.AsString(jsonNode, "openInviteId", "")
                };
                return returnedObject;
            }
            catch
            { }

            return null;
        }
    }
}
