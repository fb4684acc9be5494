/*
 * Reads a Ttl integer and a list of additional-header entries from one JSON object. The
 * "additionalHeaders" array is parsed through ApiSettingAdditionalHeader.FromJson, which in turn
 * reads match and header arrays, giving three levels of nesting. Any exception at this level makes
 * the whole result null.
 */
using System.Collections.Generic;

#nullable enable

using Rainbow;
using Rainbow.SimpleJSON;
using System;

namespace Rainbow.Model
{
    internal class ApiSettings
    {
        #region Public properties

        /// <summary>
        /// Filled from the "ttl" key by UtilJson.AsInt; the code applies no range check or unit
        /// conversion.
        /// </summary>
        public int Ttl { get; set; }

        public List<ApiSettingAdditionalHeader>? AdditionalHeaders { get; set; }

        #endregion Public properties

        #region Json processing

        /// <summary>
        /// Deserialize a JSON string
        /// </summary>
        /// <param name="jsonString"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static ApiSettings? FromJson(string jsonString, string? nodeName = null)
        {
            // The string overload does not catch parse exceptions.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Deserialize a JSON string
        /// </summary>
        /// <param name="jsonNode"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static ApiSettings? FromJson(JSONNode? jsonNode, string? nodeName = null)
        {
            // Only an object node can become settings; null or any other node returns null.
            if (jsonNode == null || jsonNode.IsObject == false)
                return null;

            // A non-blank nodeName reads one child level down and recurses with null.
            if (!String.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName], null);

            try
            {
                ApiSettings apiSettings = new();

                apiSettings.Ttl = UtilJson.AsInt(jsonNode, "ttl");

                // AdditionalHeaders stays null unless "additionalHeaders" is an array; an empty
                // array leaves an empty list.
                JSONNode jsonData = jsonNode["additionalHeaders"];
                if (jsonData != null && jsonData.IsArray)
                {
                    apiSettings.AdditionalHeaders = new List<ApiSettingAdditionalHeader>();
                    foreach (KeyValuePair<string, JSONNode> kvp in jsonData)
                    {
                        // Entries that come back null, for example non-object elements, are left
                        // out, so the list can be shorter than the array.
                        ApiSettingAdditionalHeader? apiSettingAdditionalHeader = ApiSettingAdditionalHeader.FromJson(kvp, null);
                        if (apiSettingAdditionalHeader != null)
                            apiSettings.AdditionalHeaders.Add(apiSettingAdditionalHeader);
                    }
                }

                return apiSettings;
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
