#nullable enable

using Rainbow.SimpleJSON;
using System;

namespace Rainbow.Model
{
    [Private.RainbowJsonSpecificParser()]
    internal class ApiSettingMatch
    {
        #region Public properties

        public string Method { get; set; }
        public string Url { get; set; }

        #endregion Public properties

        #region Json processing

        /// <summary>
        /// Deserialize a JSON string
        /// </summary>
        /// <param name="jsonString"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static ApiSettingMatch? FromJson(string jsonString, string? nodeName = null)
        {
            // JSON.Parse is called outside any try, so its exceptions reach the caller.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Deserialize a JSON string
        /// </summary>
        /// <param name="jsonNode"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static ApiSettingMatch? FromJson(JSONNode? jsonNode, string? nodeName = null)
        {
            // Null and non-object nodes give null, which ApiSettingAdditionalHeader treats as an
            // element to skip.
            if (jsonNode == null || jsonNode.IsObject == false)
                return null;

            // A non-blank nodeName recurses into that child with nodeName cleared.
            if (!String.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName], null);

            try
            {
                ApiSettingMatch filterData = new()
                {
                    Method = UtilJson.AsString(jsonNode, "method"),
                    Url = UtilJson.AsString(jsonNode, "url")
                };

                // Remove start :
                if (filterData.Url.StartsWith("/"))
                    filterData.Url = filterData.Url.Substring(1);
                // Remove end :
                if (filterData.Url.EndsWith("/*"))
                    filterData.Url = filterData.Url.Substring(0, filterData.Url.Length-2);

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
