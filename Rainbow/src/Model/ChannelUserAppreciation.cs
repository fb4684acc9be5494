using System.Collections.Generic;
using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// Represent appreciations of a channel's user
    /// </summary>
    public class ChannelUserAppreciation
    {
        ///<summary> Gets/Sets the user's appreciation of a channel</summary>
        public string Appreciation { get; set; }

        ///<summary> Gets/Sets the user id that appreciate of a channel</summary>
        public string UserId { get; set; }

        /// <summary>
        /// Deserializes the specified json string into a ChannelUserAppreciation object.
        /// </summary>
        /// <param name="jsonString">The json string.
        /// This json document must be in the following format:
        /// {
        ///   "appreciation": "string",
        ///   "userId": "string"
        /// }</param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static ChannelUserAppreciation FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Deserializes the specified JsonNode into a ChannelUserAppreciation object.
        /// </summary>
        /// <param name="jsonNode">The json node.
        /// This json document must be in the following format:
        /// {
        ///   "appreciation": "string",
        ///   "userId": "string"
        /// }</param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static ChannelUserAppreciation FromJson(JSONNode jsonNode, string nodeName = null)
        {
            // Non-object input, including null, yields null.
            if ((jsonNode == null) || (!jsonNode.IsObject)) return null;
            // With a nodeName, parsing moves to that child; a missing child yields null.
            if (!string.IsNullOrWhiteSpace(nodeName)) return FromJson(jsonNode[nodeName]);
            // Exceptions while reading "appreciation" or "userId" are swallowed and give null.
            try
            {
                return new ChannelUserAppreciation
                {
                    Appreciation = UtilJson.AsString(jsonNode, "appreciation"),
                    UserId = UtilJson.AsString(jsonNode, "userId"),
                };
            }
            catch { }
            return null;
        }
    }

    /// <summary>
    /// Holds paging values plus a list of user appreciations; no parser is shown for it, and the
    /// list may be null.
    /// </summary>
    [RainbowJsonAvoidParser]
    internal class ChannelUserAppreciationsListData : BasicListWithOffset
    {
        public List<ChannelUserAppreciation> UserAppreciations { get; set; }
    }
}
