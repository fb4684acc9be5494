/*
 * Maps a flat JSON description of an application token onto an object whose user fields are
 * grouped into a Peer. FromJson builds the Peer from three user keys and always marks it as a
 * user, then reads company, login, application, token, renewal counters and expiry. ToJsonNode
 * flattens the Peer back into the same three keys, and ToJson renders that node as text.
 */
using System;

#nullable enable

using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// Application token.
    /// </summary>
    [Private.RainbowJsonNeedSerialization()]
    [Private.RainbowJsonSpecificParser()]
    public class ApplicationToken
    {
        #region Public properties

        /// <summary>
        /// Not in the JSON as one value: FromJson assembles it from "userId", "userJid_im" and
        /// "userDisplayName".
        /// </summary>
        public Peer Peer { get; set; }    
        public string? CompanyId { get; set; }
        public string? CompanyName { get; set; }
        public string? LoginEmail { get; set; }
        public string? ApplicationId { get; set; }
        public string? ApplicationName { get; set; }
        public string Token  { get; set; }
        /// <summary>
        /// CountRenewed and MaxTokenRenew are read with UtilJson.AsInt and written back unchanged;
        /// the code does not compare them.
        /// </summary>
        public int CountRenewed { get; set; }
        public int MaxTokenRenew { get; set; }
        /// <summary>
        /// Read with UtilJson.AsDateTime; as a non-nullable DateTime it always holds a value after
        /// FromJson.
        /// </summary>
        public DateTime ValidTo { get; set; }
        #endregion Public properties

        #region Json processing

        /// <summary>
        /// Deserialize a JSON string
        /// </summary>
        /// <param name="jsonString"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static ApplicationToken? FromJson(string jsonString, string? nodeName = null)
        {
            // Parsing is not wrapped in a try, so exceptions from JSON.Parse reach the caller.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Deserialize a JSON string
        /// </summary>
        /// <param name="jsonNode"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static ApplicationToken? FromJson(JSONNode? jsonNode, string? nodeName = null)
        {
            // Only an object node can become a token; null or any other node gives null.
            if (jsonNode == null || jsonNode.IsObject==false)
                return null;

            // A non-blank nodeName reads one child level down and recurses with null.
            if (!String.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName], null);

            try
            {
                ApplicationToken applicationToken = new();
                // The Peer is created before its fields are set, so ToJsonNode can read Peer on
                // any token that came from FromJson.
                applicationToken.Peer = new Peer();
                applicationToken.Peer.Id = UtilJson.AsString(jsonNode, "userId");
                applicationToken.Peer.Jid = UtilJson.AsString(jsonNode, "userJid_im");
                applicationToken.Peer.DisplayName = UtilJson.AsString(jsonNode, "userDisplayName");
                // Type is fixed to "user" rather than read from the JSON, and ToJsonNode does not
                // write it back.
                applicationToken.Peer.Type = "user";

                applicationToken.CompanyId = UtilJson.AsString(jsonNode, "companyId");
                applicationToken.CompanyName = UtilJson.AsString(jsonNode, "companyName");
                applicationToken.LoginEmail = UtilJson.AsString(jsonNode, "loginEmail");
                applicationToken.ApplicationId = UtilJson.AsString(jsonNode, "applicationId");
                applicationToken.ApplicationName = UtilJson.AsString(jsonNode, "applicationName");
                applicationToken.Token = UtilJson.AsString(jsonNode, "token");
                applicationToken.CountRenewed = UtilJson.AsInt(jsonNode, "countRenewed");
                applicationToken.MaxTokenRenew = UtilJson.AsInt(jsonNode, "maxTokenRenew");
                // Any exception up to here drops the half-built token and returns null.
                applicationToken.ValidTo = UtilJson.AsDateTime(jsonNode, "validTo");

                return applicationToken;
            }
            catch
            {
                // Nothing to do - Return null
            }

            return null;
        }

        /// <summary>
        /// Serialize an application token as a JSON string 
        /// </summary>
        /// <param name="applicationToken"></param>
        /// <returns></returns>
        public static string? ToJson(ApplicationToken? applicationToken)
        {
            try
            {
                // A null token gives a null node and therefore a null string; the catch below also
                // turns rendering failures into null.
                JSONNode? jsonNode = ToJsonNode(applicationToken);
                if (jsonNode != null)
                    return jsonNode.ToString();
            }
            catch
            {
                // Nothing to do
            }
            return null;
        }

        /// <summary>
        /// Serialize an application token as a JSONNode 
        /// </summary>
        /// <param name="applicationToken"></param>
        /// <returns></returns>
        public static JSONNode? ToJsonNode(ApplicationToken? applicationToken)
        {
            // Null input returns null before Peer is read.
            if (applicationToken == null)
                return null;

            try
            {
                JSONObject jsonNode = new();

                // The Peer is flattened back into the three user keys FromJson reads; a token
                // whose Peer is null throws here, and the catch returns null.
                UtilJson.AddNode(jsonNode, "userId", applicationToken.Peer.Id);
                UtilJson.AddNode(jsonNode, "userJid_im", applicationToken.Peer.Jid);
                UtilJson.AddNode(jsonNode, "userDisplayName", applicationToken.Peer.DisplayName);
                UtilJson.AddNode(jsonNode, "companyId", applicationToken.CompanyId);
                UtilJson.AddNode(jsonNode, "companyName", applicationToken.CompanyName);
                UtilJson.AddNode(jsonNode, "loginEmail", applicationToken.LoginEmail);
                UtilJson.AddNode(jsonNode, "applicationId", applicationToken.ApplicationId);
                UtilJson.AddNode(jsonNode, "applicationName", applicationToken.ApplicationName);
                UtilJson.AddNode(jsonNode, "token", applicationToken.Token);
                // Integers and the date use other AddNode overloads than the strings, under the
                // same keys FromJson reads.
                UtilJson.AddNode(jsonNode, "countRenewed", applicationToken.CountRenewed);
                UtilJson.AddNode(jsonNode, "maxTokenRenew", applicationToken.MaxTokenRenew);
                UtilJson.AddNode(jsonNode, "validTo", applicationToken.ValidTo);

                return jsonNode;
            }
            catch
            {
                // Nothing to do
            }
            return null;
        }
        #endregion Json processing
    }
}
