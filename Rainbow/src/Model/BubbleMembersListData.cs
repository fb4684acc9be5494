/*
 * Parses a paged list of bubble members: paging numbers come from the top-level object through the
 * inherited SetValues, then each element of the "data" array is turned into a BubbleMember and
 * kept when parsing succeeds.
 */
using Rainbow.SimpleJSON;
using System;
using System.Collections.Generic;
using static Rainbow.Util;

namespace Rainbow.Model
{
    /// <summary>
    /// This class represents a structured list of room members.
    /// </summary>
    internal class BubbleMembersListData : ListWithOffset<BubbleMember>
    {
        #region Public Methods

        public static BubbleMembersListData FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static BubbleMembersListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if ((jsonNode == null) || (!jsonNode.IsObject)) return null;
            // A node name means the list sits one level down; the child is parsed with no further
            // name.
            if (!string.IsNullOrWhiteSpace(nodeName)) return FromJson(jsonNode[nodeName], null);

            try
            {
                BubbleMembersListData returnedObject = new BubbleMembersListData();

                // parse properties inherited
                returnedObject.SetValues(jsonNode as JSONNode);

                // parse data
                JSONNode dataJsonNode = jsonNode["data"];
                if ((dataJsonNode != null) && (dataJsonNode.IsArray))
                {
                    returnedObject.Data = new List<BubbleMember>();
                    foreach (KeyValuePair<string, JSONNode> item in dataJsonNode)
                    {
                        BubbleMember instance = BubbleMember.FromJson(item);
                        if (instance != null) returnedObject.Data.Add(instance);
                    }
                    // Only a zero total is overwritten: 5 members kept with total 0 give Total 5,
                    // Limit 5, Offset 0. Any exception returns null rather than a partial list.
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
