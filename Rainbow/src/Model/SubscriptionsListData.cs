/*
 * Reads a paged list of subscriptions from a JSON object with a "data" array. The whole object
 * first goes to the inherited SetValues. Each array element is parsed by Subscription.FromJson,
 * and the count of parsed items is then passed to SetValues. Any exception yields null.
 */
using System;
using System.Collections.Generic;

using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    internal class SubscriptionsListData : ListWithOffset<Subscription>
    {
        #region Public methods - FromJson

        public static new SubscriptionsListData FromJson(string jsonString, string nodeName = null)
        {
            return SubscriptionsListData.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static new SubscriptionsListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || jsonNode.IsObject == false)
            {
                return null;
            }
            if (!String.IsNullOrWhiteSpace(nodeName))
            {
                return SubscriptionsListData.FromJson(jsonNode[nodeName]);
            }

            try
            {
                SubscriptionsListData result = new SubscriptionsListData();
                result.SetValues(jsonNode);

                JSONNode dataNode = jsonNode["data"];
                // When "data" is missing or not an array, Data is left unassigned and the
                // count-based SetValues call never runs.
                if (dataNode != null && dataNode.IsArray)
                {
                    result.Data = new List<Subscription>();
                    foreach (KeyValuePair<string, JSONNode> kvp in dataNode)
                    {
                        // The cast pulls the element out of the pair. Entries that come back null
                        // are not added, so the reported count can be lower than the array length.
                        Subscription component = Subscription.FromJson((JSONNode)kvp);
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
