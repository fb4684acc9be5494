/*
 * Extracts one AlertFilter from the "data" field of a JSON object; the string overload only parses
 * and forwards, and the node overload returns false for a null or non-object node or an exception
 * while reading.
 */
using System;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    internal class AlertFilterData
    {
        public AlertFilter Data { get; set; }

        public static bool TryJsonParse(String jsonString, out AlertFilterData alertFilterData)
        {
            return TryJsonParse(JSON.Parse(jsonString), out alertFilterData);
        }

        public static bool TryJsonParse(JSONNode jsonNode, out AlertFilterData alertFilterData)
        {
            alertFilterData = null;

            if (jsonNode == null || !jsonNode.IsObject)
                return false;

            try
            {
                alertFilterData = new AlertFilterData();
                // True does not imply Data is set: a rejected "data" value leaves it null.
                if(AlertFilter.TryJsonParse(jsonNode["data"], out AlertFilter Datum))
                    alertFilterData.Data = Datum;
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
