/*
 * Reads a paged list of TVs from a JSON object whose items are in a "data" array. SetValues first
 * receives the whole object. Each element is parsed by TV.FromJson, and SetValues then receives
 * the count of TVs kept. Any exception returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// Describe a block to retrieve a list of TVs from a Rainbow service.
    /// </summary>
    public class TVsListData : ListWithOffset<TV>
    {

        #region Public methods - FromJson
        public static new TVsListData FromJson(string jsonString, string nodeName = null)
        {
            return TVsListData.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static new TVsListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || jsonNode.IsObject == false)
            {
                return null;
            }
            if (!String.IsNullOrWhiteSpace(nodeName))
            {
                return TVsListData.FromJson(jsonNode[nodeName]);
            }

            try
            {
                TVsListData result = new TVsListData();
                result.SetValues(jsonNode);

                JSONNode dataNode = jsonNode["data"];
                // When "data" is missing or not an array, Data is not assigned and the count-based
                // SetValues call does not run.
                if (dataNode != null && dataNode.IsArray)
                {
                    result.Data = new List<TV>();
                    foreach (KeyValuePair<string, JSONNode> kvp in dataNode)
                    {
                        // The cast extracts the element from the pair. Elements that TV.FromJson
                        // rejects are skipped, so three entries with one bad one report a count of
                        // 2.
                        TV component = TV.FromJson((JSONNode)kvp);
                        if (component != null)
                        {
                            result.Data.Add(component);
                        }
                    }
                    result.SetValues(result.Data.Count);
                }
                return result;
            }
            catch
            {
            }
            return null;
        }
        #endregion Public methods - FromJson

    }
}
