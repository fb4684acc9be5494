/*
 * Reads one Alert from the "data" member of a JSON object: the string overload parses text and
 * defers to the node overload, which returns false for null or non-object input and for an
 * exception while reading.
 */
using System;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    internal class AlertData
    {
        public Alert Data { get; set; }

        public static bool TryJsonParse(String jsonString, out AlertData alertData)
        {
            return TryJsonParse(JSON.Parse(jsonString), out alertData);
        }

        public static bool TryJsonParse(JSONNode jsonNode, out AlertData alertData)
        {
            alertData = null;

            if (jsonNode == null || !jsonNode.IsObject)
                return false;

            try
            {
                alertData = new AlertData();
                // A rejected "data" value still gives a true result, with Data left null.
                if(Alert.TryJsonParse(jsonNode["data"], out Alert Datum))
                    alertData.Data = Datum;
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
