/*
 * Builds a SupervisionGroup from a JSON object: scalar fields, a creation date, the
 * supervisedUsers and supervisorUsers string lists, and a "members" array whose elements become
 * SupervisionMember objects through that class's own parser. Text goes through JSON.Parse into the
 * node overload, which does the work. The node overload returns null for a node that isn't an
 * object. It also returns null when any field read or member parse throws, so such a failure drops
 * the whole group rather than a single field.
 */
using System;
using System.Collections.Generic;

using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    public class SupervisionGroup
    {
        #region Public methods - FromJson

        public static SupervisionGroup FromJson(string jsonString, string nodeName = null)
        {
            return SupervisionGroup.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static SupervisionGroup FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || jsonNode.IsObject == false)
            {
                return null;
            }
            if (!String.IsNullOrWhiteSpace(nodeName))
            {
                // A non-blank nodeName selects that child and recurses without a name, so only one
                // level is followed.
                return SupervisionGroup.FromJson(jsonNode[nodeName]);
            }

            try
            {
                SupervisionGroup result = new SupervisionGroup
                {
                    Id = UtilJson.AsString(jsonNode, "id"),
                    Name = UtilJson.AsString(jsonNode, "name"),
                    Description = UtilJson.AsString(jsonNode, "description"),
                    CreationDate = UtilJson.AsDateTime(jsonNode, "creationDate"),
                    CompanyId = UtilJson.AsString(jsonNode, "companyId"),
                    Type = UtilJson.AsString(jsonNode, "type"),
                    IsEmptyAllowed = UtilJson.AsBoolean(jsonNode, "isEmptyAllowed"),
                    SupervisedUsers = UtilJson.AsStringList(jsonNode, "supervisedUsers"),
                    SupervisorUsers = UtilJson.AsStringList(jsonNode, "supervisorUsers")
                };

                JSONNode membersNode = jsonNode["members"];
                // Members stays null when "members" is missing or not an array, while an empty
                // array gives an empty list, so null and an empty list come from different inputs.
                if (membersNode != null && membersNode.IsArray)
                {
                    result.Members = new List<SupervisionMember>();
                    foreach (KeyValuePair<string, JSONNode> kvp in membersNode)
                    {
                        // Members that SupervisionMember.FromJson rejects come back null and are
                        // skipped, so Members can be shorter than the JSON array.
                        SupervisionMember component = SupervisionMember.FromJson((JSONNode)kvp);
                        if (component != null)
                        {
                            result.Members.Add(component);
                        }
                    }
                }

                return result;
            }
            catch
            {
            }
            return null;
        }

        #endregion Public methods - FromJson

        #region Public properties

        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime CreationDate { get; set; }
        public string CompanyId { get; set; }
        public string Type { get; set; }
        public bool IsEmptyAllowed { get; set; }
        public List<string> SupervisedUsers { get; set; }
        public List<string> SupervisorUsers { get; set; }
        public List<SupervisionMember> Members { get; set; }

        #endregion Public properties
    }
}
