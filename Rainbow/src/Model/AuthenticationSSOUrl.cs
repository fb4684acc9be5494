/*
 * Holds the login, logout and identity-provider settings of one single sign-on entry, read from a
 * JSON object, and formats them for display or logs. ToString, ToString(details) and ToLogString
 * all route to ToStringInternal, where the details level picks the separator. TryJsonParse and the
 * string FromJson wrap the node FromJson, and the type offers no JSON writer.
 */
using System;

using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// Single sign-on authentication URL.
    /// </summary>
    public class AuthenticationSSOUrl
    {
        #region Public properties

        public string LoginUrl { get; set; }
        public string LogoutUrl { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Read with UtilJson.AsBoolean and shown as True or False in the string forms.
        /// </summary>
        public bool OnlyUseImplicitFlow { get; set; }
        public string ClientId { get; set; }
        public string DiscoveryUrl { get; set; }
        public string Issuer { get; set; }
        public string AuthorizationEndpoint { get; set; }
        public string JwksUri { get; set; }
        #endregion Public properties

        #region To String methods

        /// <summary>
        /// Get a string representation
        /// </summary>
        /// <returns></returns>
        public string ToString(string details = "medium")
        {
            // The asLog argument is false here and true in ToLogString; details alone chooses the
            // layout.
            return ToStringInternal(false, details);
        }

        /// <summary>
        /// Get a string representation
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Uses "medium", so it gives the same layout as ToString() with no argument.
            return ToStringInternal(false, "medium");
        }

        /// <summary>
        /// Get a string representation to use in log. 
        /// </summary>
        /// <returns></returns>
        public string ToLogString(string details = "medium")
        {
            // Takes the same details values as ToString.
            return ToStringInternal(true, details);
        }

        /// <summary>
        /// Only "small" gives the compact layout; "medium" or any other value, including a
        /// misspelling, gets the log separator.
        /// </summary>
        internal string ToStringInternal(bool asLog, string details)
        {
            string separator;
            string boundary;
            // With "small" the text begins directly with LoginUrl and fields are joined by a space
            // plus " - ", for example "LoginUrl:[a]  - LogoutUrl:[b]".
            if (details == "small")
            {
                separator = " - ";
                boundary = "";
            }
            else
                boundary = separator = Util.LogElementSeparator();
            // Every field except OnlyUseImplicitFlow is a string and is placed between brackets,
            // so a null one shows as empty brackets "[]".
            return $"{boundary}LoginUrl:[{LoginUrl}] {separator}LogoutUrl:[{LogoutUrl}] {separator}Type:[{Type}] {separator}OnlyUseImplicitFlow:[{OnlyUseImplicitFlow}]"
                + $" {separator}ClientId:[{ClientId}] {separator}DiscoveryUrl:[{DiscoveryUrl}] {separator}Issuer:[{Issuer}] {separator}AuthorizationEndpoint:[{AuthorizationEndpoint}] {separator}JwksUri:[{JwksUri}]";
        }
        #endregion To String methods

        #region Json processing

        /// <summary>
        /// Same as FromJson: false (and null) when the node gives no AuthenticationSSOUrl.
        /// </summary>
        public static bool TryJsonParse(JSONNode jsonNode, out AuthenticationSSOUrl authenticationSSOUrl)
        {
            // No nodeName is passed, so the fields are read from jsonNode itself.
            authenticationSSOUrl = FromJson(jsonNode);
            return authenticationSSOUrl != null;
        }

        /// <summary>
        /// Deserialize a JSON string
        /// </summary>
        /// <param name="jsonString"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static AuthenticationSSOUrl? FromJson(string jsonString, string? nodeName = null)
        {
            // The string overload does not catch exceptions from JSON.Parse.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Deserialize a JSON string
        /// </summary>
        /// <param name="jsonNode"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static AuthenticationSSOUrl? FromJson(JSONNode? jsonNode, string? nodeName = null)
        {
            // Null and non-object nodes give null, which list readers treat as an element to skip.
            if (jsonNode == null || jsonNode.IsObject == false)
                return null;

            // A non-blank nodeName recurses one level into that child.
            if (!String.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName], null);

            try
            {
                // All nine fields are set in one initializer inside the try, so any failure
                // returns null instead of a partial object.
                AuthenticationSSOUrl autenticationData = new()
                {
                    LoginUrl = UtilJson.AsString(jsonNode, "loginUrl"),
                    LogoutUrl = UtilJson.AsString(jsonNode, "logoutUrl"),
                    Type = UtilJson.AsString(jsonNode, "type"),
                    OnlyUseImplicitFlow = UtilJson.AsBoolean(jsonNode, "onlyUseImplicitFlow"),
                    ClientId = UtilJson.AsString(jsonNode, "clientId"),
                    DiscoveryUrl = UtilJson.AsString(jsonNode, "discoveryUrl"),
                    Issuer = UtilJson.AsString(jsonNode, "issuer"),
                    AuthorizationEndpoint = UtilJson.AsString(jsonNode, "authorizationEndpoint"),
                    JwksUri = UtilJson.AsString(jsonNode, "jwksUri")
                };

                return autenticationData;
            }
            catch
            {
                // Nothing to do - Return null
            }

            return null;
        }
        #endregion Json processing
    }
}
