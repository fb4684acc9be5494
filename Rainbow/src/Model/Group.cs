/*
 * Reads a group of contacts the user made from a server JSON object, keeping its members as a list
 * of user ids.
 */
using Rainbow.SimpleJSON;
using System.Collections.Generic;

namespace Rainbow.Model
{
    /// <summary>
    /// A group of contacts the user made: its id, name, comment and the ids of its users.
    /// </summary>
    public class Group
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }

        public List<string> Users { get; set; }

        /// <summary>
        /// Users may be null, so the count is taken with ?. and prints as empty rather than
        /// throwing.
        /// </summary>
        public override string ToString() => $"Id:[{Id}] - Name:[{Name}] - Users:[{Users?.Count}]";

        public static Group FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
                return null;
            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName]);
            // Text fields default to empty strings, and Users holds whatever UtilJson.AsStringList
            // returns for the users key.
            return new Group
            {
                Id = UtilJson.AsString(jsonNode, "id", ""),
                Name = UtilJson.AsString(jsonNode, "name", ""),
                Comment = UtilJson.AsString(jsonNode, "comment", ""),
                Users = UtilJson.AsStringList(jsonNode, "users")
            };
        }
    }
}
