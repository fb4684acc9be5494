/*
 * Holds an application's description, owner, dates, state and OAuth options, and maps it to and
 * from a flat JSON object. FromJson fills all twenty-two properties through UtilJson helpers
 * chosen by type (string, DateTime, string list, boolean). ToJsonNode writes the same twenty-two
 * keys back, and ToJson renders that node as text. TryJsonParse and the string FromJson are thin
 * wrappers around the node FromJson.
 */
#nullable enable

using Rainbow;
using Rainbow.SimpleJSON;

using System;
using System.Collections.Generic;

namespace Rainbow.Model
{
    /// <summary>
    /// Application information.
    /// </summary>
    [Private.RainbowJsonNeedSerialization()]
    public class ApplicationInfo
    {
        #region Public properties

        /// <summary>
        /// Every JSON key is the property name with its first letter lowercased, such as
        /// "Latin_Name" to "latin_Name"; FromJson and ToJsonNode rely on that pairing.
        /// </summary>
        public string Id { get; set; }
        public string AppSecret { get; set; }
        public string Origin { get; set; }
        public string Name { get; set; }
        public string Latin_Name { get; set; }
        public string OwnerId { get; set; }
        /// <summary>
        /// The four DateTime properties are not nullable, so they always hold whatever
        /// UtilJson.AsDateTime returned and are always written back.
        /// </summary>
        public DateTime DateOfCreation { get; set; }
        public DateTime DateOfDeploymentRequest { get; set; }
        public DateTime DateOfDeployment { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string State { get; set; }
        public string Type { get; set; }
        public string Activity { get; set; }
        public string Env { get; set; }
        public string? SsoAuthenticationRedirectUrl { get; set; }
        /// <summary>
        /// Read with UtilJson.AsStringList and written back as a list node under the same key.
        /// </summary>
        public List<string>? OauthRedirectUrisoptionnel { get; set; }
        /// <summary>
        /// The two boolean properties are read with UtilJson.AsBoolean and cannot express an absent
        /// value.
        /// </summary>
        public bool EnableOAuthImplicitGrant { get; set; }
        public bool EnableOAuthRefreshTokenRotationoptionnel { get; set; }
        public string? TermsOfServiceUrloptionnel { get; set; }
        public string? PrivacyPoliciesUrloptionnel { get; set; }
        public string? AppSuperadminCommentoptionnel { get; set; }
        public string? AppSuperadminStatusoptionnel { get; set; }

        #endregion Public properties

        #region Json processing

        /// <summary>
        /// Same as FromJson: false (and null) when the node gives no ApplicationInfo.
        /// </summary>
        public static bool TryJsonParse(JSONNode jsonNode, out ApplicationInfo applicationInfo)
        {
            // No nodeName is given, so the properties are read from jsonNode itself.
            applicationInfo = FromJson(jsonNode);
            return applicationInfo != null;
        }

        /// <summary>
        /// Deserialize a JSON string
        /// </summary>
        /// <param name="jsonString"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static ApplicationInfo? FromJson(string jsonString, string? nodeName = null)
        {
            // JSON.Parse runs outside any try, so text that fails to parse throws to the caller
            // instead of returning null.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Deserialize a JSON string
        /// </summary>
        /// <param name="jsonNode"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static ApplicationInfo? FromJson(JSONNode? jsonNode, string? nodeName = null)
        {
            // Null and non-object nodes return null before nodeName is looked at.
            if (jsonNode == null || jsonNode.IsObject==false)
                return null;

            // A non-blank nodeName descends one level and recurses with null; the child must be an
            // object.
            if (!String.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName], null);

            try
            {
                // The object is built in one initializer inside the try, so any failing helper
                // call yields null rather than a partly filled ApplicationInfo.
                return new ApplicationInfo()
                {
                    Id = UtilJson.AsString(jsonNode, "id"),
                    AppSecret = UtilJson.AsString(jsonNode, "appSecret"),
                    Origin = UtilJson.AsString(jsonNode, "origin"),
                    Name = UtilJson.AsString(jsonNode, "name"),
                    Latin_Name = UtilJson.AsString(jsonNode, "latin_Name"),
                    OwnerId = UtilJson.AsString(jsonNode, "ownerId"),
                    DateOfCreation = UtilJson.AsDateTime(jsonNode, "dateOfCreation"),
                    DateOfDeploymentRequest = UtilJson.AsDateTime(jsonNode, "dateOfDeploymentRequest"),
                    DateOfDeployment = UtilJson.AsDateTime(jsonNode, "dateOfDeployment"),
                    ExpirationDate = UtilJson.AsDateTime(jsonNode, "expirationDate"),
                    State =UtilJson.AsString(jsonNode, "state"),
                    Type = UtilJson.AsString(jsonNode, "type"),
                    Activity = UtilJson.AsString(jsonNode, "activity"),
                    Env = UtilJson.AsString(jsonNode, "env"),
                    SsoAuthenticationRedirectUrl = UtilJson.AsString(jsonNode, "ssoAuthenticationRedirectUrl"),
                    OauthRedirectUrisoptionnel = UtilJson.AsStringList(jsonNode, "oauthRedirectUrisoptionnel"),
                    EnableOAuthImplicitGrant = UtilJson.AsBoolean(jsonNode, "enableOAuthImplicitGrant"),
                    EnableOAuthRefreshTokenRotationoptionnel = UtilJson.AsBoolean(jsonNode, "enableOAuthRefreshTokenRotationoptionnel"),
                    TermsOfServiceUrloptionnel = UtilJson.AsString(jsonNode, "termsOfServiceUrloptionnel"),
                    PrivacyPoliciesUrloptionnel = UtilJson.AsString(jsonNode, "privacyPoliciesUrloptionnel"),
                    AppSuperadminCommentoptionnel = UtilJson.AsString(jsonNode, "appSuperadminCommentoptionnel"),
                    AppSuperadminStatusoptionnel = UtilJson.AsString(jsonNode, "appSuperadminStatusoptionnel")
                };
            }
            catch
            {
                // Nothing to do - Return null
            }

            return null;
        }

        /// <summary>
        /// Serialize an application info as a JSON string 
        /// </summary>
        /// <param name="applicationInfo"></param>
        /// <returns></returns>
        public static string? ToJson(ApplicationInfo? applicationInfo)
        {
            // This catch makes a failure during rendering also return null.
            try
            {
                // A null ApplicationInfo gives a null node and so a null string.
                JSONNode? jsonNode = ToJsonNode(applicationInfo);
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
        /// Serialize an application info as a JSONNode 
        /// </summary>
        /// <param name="applicationInfo"></param>
        /// <returns></returns>
        public static JSONNode? ToJsonNode(ApplicationInfo? applicationInfo)
        {
            // Null in means null out, checked before any property is touched.
            if (applicationInfo == null)
                return null;

            try
            {
                JSONObject jsonNode = new();

                // The key order here follows the property order, and every key matches the one
                // FromJson reads for the same property.
                UtilJson.AddNode(jsonNode, "id", applicationInfo.Id);
                UtilJson.AddNode(jsonNode, "appSecret", applicationInfo.AppSecret);
                UtilJson.AddNode(jsonNode, "origin", applicationInfo.Origin);
                UtilJson.AddNode(jsonNode, "name", applicationInfo.Name);
                UtilJson.AddNode(jsonNode, "latin_Name", applicationInfo.Latin_Name);
                UtilJson.AddNode(jsonNode, "ownerId", applicationInfo.OwnerId);
                // DateTime values go through the AddNode overload for dates, so their text form is
                // decided by UtilJson.
                UtilJson.AddNode(jsonNode, "dateOfCreation", applicationInfo.DateOfCreation);
                UtilJson.AddNode(jsonNode, "dateOfDeploymentRequest", applicationInfo.DateOfDeploymentRequest);
                UtilJson.AddNode(jsonNode, "dateOfDeployment", applicationInfo.DateOfDeployment);
                UtilJson.AddNode(jsonNode, "expirationDate", applicationInfo.ExpirationDate);
                UtilJson.AddNode(jsonNode, "state", applicationInfo.State);
                UtilJson.AddNode(jsonNode, "type", applicationInfo.Type);
                UtilJson.AddNode(jsonNode, "activity", applicationInfo.Activity);
                UtilJson.AddNode(jsonNode, "env", applicationInfo.Env);
                UtilJson.AddNode(jsonNode, "ssoAuthenticationRedirectUrl", applicationInfo.SsoAuthenticationRedirectUrl);
                // The string list is passed as a whole to AddNode and may be null.
                UtilJson.AddNode(jsonNode, "oauthRedirectUrisoptionnel", applicationInfo.OauthRedirectUrisoptionnel);
                UtilJson.AddNode(jsonNode, "enableOAuthImplicitGrant", applicationInfo.EnableOAuthImplicitGrant);
                UtilJson.AddNode(jsonNode, "enableOAuthRefreshTokenRotationoptionnel", applicationInfo.EnableOAuthRefreshTokenRotationoptionnel);
                UtilJson.AddNode(jsonNode, "termsOfServiceUrloptionnel", applicationInfo.TermsOfServiceUrloptionnel);
                UtilJson.AddNode(jsonNode, "privacyPoliciesUrloptionnel", applicationInfo.PrivacyPoliciesUrloptionnel);
                UtilJson.AddNode(jsonNode, "appSuperadminCommentoptionnel", applicationInfo.AppSuperadminCommentoptionnel);
                UtilJson.AddNode(jsonNode, "appSuperadminStatusoptionnel", applicationInfo.AppSuperadminStatusoptionnel);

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
