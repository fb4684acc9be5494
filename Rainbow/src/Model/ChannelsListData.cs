using System.Collections.Generic;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// Represents a container for a page of channels (1..n) in a channel search result <see cref="ChannelsService.SearchChannels()"/>, etc.
    /// </summary>
    public class ChannelsListData : ListWithOffset<Channel>
    {
        /// <summary>
        /// Deserializes the specified json string into a ChannelsListData object.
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
        public static ChannelsListData FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Deserializes the specified JsonNode into a ChannelsListData object.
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
        public static new ChannelsListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            // The property pattern rejects null and non-object nodes in one test, matching the
            // explicit checks in the sibling types.
            if ((jsonNode is not { IsObject: true })) return null;
            if (!string.IsNullOrWhiteSpace(nodeName)) return FromJson(jsonNode[nodeName]);
            try
            {
                ChannelsListData result = new ChannelsListData();
                // Paging fields come from the reply before "data" is read; without a "data" array,
                // Data stays unset and the count stays as read.
                result.SetValues(jsonNode);
                JSONNode dataNode = jsonNode["data"];
                if (dataNode is { IsArray: true })
                {
                    result.Data = new List<Channel>();
                    foreach (KeyValuePair<string, JSONNode> kv in dataNode)
                    {
                        // Each array element goes to Channel.FromJson; null results are skipped,
                        // not stored.
                        Channel contact = Channel.FromJson(kv);
                        if (contact != null) result.Data.Add(contact);
                    }
                    // Recomputed from the kept channels, e.g. 10 received with 2 unparsable
                    // records 8.
                    result.SetValues(result.Data.Count);
                }
                return result;
            }
            catch { }
            // Any exception drops the whole page, so callers get null rather than a partial list.
            return null;
        }
    }
}
