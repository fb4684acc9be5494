/*
 * AlertFilter converts a single notification filter between JSON and the model.
 * AlertFiltersListData parses a paged list response by running each element of its "data" array
 * through AlertFilter.FromJson. Both parsers accept either raw text or an already parsed node and
 * may step into one named child first. Their node overloads return null rather than throw for null
 * or non-object input and for conversions that throw. Tags is the only list field and is read and
 * written as a string list.
 */
using System;
using System.Collections.Generic;
using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    [RainbowJsonNeedSerialization]
    public class AlertFilter
    {
        /// <summary>
        /// ID of alert filter
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Passed at creation time to set name of notification filter
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Alert Filter’s Company ID
        /// </summary>
        public string CompanyId { get; set; }

        /// <summary>
        /// Passed at creation to set the notification filter tags
        /// </summary>
        public List<string> Tags { get; set; }

        #region Conversion Methods

        /// <summary>
        /// Same as FromJson: false (and null) when the node gives no AlertFilter.
        /// </summary>
        public static bool TryJsonParse(JSONNode jsonNode, out AlertFilter alertFilter)
        {
            alertFilter = FromJson(jsonNode);
            return alertFilter != null;
        }

        public static AlertFilter FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static AlertFilter FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null)
                return null;
            if (!jsonNode.IsObject)
                return null;

            // The recursive call drops nodeName, so only one level is descended, and a
            // whitespace-only name counts as no name.
            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName]);

            try
            {
                // All four fields are read inside the try, so one failing conversion turns the
                // whole result into null.
                return new AlertFilter
                {
                    Id = UtilJson.AsString(jsonNode, "id"),
                    Name = UtilJson.AsString(jsonNode, "name"),
                    CompanyId = UtilJson.AsString(jsonNode, "companyId"),
                    Tags = UtilJson.AsStringList(jsonNode, "tags"),
                };
            }
            catch { }
            return null;
        }

        public static string ToJson(AlertFilter alertFilter)
        {
            try
            {
                var jsonNode = ToJsonNode(alertFilter);
                if (jsonNode != null)
                    return jsonNode.ToString();
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns null for a null filter, and ToJson then returns null as well.
        /// </summary>
        public static JSONNode ToJsonNode(AlertFilter alertFilter)
        {
            if (alertFilter == null)
                return null;
            try
            {
                var jsonNode = new JSONObject();
                UtilJson.AddNode(jsonNode, "id", alertFilter.Id);
                UtilJson.AddNode(jsonNode, "name", alertFilter.Name);
                UtilJson.AddNode(jsonNode, "companyId", alertFilter.CompanyId);
                UtilJson.AddNode(jsonNode, "tags", alertFilter.Tags);

                return jsonNode;
            }
            catch { }
            return null;
        }
        #endregion
    }

    /// <summary>
    /// Paged list of filters, with paging values taken from the response object and Data filled
    /// from its "data" array.
    /// </summary>
    public class AlertFiltersListData : ListWithOffset<AlertFilter>
    {
        #region Conversion Methods from Json
        public static AlertFiltersListData FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static AlertFiltersListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null)
                return null;
            if (!jsonNode.IsObject)
                return null;

            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName]);

            try
            {
                var obj = new AlertFiltersListData();
                // Paging values are read from the outer object first. The count call after the
                // loop then passes the number of filters actually kept.
                obj.SetValues(jsonNode);
                var dataNode = jsonNode["data"];
                // When "data" is missing or not an array, this method never assigns Data and still
                // returns the object with only the paging values from the response.
                if (dataNode != null && dataNode.IsArray)
                {
                    obj.Data = new List<AlertFilter>();
                    foreach (var node in dataNode)
                    {
                        var temp = AlertFilter.FromJson(node);
                        if (temp != null)
                            obj.Data.Add(temp);
                    }
                    // This is the count of parsed entries, not of the array. For example, [{...},
                    // "x", {...}] gives 2, because the string element is not an object and is
                    // skipped.
                    obj.SetValues(obj.Data.Count);
                }
                return obj;
            }
            catch { }
            return null;
        }
        #endregion
    }
}
