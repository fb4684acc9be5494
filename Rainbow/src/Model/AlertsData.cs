/*
 * Converts a paged JSON response into a list of Alert objects plus the total, limit and offset
 * found next to it. The string overload parses and forwards to the node overload, which returns
 * false on null or non-object input or on an exception.
 */
using System;
using System.Collections.Generic;

namespace Rainbow.Model
{
    public class AlertsData
    {
        public List<Alert> Data { get; set; }
        public int Total { get; set; }
        public int Limit { get; set; }
        public int Offset { get; set; }

        public static bool TryJsonParse(String jsonString, out AlertsData alertsData)
        {
            return TryJsonParse(SimpleJSON.JSON.Parse(jsonString), out alertsData);
        }

        public static bool TryJsonParse(SimpleJSON.JSONNode jsonNode, out AlertsData alertsData)
        {
            alertsData = null;

            if (jsonNode == null || !jsonNode.IsObject)
                return false;

            try
            {
                alertsData = new AlertsData();
                SimpleJSON.JSONNode data = jsonNode["data"];
                // Data is only created when "data" is an array; otherwise it stays null and true
                // is still returned.
                if (data != null && data.IsArray)
                {
                    alertsData.Data = new List<Alert>();
                    foreach (SimpleJSON.JSONNode item in data)
                    {
                        // Alerts that fail to parse are omitted rather than failing the whole
                        // response.
                        if(Alert.TryJsonParse(item, out Alert Item))
                            alertsData.Data.Add(Item);
                    }
                }
                // Read from the outer object even when the item list is missing.
                alertsData.Total = UtilJson.AsInt(jsonNode, "total");
                alertsData.Limit = UtilJson.AsInt(jsonNode, "limit");
                alertsData.Offset = UtilJson.AsInt(jsonNode, "offset");
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
