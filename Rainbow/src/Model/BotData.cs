/*
 * Wraps one Bot from the "data" member of a JSON object; the string overload parses and forwards,
 * and false comes back for null or non-object input or an exception.
 */
using System;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    internal class BotData
    {
        public Bot Data { get; set; }

        public static bool TryJsonParse(String jsonString, out BotData botData)
        {
            return TryJsonParse(JSON.Parse(jsonString), out botData);
        }

        public static bool TryJsonParse(JSONNode jsonNode, out BotData botData)
        {
            botData = null;

            if (jsonNode == null || !jsonNode.IsObject)
                return false;

            try
            {
                botData = new BotData();
                // A rejected "data" value still yields true, with Data null.
                if(Bot.TryJsonParse(jsonNode["data"], out Bot Datum))
                    botData.Data = Datum;
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
