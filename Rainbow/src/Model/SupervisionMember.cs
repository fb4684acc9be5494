/*
 * Reads one supervision-group member from a JSON object: userId, a roles string list,
 * inOutPermission, status and isDelegationEnabled. The string overload parses and delegates. The
 * node overload returns null for a node that isn't an object, or when any read throws.
 */
using System;
using System.Collections.Generic;

using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    public class SupervisionMember
    {
        public static SupervisionMember FromJson(string jsonString, string nodeName = null)
        {
            return SupervisionMember.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static SupervisionMember FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || jsonNode.IsObject == false)
            {
                return null;
            }
            if (!String.IsNullOrWhiteSpace(nodeName))
            {
                // A non-blank nodeName selects that child and recurses with no name, so nesting
                // stops at one level.
                return SupervisionMember.FromJson(jsonNode[nodeName]);
            }

            try
            {
                // Every scalar read here passes a third argument, "" for the strings and false for
                // the flag, which the other readers in this set leave out. Roles is read without
                // one.
                SupervisionMember result = new SupervisionMember
                {
                    UserId = UtilJson.AsString(jsonNode, "userId", ""),
                    Roles = UtilJson.AsStringList(jsonNode, "roles"),
                    InOutPermission = UtilJson.AsString(jsonNode, "inOutPermission", ""),
                    Status = UtilJson.AsString(jsonNode, "status", ""),
                    IsDelegationEnabled = UtilJson.AsBoolean(jsonNode, "isDelegationEnabled", false),
                };

                return result;
            }
            catch
            {
            }
            return null;
        }

        #region Public properties

        public string UserId { get; set; }
        public List<string> Roles { get; set; }
        public string InOutPermission { get; set; }
        public string Status { get; set; }
        public bool IsDelegationEnabled { get; set; }

        #endregion Public properties
    }
}
