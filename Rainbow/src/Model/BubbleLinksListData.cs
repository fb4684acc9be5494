/*
 * Parses a paged list of BubbleLink entries, each holding a room id, invitation URL and open
 * invite id. Total, limit and offset come from the top-level object through the inherited
 * SetValues; every element of "data" that BubbleLink.FromJson accepts is added.
 */
using Rainbow.SimpleJSON;
using System;
using System.Collections.Generic;
using static Rainbow.Util;

namespace Rainbow.Model
{
    /// <summary>
    /// This class represents a structured list of bubble links.
    /// </summary>
    internal class BubbleLinksListData : ListWithOffset<BubbleLink>
    {
        #region Public Methods

        public static BubbleLinksListData FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static BubbleLinksListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if ((jsonNode == null) || (!jsonNode.IsObject)) return null;
            if (!string.IsNullOrWhiteSpace(nodeName)) return FromJson(jsonNode[nodeName], null);

            try
            {
                BubbleLinksListData returnedObject = new BubbleLinksListData();

                // parse properties inherited
                returnedObject.SetValues(jsonNode);

                // parse data
                JSONNode dataJsonNode = jsonNode["data"];
                // If "data" is missing or not an array, Data is not assigned here and the paging
                // numbers keep only what the JSON gave.
                if ((dataJsonNode != null) && (dataJsonNode.IsArray))
                {
                    returnedObject.Data = new List<BubbleLink>();
                    foreach (KeyValuePair<string, JSONNode> item in dataJsonNode)
                    {
                        BubbleLink instance = BubbleLink.FromJson(item);
                        if (instance != null) returnedObject.Data.Add(instance);
                    }
                    // A zero total is replaced by the count of links kept, with Offset reset to 0;
                    // a non-zero total is left as sent.
                    returnedObject.SetValues(returnedObject.Data.Count);
                }
                return returnedObject;
            }
            catch
            { }

            return null;
        }
        #endregion Public Methods
    }
}
