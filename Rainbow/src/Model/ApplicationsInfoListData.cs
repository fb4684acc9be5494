/*
 * Reads a paged list of application infos from a JSON object. The node is first handed to the
 * inherited SetValues, then each element of the "data" array is parsed with
 * ApplicationInfo.FromJson. Rejected elements are dropped, and SetValues is called again with the
 * number of items kept.
 */
using System.Collections.Generic;

#nullable enable

using Rainbow.SimpleJSON;
using System;

namespace Rainbow.Model
{
    /// <summary>
    /// List of applications info. 
    /// </summary>
    public class ApplicationsInfoListData : ListWithOffset<ApplicationInfo>
    {
        #region Json processing

        /// <summary>
        /// Deserialize a JSON string
        /// </summary>
        /// <param name="jsonString"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static ApplicationsInfoListData? FromJson(string jsonString, string? nodeName = null)
        {
            // JSON.Parse runs outside any try here, so it can throw to the caller.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Deserialize a JSON string
        /// </summary>
        /// <param name="jsonNode"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static ApplicationsInfoListData? FromJson(JSONNode? jsonNode, string? nodeName = null)
        {
            // A non-object node, including a bare array, returns null.
            if (jsonNode == null || jsonNode.IsObject == false)
                return null;

            // A non-blank nodeName reads one child level down and retries with nodeName cleared.
            if (!String.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName], null);

            try
            {
                ApplicationsInfoListData messagesAsObject = new();
                // SetValues gets the whole node before the "data" array is read.
                messagesAsObject.SetValues(jsonNode);

                // List<ApplicationInfo>
                JSONNode jsonData = jsonNode["data"];
                // Without a "data" array, Data is not assigned here and the second SetValues call
                // does not happen.
                if (jsonData != null && jsonData.IsArray)
                {
                    messagesAsObject.Data = new List<ApplicationInfo>();
                    foreach (KeyValuePair<string, JSONNode> kvp in jsonData)
                    {
                        // Each pair is converted to its element node; null results, from
                        // non-object or failing elements, are skipped.
                        ApplicationInfo? messageAsObject = ApplicationInfo.FromJson(kvp, null);
                        if (messageAsObject != null)
                            messagesAsObject.Data.Add(messageAsObject);
                    }
                    // Receives the kept count, so a four-element array with one bad entry gives 3.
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
