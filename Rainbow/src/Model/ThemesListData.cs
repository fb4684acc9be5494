/*
 * Reads a paged list of themes from a JSON object holding a "data" array. The inherited SetValues
 * gets the whole object first. Each element goes through Theme.FromJson, and SetValues is then
 * called with the count kept. Any exception gives null.
 */
using System;
using System.Collections.Generic;

using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    public class ThemesListData : ListWithOffset<Theme>
    {
        #region Public methods - FromJson

        public static new ThemesListData FromJson(string jsonString, string nodeName = null)
        {
            return ThemesListData.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static new ThemesListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || jsonNode.IsObject == false)
            {
                return null;
            }
            if (!String.IsNullOrWhiteSpace(nodeName))
            {
                return ThemesListData.FromJson(jsonNode[nodeName]);
            }

            try
            {
                ThemesListData result = new ThemesListData();
                result.SetValues(jsonNode);

                JSONNode dataNode = jsonNode["data"];
                // If "data" is absent or not an array, Data is not assigned and the second
                // SetValues call is skipped.
                if (dataNode != null && dataNode.IsArray)
                {
                    result.Data = new List<Theme>();
                    foreach (KeyValuePair<string, JSONNode> kvp in dataNode)
                    {
                        // The cast takes the element from each pair. Themes that fail to parse are
                        // left out, so the count can be below the array length.
                        Theme component = Theme.FromJson((JSONNode)kvp);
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
