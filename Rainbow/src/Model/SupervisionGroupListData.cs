/*
 * Reads a paged list of supervision groups from a JSON object holding a "data" array. The
 * inherited SetValues receives the whole object first. Each element is parsed with
 * SupervisionGroup.FromJson, and SetValues then receives the number of groups kept. Any exception
 * returns null rather than a partly filled list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    public class SupervisionGroupListData : ListWithOffset<SupervisionGroup>
    {

        #region Public methods - FromJson

        public static new SupervisionGroupListData FromJson(string jsonString, string nodeName = null)
        {
            return SupervisionGroupListData.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static new SupervisionGroupListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || jsonNode.IsObject == false)
            {
                return null;
            }
            if (!String.IsNullOrWhiteSpace(nodeName))
            {
                return SupervisionGroupListData.FromJson(jsonNode[nodeName]);
            }

            try
            {
                SupervisionGroupListData result = new SupervisionGroupListData();
                result.SetValues(jsonNode);

                JSONNode dataNode = jsonNode["data"];
                // If "data" is absent or not an array, Data is not assigned and the second
                // SetValues call is skipped.
                if (dataNode != null && dataNode.IsArray)
                {
                    result.Data = new List<SupervisionGroup>();
                    foreach (KeyValuePair<string, JSONNode> kvp in dataNode)
                    {
                        // The cast takes the element from each enumerated pair. Groups that fail
                        // to parse are left out, so for a four-element array with one bad group
                        // the count passed on is 3.
                        SupervisionGroup component = SupervisionGroup.FromJson((JSONNode)kvp);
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
