/*
 * Builds an S2SConnection from the id, callback_url and resource strings of a JSON object, and
 * formats those three values for logs. The string overload parses the text and passes it to the
 * node overload. The node overload returns null for a node that isn't an object, or when any read
 * throws.
 */
using System;

using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// A layer 2 client , conencted to an S2S proxy (which uses layer 1)
    /// </summary>
    public class S2SConnection
    {
        public static S2SConnection FromJson(string jsonString, string nodeName = null)
        {
            return S2SConnection.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static S2SConnection FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || jsonNode.IsObject == false)
            {
                return null;
            }
            if (!String.IsNullOrWhiteSpace(nodeName))
            {
                // With a non-blank nodeName, the named child is parsed instead; the recursive call
                // drops the name, so nesting stops at one level.
                return S2SConnection.FromJson(jsonNode[nodeName]);
            }
            try
            {
                S2SConnection result = new S2SConnection
                {
                    Id = UtilJson.AsString(jsonNode, "id"),
                    Callback_url = UtilJson.AsString(jsonNode, "callback_url"),
                    Resource = UtilJson.AsString(jsonNode, "resource")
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
        public string Callback_url { get; set; }
        public string Resource { get; set; }

        #endregion Public properties

        /// <summary>
        /// Each value is preceded by the log separator, so the text begins with a separator. The
        /// labels differ from the property names: Id prints as ConnectionId:[...] and Callback_url
        /// as CallbackUrl:[...].
        /// </summary>
        public override string ToString()
        {
            string ts = Util.LogElementSeparator();
            string result =
               ts + "ConnectionId:[" + Id + "]"   +
               ts + "CallbackUrl:[" + Callback_url + "]"   +
               ts + "Resource:[" + Resource + "]";
            return result;
        }
    }
}
