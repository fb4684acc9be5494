/*
 * Turns a paged JSON response into a list of AlertDevice objects plus the total, limit and offset
 * values read from the same object. The string overload parses text and defers to the node
 * overload, which returns false when the input is null or not a JSON object, or when reading
 * throws.
 */
using System;
using System.Collections.Generic;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    public class AlertDevicesData
    {
        public List<AlertDevice> Data { get; set; }
        public int Total { get; set; }
        public int Limit { get; set; }
        public int Offset { get; set; }

        public static bool TryJsonParse(String jsonString, out AlertDevicesData alertDevicesData)
        {
            return TryJsonParse(JSON.Parse(jsonString), out alertDevicesData);
        }

        public static bool TryJsonParse(JSONNode jsonNode, out AlertDevicesData alertDevicesData)
        {
            alertDevicesData = null;

            if (jsonNode == null || !jsonNode.IsObject)
                return false;

            try
            {
                alertDevicesData = new AlertDevicesData();
                JSONNode data = jsonNode["data"];
                // Data stays null unless "data" is an array; an empty array gives an empty list.
                if (data != null && data.IsArray)
                {
                    alertDevicesData.Data = new List<AlertDevice>();
                    foreach (JSONNode item in data)
                    {
                        // Items the AlertDevice parser rejects are skipped, so three entries with
                        // one rejected yield a two-item list.
                        if(AlertDevice.TryJsonParse(item, out AlertDevice Item))
                            alertDevicesData.Data.Add(Item);
                    }
                }
                // These counters come from the top-level object and are set whether or not "data"
                // was an array.
                alertDevicesData.Total = UtilJson.AsInt(jsonNode, "total");
                alertDevicesData.Limit = UtilJson.AsInt(jsonNode, "limit");
                alertDevicesData.Offset = UtilJson.AsInt(jsonNode, "offset");
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
