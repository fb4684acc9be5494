/*
 * Extracts one BubbleJoinedByPublicUrl from the "data" member of a JSON object. The string
 * overload parses and delegates to the node overload, which returns false for a null or non-object
 * node and for an exception while reading.
 */
using System;
using Rainbow.SimpleJSON;


namespace Rainbow.Model
{
    internal class BubbleJoinedByPublicUrlData
    {
        public BubbleJoinedByPublicUrl Data { get; set; }


        public static bool TryJsonParse(String jsonString, out BubbleJoinedByPublicUrlData bubbleJoinedByPublicUrlData)
        {
            return TryJsonParse(JSON.Parse(jsonString), out bubbleJoinedByPublicUrlData);
        }


        public static bool TryJsonParse(JSONNode jsonNode, out BubbleJoinedByPublicUrlData bubbleJoinedByPublicUrlData)
        {
            bubbleJoinedByPublicUrlData = null;

            if (jsonNode == null || !jsonNode.IsObject)
                return false;

            try
            {
                bubbleJoinedByPublicUrlData = new BubbleJoinedByPublicUrlData();
                // When this inner parse fails, the method still returns true and Data stays null.
                if(BubbleJoinedByPublicUrl.TryJsonParse(jsonNode["data"], out BubbleJoinedByPublicUrl Datum))
                    bubbleJoinedByPublicUrlData.Data = Datum;
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
