/*
 * Maps a paged JSON response to a list of AlertFilter objects and the total, limit and offset read
 * beside it. Text goes through SimpleJSON parsing into the node overload, which returns false for
 * null or non-object input or an exception while reading.
 */
using System;
using System.Collections.Generic;

namespace Rainbow.Model
{
    public class AlertFiltersData
    {
        public List<AlertFilter> Data { get; set; }
        public int Total { get; set; }
        public int Limit { get; set; }
        public int Offset { get; set; }
        public static bool TryJsonParse(String jsonString, out AlertFiltersData alertFiltersData)
        {
            return TryJsonParse(SimpleJSON.JSON.Parse(jsonString), out alertFiltersData);
        }
        public static bool TryJsonParse(SimpleJSON.JSONNode jsonNode, out AlertFiltersData alertFiltersData)
        {
            alertFiltersData = null;
            if (jsonNode == null || !jsonNode.IsObject)
                return false;
            try
            {
                alertFiltersData = new AlertFiltersData();
                SimpleJSON.JSONNode data = jsonNode["data"];
                // A missing or non-array "data" leaves Data null, yet the method still returns
                // true.
                if (data != null && data.IsArray)
                {
                    alertFiltersData.Data = new List<AlertFilter>();
                    foreach (SimpleJSON.JSONNode item in data)
                    {
                        // Rejected items are dropped without notice, so Data.Count can be lower
                        // than the array length.
                        if(AlertFilter.TryJsonParse(item, out AlertFilter Item))
                            alertFiltersData.Data.Add(Item);
                    }
                }
                // Read from the top-level object regardless of what "data" held.
                alertFiltersData.Total = UtilJson.AsInt(jsonNode, "total");
                alertFiltersData.Limit = UtilJson.AsInt(jsonNode, "limit");
                alertFiltersData.Offset = UtilJson.AsInt(jsonNode, "offset");
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
