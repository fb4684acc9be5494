using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// Represents a member of channel
    /// </summary>
    /// <remarks>
    /// Should only be used as a list of members as this object miss some properties to be used alone 
    /// </remarks>
    public class ChannelMember
    {
        /// <summary> Gets/Sets the Id of the client </summary>
        public string Id { get; set; }

        /// <summary> Gets/Sets the Type of the client </summary>
        public string Type { get; set; }

        /// <summary> Gets/Sets the Invitation state of the member (true if user has pending invitation) </summary>
        public bool Invited { get; set; }

        /// <summary> Gets/Sets the Subscribe state of the member (true if user has accepted the invitation) </summary>
        public bool Subscribed { get; set; }

        /// <summary>
        /// Returns the string representation of the ChannelMember.
        /// </summary>
        /// <returns>The string representing the object </returns>
        public string ToString(string details = "medium")
        {
            return ToStringInternal(false, details);
        }

        /// <summary>
        /// Returns the complete representation of the Object  
        /// </summary>
        /// <returns>The string representing the object </returns>
        public override string ToString()
        {
            return ToStringInternal(false, "medium");
        }

        /// <summary>
        /// Returns the string representation of the object for logger  
        /// </summary>
        /// <param name="details">The details</param>
        /// <returns>The string representing the object </returns>
        public string ToLogString(string details = "medium")
        {
            return ToStringInternal(true, details);
        }

        internal string ToStringInternal(bool asLog, string details)
        {
            string separator = Util.LogElementSeparator();
            // The details value is ignored: every level gives the same four fields, each prefixed
            // by the separator.
            return $"{separator}Id:[{Id}]{separator}Type:[{Type}]{separator}Subscribed:[{Subscribed}]{separator}Invited:[{Invited}]";
        }

        /// <summary>
        /// Deserializes the specified json string into a ChannelMember object.
        /// </summary>
        /// <param name="jsonString">The json string.
        /// This json document must be in the following format:
        /// {
        ///   "id": "string",
        ///   "type": "string",
        ///   "invited": true,
        ///   "subscribed": true
        /// }</param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static ChannelMember FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Deserializes the specified JsonNode into a ChannelMember object.
        /// </summary>
        /// <param name="jsonNode">The json node.
        /// This json document must be in the following format:
        /// {
        ///   "id": "string",
        ///   "type": "string",
        ///   "invited": true,
        ///   "subscribed": true
        /// }</param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static ChannelMember FromJson(JSONNode jsonNode, string nodeName = null)
        {
            // Null or non-object input, such as an array, gives null, not an empty member.
            if ((jsonNode == null) || (!jsonNode.IsObject)) return null;
            // The named child is parsed without the name; a missing or non-object child gives
            // null.
            if (!string.IsNullOrWhiteSpace(nodeName)) return FromJson(jsonNode[nodeName]);
            // Parse failures inside the initializer are swallowed and reported as null.
            try
            {
                return new ChannelMember
                {
                    Id = UtilJson.AsString(jsonNode, "id"),
                    Type = UtilJson.AsString(jsonNode, "type"),
                    Invited = UtilJson.AsBoolean(jsonNode, "invited"),
                    Subscribed = UtilJson.AsBoolean(jsonNode, "subscribed"),
                };
            }
            catch { }
            return null;
        }
    }
}
