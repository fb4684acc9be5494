/*
 * Gathers AlertReportSummary entries from the "data" array of a JSON object, with no paging
 * counters. The string overload parses and forwards to the node overload, which returns false on
 * null or non-object input or when an exception is thrown.
 */
using System;
using System.Collections.Generic;


namespace Rainbow.Model
{
    internal class AlertReportSummaryData
    {
        public List<AlertReportSummary> Data { get; set; }


        public static bool TryJsonParse(String jsonString, out AlertReportSummaryData alertReportSummaryData)
        {
            return TryJsonParse(SimpleJSON.JSON.Parse(jsonString), out alertReportSummaryData);
        }


        public static bool TryJsonParse(SimpleJSON.JSONNode jsonNode, out AlertReportSummaryData alertReportSummaryData)
        {
            alertReportSummaryData = null;

            if (jsonNode == null || !jsonNode.IsObject)
                return false;

            try
            {
                alertReportSummaryData = new AlertReportSummaryData();
                SimpleJSON.JSONNode data = jsonNode["data"];
                // Data stays null when "data" is absent or not an array, and the result is still
                // true.
                if (data != null && data.IsArray)
                {
                    alertReportSummaryData.Data = new List<AlertReportSummary>();
                    foreach (SimpleJSON.JSONNode item in data)
                    {
                        // Entries that fail to parse are skipped, so four entries with one failure
                        // give three.
                        if(AlertReportSummary.TryJsonParse(item, out AlertReportSummary Item))
                            alertReportSummaryData.Data.Add(Item);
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
