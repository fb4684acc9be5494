/*
 * Builds a paged list of groups from JSON. The string overload parses the text and delegates to
 * the node overload. That overload passes the whole object to the inherited SetValues, then
 * converts each element of the "data" array with Group.FromJson. Groups that fail to convert are
 * dropped, and any exception returns null.
 */
#nullable enable
using System.Collections.Generic;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    internal class GroupsListData : ListWithOffset<Group>
    {
        public static GroupsListData? FromJson(string jsonString, string? nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static GroupsListData? FromJson(JSONNode? jsonNode, string? nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
                return null;

            // Descends exactly one level into the named child before doing any parsing.
            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName], null);

            try
            {
                var listData = new GroupsListData();
                listData.SetValues(jsonNode);

                var jsonData = jsonNode["data"];
                if (jsonData != null && jsonData.IsArray)
                {
                    listData.Data = new List<Group>();
                    foreach (var childNode in jsonData)
                    {
                        var group = Group.FromJson(childNode, null);
                        if (group != null)
                            listData.Data.Add(group);
                    }

                    // Receives the count of groups actually kept, so it can be smaller than the
                    // size of the "data" array.
                    listData.SetValues(listData.Data.Count);
                }

                return listData;
            }
            catch { }

            return null;
        }
    }
}
