/*
 * Collects AlertReportDetails entries from the "data" array of a JSON object; unlike the paged
 * wrappers it reads no total, limit or offset. Text input is parsed and passed to the node
 * overload, which returns false for null or non-object input or on an exception.
 */
using System;
using System.Collections.Generic;


namespace Rainbow.Model
{
    internal class AlertReportDetailsData
    {
        public List<AlertReportDetails> Data { get; set; }


        public static bool TryJsonParse(String jsonString, out AlertReportDetailsData alertReportDetailsData)
        {
            return TryJsonParse(SimpleJSON.JSON.Parse(jsonString), out alertReportDetailsData);
        }


        public static bool TryJsonParse(SimpleJSON.JSONNode jsonNode, out AlertReportDetailsData alertReportDetailsData)
        {
            alertReportDetailsData = null;

            if (jsonNode == null || !jsonNode.IsObject)
                return false;

            try
            {
                alertReportDetailsData = new AlertReportDetailsData();

                SimpleJSON.JSONNode data = jsonNode["data"];
                // A missing or non-array "data" leaves Data null while the method still returns
                // true.
                if (data != null && data.IsArray)
                {
                    alertReportDetailsData.Data = new List<AlertReportDetails>();
                    foreach (SimpleJSON.JSONNode item in data)
                    {
                        // Entries the item parser rejects are dropped, so the list can be shorter
                        // than the array.
                        if(AlertReportDetails.TryJsonParse(item, out AlertReportDetails Item))
                            alertReportDetailsData.Data.Add(Item);
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
