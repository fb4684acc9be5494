/*
 * Builds a list of AlertTemplate objects from a paged JSON response, together with its total,
 * limit and offset. Text is parsed and handed to the node overload, which answers false for null
 * or non-object input and for any exception raised while reading.
 */
using System;
using System.Collections.Generic;

namespace Rainbow.Model
{
    public class AlertTemplatesData
    {
        public List<AlertTemplate> Data { get; set; }
        public int Total { get; set; }
        public int Limit { get; set; }
        public int Offset { get; set; }
        public static bool TryJsonParse(String jsonString, out AlertTemplatesData alertTemplatesData)
        {
            return TryJsonParse(SimpleJSON.JSON.Parse(jsonString), out alertTemplatesData);
        }
        public static bool TryJsonParse(SimpleJSON.JSONNode jsonNode, out AlertTemplatesData alertTemplatesData)
        {
            alertTemplatesData = null;
            if (jsonNode == null || !jsonNode.IsObject)
                return false;
            try
            {
                alertTemplatesData = new AlertTemplatesData();
                SimpleJSON.JSONNode data = jsonNode["data"];
                // Without a "data" array Data remains null; an empty array yields an empty list.
                if (data != null && data.IsArray)
                {
                    alertTemplatesData.Data = new List<AlertTemplate>();
                    foreach (SimpleJSON.JSONNode item in data)
                    {
                        // Items refused by the template parser are left out, so the list may be
                        // shorter than the array.
                        if(AlertTemplate.TryJsonParse(item, out AlertTemplate Item))
                            alertTemplatesData.Data.Add(Item);
                    }
                }
                // Taken from the top-level object, independent of the item list.
                alertTemplatesData.Total = UtilJson.AsInt(jsonNode, "total");
                alertTemplatesData.Limit = UtilJson.AsInt(jsonNode, "limit");
                alertTemplatesData.Offset = UtilJson.AsInt(jsonNode, "offset");
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
