using System.Collections.Generic;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary >
    /// Represents a container for a page of companies (1..n) in a company search result <see cref="CompaniesService.SearchCompanies"/>, etc.
    /// </summary>
    public class CompaniesListData : ListWithOffset<Company>
    {
        /// <summary>
        /// Deserializes the specified json string into a CompaniesListData object.
        /// </summary>
        /// <param name="jsonString">The json string.
        /// This json documents must be in the following format:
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
        public static CompaniesListData FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Deserializes the specified JsonNode into a CompaniesListData object.
        /// </summary>
        /// <param name="jsonNode">The json node.
        /// This json documents must be in the following format:
        /// {
        ///   "total": 0,
        ///   "offset": 0,
        ///   "margin": 0,
        ///   "limit": 0,
        ///   "data": ["string"]
        /// }</param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static new CompaniesListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if ((jsonNode == null) || (!jsonNode.IsObject)) return null;
            if (!string.IsNullOrWhiteSpace(nodeName)) return FromJson(jsonNode[nodeName]);
            try
            {
                CompaniesListData result = new CompaniesListData();
                // Paging fields are read first, then overridden from the parsed list when "data"
                // is an array.
                result.SetValues(jsonNode);
                JSONNode dataNode = jsonNode["data"];
                if (dataNode is { IsArray: true })
                {
                    result.Data = new List<Company>();
                    foreach (KeyValuePair<string, JSONNode> kv in dataNode)
                    {
                        // Companies that fail to parse are dropped silently rather than failing
                        // the page.
                        Company contact = Company.FromJson(kv);
                        if (contact != null) result.Data.Add(contact);
                    }
                    // The count reflects companies kept, e.g. 5 entries with 1 unparsable records
                    // 4.
                    result.SetValues(result.Data.Count);
                }
                return result;
            }
            catch { }
            // A failure anywhere in parsing returns null for the whole page.
            return null;
        }
    }
}
