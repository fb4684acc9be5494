/*
 * Parses a page of bubbles without inheriting the shared paging helpers: it builds Data from the
 * "data" array with Bubble.FromJson and then reads total, limit and offset itself.
 */
using Rainbow.SimpleJSON;
using System.Collections.Generic;

namespace Rainbow.Model
{
    /// <summary>
    /// This class represents a list of bubbles.
    /// </summary>
    internal class BubblesListData
    {
        public List<Bubble> Data { get; set; }
        public int Total { get; set; }
        public int Limit { get; set; }
        public int Offset { get; set; }

        #region Public Methods

        public static BubblesListData FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static BubblesListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if ((jsonNode == null) || (!jsonNode.IsObject)) return null;
            if (!string.IsNullOrWhiteSpace(nodeName)) return FromJson(jsonNode[nodeName], null);

            try
            {
                BubblesListData returnedObject = new BubblesListData();

                // parse data
                JSONNode dataJsonNode = jsonNode["data"];
                // When "data" is absent or not an array, Data stays null, not an empty list.
                if ((dataJsonNode != null) && (dataJsonNode.IsArray))
                {
                    returnedObject.Data = new List<Bubble>();
                    foreach (KeyValuePair<string, JSONNode> item in dataJsonNode)
                    {
                        Bubble instance = Bubble.FromJson(item);
                        if (instance != null) returnedObject.Data.Add(instance);
                    }
                }
                // Unlike the lists built on ListWithOffset, the item count is never used as a
                // fallback: a missing total stays 0 even when bubbles were parsed.
                returnedObject.Total = UtilJson.AsInt(jsonNode, "total", 0);
                returnedObject.Limit = UtilJson.AsInt(jsonNode, "limit", 0);
                returnedObject.Offset = UtilJson.AsInt(jsonNode, "offset", 0);

                return returnedObject;
            }
            catch
            { }

            // Any exception while parsing, including one thrown out of Bubble.FromJson, discards
            // the partial result and gives null.
            return null;
        }
        #endregion Public Methods
    }
}
