/*
 * Parses a paged JSON response into a list of ApplicationInfo objects along with total, limit and
 * offset from the same object. Text goes through the string overload into the node overload, which
 * returns false for null or non-object input or an exception while reading.
 */
using System;
using System.Collections.Generic;

namespace Rainbow.Model
{
    public class ApplicationsInfoData
    {
        public List<ApplicationInfo> Data { get; set; }
        public int Total { get; set; }
        public int Limit { get; set; }
        public int Offset { get; set; }
        public static bool TryJsonParse(String jsonString, out ApplicationsInfoData applicationsInfoData)
        {
            return TryJsonParse(SimpleJSON.JSON.Parse(jsonString), out applicationsInfoData);
        }
        public static bool TryJsonParse(SimpleJSON.JSONNode jsonNode, out ApplicationsInfoData applicationsInfoData)
        {
            applicationsInfoData = null;
            if (jsonNode == null || !jsonNode.IsObject)
                return false;
            try
            {
                applicationsInfoData = new ApplicationsInfoData();
                SimpleJSON.JSONNode data = jsonNode["data"];
                // Data is left null unless "data" is an array, and the method still reports
                // success.
                if (data != null && data.IsArray)
                {
                    applicationsInfoData.Data = new List<ApplicationInfo>();
                    foreach (SimpleJSON.JSONNode item in data)
                    {
                        // Entries rejected by ApplicationInfo parsing are skipped, so two good
                        // entries out of three give a two-item list.
                        if(ApplicationInfo.TryJsonParse(item, out ApplicationInfo Item))
                            applicationsInfoData.Data.Add(Item);
                    }
                }
                // These values come from the top-level object and are read even when "data" is
                // absent.
                applicationsInfoData.Total = UtilJson.AsInt(jsonNode, "total");
                applicationsInfoData.Limit = UtilJson.AsInt(jsonNode, "limit");
                applicationsInfoData.Offset = UtilJson.AsInt(jsonNode, "offset");
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
