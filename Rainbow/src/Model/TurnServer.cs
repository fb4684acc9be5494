/*
 * Reads one TURN server entry from a JSON object into the strings id, dc, username, credential and
 * urls. The string overload parses and delegates to the node overload. The node overload returns
 * null for a node that isn't an object, or on any exception.
 */
using System;

using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// A representation of a TURN server : url+username+credential
    /// </summary>
    public class TurnServer
    {
        public static TurnServer FromJson(string jsonString, string nodeName = null)
        {
            return TurnServer.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static TurnServer FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || jsonNode.IsObject == false)
            {
                return null;
            }
            if (!String.IsNullOrWhiteSpace(nodeName))
            {
                // A non-blank nodeName selects that child and recurses without a name, so only one
                // level is followed.
                return TurnServer.FromJson(jsonNode[nodeName]);
            }
            try
            {
                TurnServer result = new TurnServer
                {
                    Id = UtilJson.AsString(jsonNode, "id"),
                    Dc = UtilJson.AsString(jsonNode, "dc"),
                    Username = UtilJson.AsString(jsonNode, "username"),
                    Credential = UtilJson.AsString(jsonNode, "credential"),
                    Urls = UtilJson.AsString(jsonNode, "urls")
                };

                return result;
            }
            catch
            {
            }
            return null;
        }

        #region Public properties

        public string Id { get; set; }
        /// <summary>
        /// TurnServersConfiguration.DataCenterList collects the distinct non-empty values of this
        /// field.
        /// </summary>
        public string Dc { get; set; }
        public string Username { get; set; }
        public string Credential { get; set; }
        /// <summary>
        /// Kept as a single string exactly as AsString returns it; nothing here splits it into
        /// separate entries.
        /// </summary>
        public string Urls { get; set; }

        #endregion Public properties
    }
}
