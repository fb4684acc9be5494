/*
 * Reads a paged list of single sign-on URL entries from a JSON object. The node goes to the
 * inherited SetValues, each "data" element is parsed with AuthenticationSSOUrl.FromJson, rejected
 * elements are dropped, and SetValues is called again with the kept count. The list type is
 * internal while its elements are public.
 */
using System.Collections.Generic;

#nullable enable

using Rainbow.SimpleJSON;
using System;

namespace Rainbow.Model
{
    /// <summary>
    /// List of single sign-on authentication URLs.
    /// </summary>
    internal class AuthenticationSSOUrlsListData : ListWithOffset<AuthenticationSSOUrl>
    {
        #region Json processing

        /// <summary>
        /// Deserialize a JSON string
        /// </summary>
        /// <param name="jsonString"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static AuthenticationSSOUrlsListData? FromJson(string jsonString, string? nodeName = null)
        {
            // Exceptions from JSON.Parse are not caught in this overload.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Deserialize a JSON string
        /// </summary>
        /// <param name="jsonNode"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static AuthenticationSSOUrlsListData? FromJson(JSONNode? jsonNode, string? nodeName = null)
        {
            // Only an object node is read; null or any other node returns null.
            if (jsonNode == null || jsonNode.IsObject == false)
                return null;

            // A non-blank nodeName reads one child level down with nodeName cleared.
            if (!String.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName], null);

            try
            {
                AuthenticationSSOUrlsListData messagesAsObject = new();
                // SetValues is given the whole node before "data" is examined.
                messagesAsObject.SetValues(jsonNode);

                // List<AuthenticationSSOUrl>
                JSONNode jsonData = jsonNode["data"];
                // When "data" is missing or not an array, Data is not assigned here and the count
                // update below is skipped.
                if (jsonData != null && jsonData.IsArray)
                {
                    messagesAsObject.Data = new List<AuthenticationSSOUrl>();
                    foreach (KeyValuePair<string, JSONNode> kvp in jsonData)
                    {
                        // Each element that comes back null, such as a string or number in the
                        // array, is left out.
                        AuthenticationSSOUrl? messageAsObject = AuthenticationSSOUrl.FromJson(kvp, null);
                        if (messageAsObject != null)
                            messagesAsObject.Data.Add(messageAsObject);
                    }
                    // Gets the number of entries kept, so five elements with two rejected gives 3.
                    messagesAsObject.SetValues(messagesAsObject.Data.Count);
                }
                return messagesAsObject;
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
