/*
 * Holds a presence status string and a busy flag read from a JSON object, plus a derived IsEnabled
 * flag. FromJson on text parses the text and delegates to the node overload. The node overload
 * returns null for a node that isn't an object, or on any exception.
 */
using System;

using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    public class TeamsPresenceState
    {
        public static TeamsPresenceState FromJson(string jsonString, string nodeName = null)
        {
            return TeamsPresenceState.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static TeamsPresenceState FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || jsonNode.IsObject == false)
            {
                return null;
            }
            if (!String.IsNullOrWhiteSpace(nodeName))
            {
                // A non-blank nodeName selects that child and recurses without a name, so only one
                // level is followed.
                return TeamsPresenceState.FromJson(jsonNode[nodeName]);
            }

            try
            {
                TeamsPresenceState result = new TeamsPresenceState
                {
                    Status = UtilJson.AsString(jsonNode, "status"),
                    Busy = UtilJson.AsBoolean(jsonNode, "busy")
                };

                return result;
            }
            catch
            {
            }
            return null;
        }

        #region Public properties

        public string Status { get; set; }
        public bool Busy { get; set; }

        /// <summary>
        /// True only when Status is exactly "chat", "dnd" or "busy". The check is case-sensitive
        /// and a null Status gives false. Busy plays no part, so Status "away" with Busy true still
        /// gives false.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if (Status == "chat" || Status == "dnd" || Status == "busy")
                    return true;
                else
                    return false;
            }
        }

        #endregion Public properties
    }
}
