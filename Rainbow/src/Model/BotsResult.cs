/*
 * Maps a paged JSON response to a list of Bot objects plus total, limit and offset. The string
 * overload parses the text and calls the node overload, which returns false for null or non-object
 * input or an exception during reading.
 */
using System;
using System.Collections.Generic;
namespace Rainbow.Model
{
    public class BotsResult
    {
        public List<Bot> Data { get; set; }
        public int Total { get; set; }
        public int Limit { get; set; }
        public int Offset { get; set; }
        public static bool TryJsonParse(String jsonString, out BotsResult botsResult)
        {
            return TryJsonParse(SimpleJSON.JSON.Parse(jsonString), out botsResult);
        }
        public static bool TryJsonParse(SimpleJSON.JSONNode jsonNode, out BotsResult botsResult)
        {
            botsResult = null;
            if (jsonNode == null || !jsonNode.IsObject)
                return false;
            try
            {
                botsResult = new BotsResult();
                SimpleJSON.JSONNode data = jsonNode["data"];
                // Data remains null unless "data" is an array; the method still returns true.
                if (data != null && data.IsArray)
                {
                    botsResult.Data = new List<Bot>();
                    foreach (SimpleJSON.JSONNode item in data)
                    {
                        // Bots the parser rejects are skipped, so the list can be shorter than the
                        // array.
                        if(Bot.TryJsonParse(item, out Bot Item))
                            botsResult.Data.Add(Item);
                    }
                }
                // Read from the outer object whether or not "data" held items.
                botsResult.Total = UtilJson.AsInt(jsonNode, "total");
                botsResult.Limit = UtilJson.AsInt(jsonNode, "limit");
                botsResult.Offset = UtilJson.AsInt(jsonNode, "offset");
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
