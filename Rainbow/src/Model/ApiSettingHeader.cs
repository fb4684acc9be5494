/*
 * Reads a key string and a value string from a JSON object; it is the element type of
 * ApiSettingAdditionalHeader.Headers. The string overload parses text and defers to the node
 * overload, which returns null for a null or non-object node and for any failure while reading.
 */
#nullable enable

using Rainbow;
using Rainbow.SimpleJSON;
using System;

namespace Rainbow.Model
{
    internal class ApiSettingHeader
    {
        #region Public properties

        public string Key { get; set; }
        public string Value { get; set; }

        #endregion Public properties

        #region Json processing

        /// <summary>
        /// Deserialize a JSON string
        /// </summary>
        /// <param name="jsonString"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static ApiSettingHeader? FromJson(string jsonString, string? nodeName = null)
        {
            // Exceptions from JSON.Parse are not caught here and reach the caller.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Deserialize a JSON string
        /// </summary>
        /// <param name="jsonNode"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static ApiSettingHeader? FromJson(JSONNode? jsonNode, string? nodeName = null)
        {
            // Anything but an object, such as a string element inside the headers array, gives
            // null, and the caller then skips it.
            if (jsonNode == null || jsonNode.IsObject == false)
                return null;

            // A non-blank nodeName reads the named child instead, one level down only.
            if (!String.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName], null);

            try
            {
                // Both values are taken as UtilJson.AsString returns them, with no trimming or
                // checks.
                ApiSettingHeader filterData = new()
                {
                    Key = UtilJson.AsString(jsonNode, "key"),
                    Value = UtilJson.AsString(jsonNode, "value")
                };

                return filterData;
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
