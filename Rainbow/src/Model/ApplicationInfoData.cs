/*
 * Wraps one ApplicationInfo taken from the "data" member of a JSON object. The string overload
 * parses and delegates; the node overload returns false when the node is null or not an object, or
 * when reading throws.
 */
using System;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    internal class ApplicationInfoData
    {
        public ApplicationInfo Data { get; set; }

        public static bool TryJsonParse(String jsonString, out ApplicationInfoData applicationInfoData)
        {
            return TryJsonParse(JSON.Parse(jsonString), out applicationInfoData);
        }

        public static bool TryJsonParse(JSONNode jsonNode, out ApplicationInfoData applicationInfoData)
        {
            applicationInfoData = null;

            if (jsonNode == null || !jsonNode.IsObject)
                return false;

            try
            {
                applicationInfoData = new ApplicationInfoData();
                // A false inner parse is not propagated: the method returns true with Data null.
                if(ApplicationInfo.TryJsonParse(jsonNode["data"], out ApplicationInfo Datum))
                    applicationInfoData.Data = Datum;
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
