/*
 * Reads a paged list of S2S connections from a JSON object whose items sit in a "data" array. The
 * inherited SetValues first receives the whole object. Each array element then goes through
 * S2SConnection.FromJson, and SetValues is called again with the number of items kept. Any
 * exception returns null rather than a partial list.
 */
using System;
using System.Collections.Generic;

using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    internal class S2SConnectionsListData : ListWithOffset<S2SConnection>
    {
        #region Public methods - FromJson

        public static new S2SConnectionsListData FromJson(string jsonString, string nodeName = null)
        {
            return S2SConnectionsListData.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static new S2SConnectionsListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || jsonNode.IsObject == false)
            {
                return null;
            }
            if (!String.IsNullOrWhiteSpace(nodeName))
            {
                return S2SConnectionsListData.FromJson(jsonNode[nodeName]);
            }

            try
            {
                S2SConnectionsListData result = new S2SConnectionsListData();
                result.SetValues(jsonNode);

                JSONNode dataNode = jsonNode["data"];
                // If "data" is missing or not an array, Data is not assigned here and the second
                // SetValues call is skipped.
                if (dataNode != null && dataNode.IsArray)
                {
                    result.Data = new List<S2SConnection>();
                    foreach (KeyValuePair<string, JSONNode> kvp in dataNode)
                    {
                        // The cast takes the element out of each enumerated pair. Elements that
                        // don't parse are dropped, so with three entries of which one is not an
                        // object, the count passed on is 2.
                        S2SConnection component = S2SConnection.FromJson((JSONNode)kvp);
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
