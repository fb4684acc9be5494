/*
 * Reads a paged list of alert templates from a JSON object. Paging values are handed to the
 * inherited SetValues, and the "data" array is turned element by element into AlertTemplate
 * objects. Elements that AlertTemplate.FromJson rejects are dropped, and SetValues is called again
 * with the count actually kept.
 */
using System.Collections.Generic;

#nullable enable

using Rainbow.SimpleJSON;
using System;

namespace Rainbow.Model
{
    /// <summary>
    /// List of alerts templates. 
    /// </summary>
    public class AlertTemplatesListData : ListWithOffset<AlertTemplate>
    {
        #region Json processing

        /// <summary>
        /// Deserialize a JSON string
        /// </summary>
        /// <param name="jsonString"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static AlertTemplatesListData? FromJson(string jsonString, string? nodeName = null)
        {
            // Parsing is not inside a try, so an exception from JSON.Parse reaches the caller.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Deserialize a JSON string
        /// </summary>
        /// <param name="jsonNode"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static AlertTemplatesListData? FromJson(JSONNode? jsonNode, string? nodeName = null)
        {
            // Only an object node is accepted; a bare array of templates returns null.
            if (jsonNode == null || jsonNode.IsObject == false)
                return null;

            // A non-blank nodeName looks one level down and retries with that child, which must
            // itself be an object.
            if (!String.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName], null);

            try
            {
                AlertTemplatesListData alertTemplatesAsObject = new();
                // SetValues receives the whole node first, before "data" is read.
                alertTemplatesAsObject.SetValues(jsonNode);

                // List<AlertTemplate>
                JSONNode jsonData = jsonNode["data"];
                // When "data" is missing or not an array, Data is not assigned here and the second
                // SetValues call is skipped.
                if (jsonData != null && jsonData.IsArray)
                {
                    alertTemplatesAsObject.Data = new List<AlertTemplate>();
                    foreach (KeyValuePair<string, JSONNode> kvp in jsonData)
                    {
                        // Each array pair is converted to its element node. An element that is not
                        // an object, or that fails to parse, comes back null and is skipped.
                        AlertTemplate? AlertTemplate = AlertTemplate.FromJson(kvp, null);
                        if (AlertTemplate != null)
                            alertTemplatesAsObject.Data.Add(AlertTemplate);
                    }
                    // The count passed is the number of templates kept: an array of three where
                    // one element is a string gives 2.
                    alertTemplatesAsObject.SetValues(alertTemplatesAsObject.Data.Count);
                }
                return alertTemplatesAsObject;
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
