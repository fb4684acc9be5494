using System.Collections.Generic;
using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// A page of channel members read from a paged reply; Data is filled only when "data" is an
    /// array.
    /// </summary>
    internal class ChannelMembersListData : ListWithOffset<ChannelMember>
    {
        /// <summary>
        /// Deserializes the specified json string into a ChannelMembersListData object.
        /// </summary>
        /// <param name="jsonString">The json string.
        /// This json document must be in the following format:
        /// {
        ///   "total": 0,
        ///   "offset": 0,
        ///   "margin": 0,
        ///   "limit": 0,
        ///   "data": [
        ///     "string"
        ///   ]
        /// }</param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static ChannelMembersListData FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Deserializes the specified JsonNode into a ChannelMembersListData object.
        /// </summary>
        /// <param name="jsonNode">The json node.
        /// This json document must be in the following format:
        /// {
        ///   "total": 0,
        ///   "offset": 0,
        ///   "margin": 0,
        ///   "limit": 0,
        ///   "data": ["string"]
        /// }</param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static new ChannelMembersListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if ((jsonNode == null) || (!jsonNode.IsObject)) return null;
            if (!string.IsNullOrWhiteSpace(nodeName)) return FromJson(jsonNode[nodeName]);
            try
            {
                ChannelMembersListData result = new ChannelMembersListData();
                // Paging fields are read first; if "data" is an array the count is set again
                // afterwards from the members actually parsed.
                result.SetValues(jsonNode);
                JSONNode dataNode = jsonNode["data"];
                if (dataNode is { IsArray: true })
                {
                    result.Data = new List<ChannelMember>();
                    foreach (KeyValuePair<string, JSONNode> kv in dataNode)
                    {
                        // Entries that fail to parse come back null and are dropped, so Data can
                        // be shorter than the reply's array.
                        ChannelMember contact = ChannelMember.FromJson(kv);
                        if (contact != null) result.Data.Add(contact);
                    }
                    // Runs after the loop so the count reflects only members kept, e.g. 3 entries
                    // with 1 unparsable gives 2.
                    result.SetValues(result.Data.Count);
                }
                return result;
            }
            catch { }
            // Any exception in the paging fields or the entries discards the whole page as null.
            return null;
        }
    }
}
