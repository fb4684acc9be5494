/*
 * Turns a JSON object into a paged list of Bot objects. The paging numbers total, limit and offset
 * are read first through the inherited SetValues, then each element of the "data" array goes
 * through Bot.FromJson and is kept only when it yields a Bot.
 */
using Rainbow.SimpleJSON;
using System;
using System.Collections.Generic;
using static Rainbow.Util;

namespace Rainbow.Model
{
    /// <summary>
    /// This class represents a structured list of bots.
    /// </summary>
    public class BotsListData : ListWithOffset<Bot>
    {
        #region Public Methods

        public static BotsListData FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static BotsListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if ((jsonNode == null) || (!jsonNode.IsObject)) return null;
            // A non-empty node name moves one level down and parses that child, passing null so
            // the descent stops there.
            if (!string.IsNullOrWhiteSpace(nodeName)) return FromJson(jsonNode[nodeName], null);

            try
            {
                BotsListData returnedObject = new BotsListData();

                // parse properties inherited
                returnedObject.SetValues(jsonNode);

                // parse data
                JSONNode dataJsonNode = jsonNode["data"];
                if ((dataJsonNode != null) && (dataJsonNode.IsArray))
                {
                    returnedObject.Data = new List<Bot>();
                    foreach (KeyValuePair<string, JSONNode> item in dataJsonNode)
                    {
                        Bot instance = Bot.FromJson(item);
                        if (instance != null) returnedObject.Data.Add(instance);
                    }
                    // Fills the paging numbers only if the server sent no total: 3 parsed bots and
                    // total 0 give Total 3, Limit 3, Offset 0; skipped elements are not counted.
                    returnedObject.SetValues(returnedObject.Data.Count);
                }
                return returnedObject;
            }
            catch
            { }

            return null;
        }
        #endregion Public Methods
    }
}
