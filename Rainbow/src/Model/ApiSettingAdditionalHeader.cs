/*
 * Pairs a list of match rules with a list of headers, both read from arrays in one JSON object.
 * Each array element goes through ApiSettingMatch.FromJson or ApiSettingHeader.FromJson, and
 * elements for which those return null are dropped. ApiSettings.FromJson builds its
 * AdditionalHeaders list from these objects, and the type offers no way back to JSON.
 */
using System.Collections.Generic;

#nullable enable

using Rainbow;
using Rainbow.SimpleJSON;
using System;

namespace Rainbow.Model
{
    internal class ApiSettingAdditionalHeader
    {
        #region Public properties

        /// <summary>
        /// Null when the JSON has no "match" array; an empty array gives an empty list, so null and
        /// empty reflect different input.
        /// </summary>
        public List<ApiSettingMatch>? Match { get; set; }

        /// <summary>
        /// Follows the same rule as Match: null without a "headers" array, possibly empty with one.
        /// </summary>
        public List<ApiSettingHeader>? Headers { get; set; }

        #endregion Public properties

        #region Json processing

        /// <summary>
        /// Deserialize a JSON string
        /// </summary>
        /// <param name="jsonString"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static ApiSettingAdditionalHeader? FromJson(string jsonString, string? nodeName = null)
        {
            // JSON.Parse is called outside any try, so its exceptions are not caught here.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Deserialize a JSON string
        /// </summary>
        /// <param name="jsonNode"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static ApiSettingAdditionalHeader? FromJson(JSONNode? jsonNode, string? nodeName = null)
        {
            // Only object nodes are read; null or any other kind of node returns null.
            if (jsonNode == null || jsonNode.IsObject == false)
                return null;

            // A non-blank nodeName moves one level down and recurses with null, so nesting deeper
            // than one level needs several calls.
            if (!String.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName], null);

            try
            {
                ApiSettingAdditionalHeader apiSettingAdditionalHeader = new();

                // A "match" value that is present but not an array is treated like an absent one
                // and leaves Match null.
                JSONNode jsonMatch = jsonNode["match"];
                if (jsonMatch != null && jsonMatch.IsArray)
                {
                    apiSettingAdditionalHeader.Match = new List<ApiSettingMatch>();
                    foreach (KeyValuePair<string, JSONNode> kvp in jsonMatch)
                    {
                        // Elements that ApiSettingMatch.FromJson rejects are skipped, so [object,
                        // 5, object] gives two matches.
                        ApiSettingMatch? apiSettingMatch = ApiSettingMatch.FromJson(kvp, null);
                        if (apiSettingMatch != null)
                            apiSettingAdditionalHeader.Match.Add(apiSettingMatch);
                    }
                }

                // Headers are handled independently of Match, so one list can be filled while the
                // other stays null.
                JSONNode jsonHeaders = jsonNode["headers"];
                if (jsonHeaders != null && jsonHeaders.IsArray)
                {
                    apiSettingAdditionalHeader.Headers = new List<ApiSettingHeader>();
                    foreach (KeyValuePair<string, JSONNode> kvp in jsonHeaders)
                    {
                        ApiSettingHeader? apiSettingHeader = ApiSettingHeader.FromJson(kvp, null);
                        if (apiSettingHeader != null)
                            apiSettingAdditionalHeader.Headers.Add(apiSettingHeader);
                    }
                }

                // Reaching this line means no exception occurred; any failure above returns null
                // for the whole object instead.
                return apiSettingAdditionalHeader;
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
