/*
 * Wraps a single AlertDevice held under "data" in a JSON object. Text is parsed and passed to the
 * node overload, which rejects null or non-object input and turns an exception while reading into
 * false.
 */
using System;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    internal class AlertDeviceData
    {
        public AlertDevice Data { get; set; }

        public static bool TryJsonParse(String jsonString, out AlertDeviceData alertDeviceData)
        {
            return TryJsonParse(JSON.Parse(jsonString), out alertDeviceData);
        }

        public static bool TryJsonParse(JSONNode jsonNode, out AlertDeviceData alertDeviceData)
        {
            alertDeviceData = null;

            if (jsonNode == null || !jsonNode.IsObject)
                return false;

            try
            {
                alertDeviceData = new AlertDeviceData();
                // If AlertDevice parsing fails, the method still returns true and Data stays null.
                if(AlertDevice.TryJsonParse(jsonNode["data"], out AlertDevice Datum))
                    alertDeviceData.Data = Datum;
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
