/*
 * Parses a paged response whose "data" array holds join company links into a ListWithOffset,
 * keeping only the elements that JoinCompanyLink.FromJson can map.
 */
using System;
using System.Collections.Generic;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// This object is a list of JoinCompanyLink enriched by paging capacity
    /// </summary>
    public class JoinCompanyLinksListData : ListWithOffset<JoinCompanyLink>
    {
        public static new JoinCompanyLinksListData FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static new JoinCompanyLinksListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
            {
                return null;
            }
            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                return FromJson(jsonNode[nodeName]);
            }

            try
            {
                var res = new JoinCompanyLinksListData();
                // Paging values are first taken from the whole response. The second SetValues
                // call, made only when "data" is an array, passes the number of links kept. That
                // number can be less than the array length when elements are not objects or fail
                // to parse.
                res.SetValues(jsonNode);

                var jsonData = jsonNode["data"];
                if (jsonData != null && jsonData.IsArray)
                {
                    res.Data = new List<JoinCompanyLink>();
                    foreach (KeyValuePair<string, JSONNode> kval in jsonData)
                    {
                        var element = JoinCompanyLink.FromJson(kval);
                        if (element != null)
                        {
                            res.Data.Add(element);
                        }
                    }
                    res.SetValues(res.Data.Count);
                }

                return res;
            }
            catch { }

            return null;
        }
    }
}
