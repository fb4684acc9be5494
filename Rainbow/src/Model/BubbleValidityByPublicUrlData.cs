/*
 * Reads one BubbleValidityByPublicUrl from the "data" field of a JSON object; the string overload
 * parses text and hands the node on, and the node overload returns false for null or non-object
 * input or when reading throws.
 */
using System;
using Rainbow.SimpleJSON;


namespace Rainbow.Model
{
    internal class BubbleValidityByPublicUrlData
    {
        public BubbleValidityByPublicUrl Data { get; set; }


        public static bool TryJsonParse(String jsonString, out BubbleValidityByPublicUrlData bubbleValidityByPublicUrlData)
        {
            return TryJsonParse(JSON.Parse(jsonString), out bubbleValidityByPublicUrlData);
        }


        public static bool TryJsonParse(JSONNode jsonNode, out BubbleValidityByPublicUrlData bubbleValidityByPublicUrlData)
        {
            bubbleValidityByPublicUrlData = null;

            if (jsonNode == null || !jsonNode.IsObject)
                return false;

            try
            {
                bubbleValidityByPublicUrlData = new BubbleValidityByPublicUrlData();
                // A failed inner parse leaves Data null without turning the result false.
                if(BubbleValidityByPublicUrl.TryJsonParse(jsonNode["data"], out BubbleValidityByPublicUrl Datum))
                    bubbleValidityByPublicUrlData.Data = Datum;
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
