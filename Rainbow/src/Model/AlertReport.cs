/*
 * Two report shapes are converted from JSON. AlertReportSummary holds the per-device counters, and
 * AlertReportDetails adds throughput and first and last send times on top of the summary fields.
 * Details declares its own FromJson with new, hiding the summary's static method, so the class
 * named in the call decides which shape is built. Each shape has an internal paged list type that
 * fills Data from the "data" array with its own element parser. Neither shape has a ToJson method
 * here, and the node parsers return null for null, non-object or throwing input.
 */
using System;
using System.Collections.Generic;
using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// Its base fields Id, State and the three device counters are filled by its own FromJson, not
    /// by calling the summary parser.
    /// </summary>
    public class AlertReportDetails : AlertReportSummary
    {
        /// <summary>
        /// Total number of push messages sent - deprecated - use deviceRead
        /// </summary>
        public long Throughput { get; set; }

        /// <summary>
        /// Date of the first device targetted push request
        /// </summary>
        public DateTime FirstTimeSent { get; set; }

        /// <summary>
        /// Date of last device targetted push request
        /// </summary>
        public DateTime LastTimeSent { get; set; }

        #region Conversion Methods

        /// <summary>
        /// Same as FromJson: false (and null) when the node gives no AlertReportDetails.
        /// </summary>
        public static bool TryJsonParse(JSONNode jsonNode, out AlertReportDetails alertReportDetails)
        {
            alertReportDetails = FromJson(jsonNode);
            return alertReportDetails != null;
        }

        /// <summary>
        /// The new modifier hides AlertReportSummary.FromJson, so a call through the base class
        /// name returns a summary without Throughput, FirstTimeSent or LastTimeSent.
        /// </summary>
        public static new AlertReportDetails FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static new AlertReportDetails FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null)
                return null;
            if (!jsonNode.IsObject)
                return null;

            // The recursive call resolves to this class's overload, so a named child is still
            // parsed as details, one level deep only.
            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName]);

            try
            {
                // The base fields are read with the same keys as AlertReportSummary.FromJson, so a
                // change to those keys has to be made in both places.
                return new AlertReportDetails()
                {
                    Throughput = UtilJson.AsLong(jsonNode, "throughput"),
                    FirstTimeSent = UtilJson.AsDateTime(jsonNode, "firstTimeSent"),
                    LastTimeSent = UtilJson.AsDateTime(jsonNode, "lastTimeSent"),
                    Id = UtilJson.AsString(jsonNode, "id"),
                    State = UtilJson.AsString(jsonNode, "state"),
                    DeviceToNotify = UtilJson.AsLong(jsonNode, "deviceToNotify"),
                    DeviceReceived = UtilJson.AsLong(jsonNode, "deviceReceived"),
                    DeviceRead = UtilJson.AsLong(jsonNode, "deviceRead")
                };
            }
            catch { }
            return null;
        }
        #endregion
    }

    internal class AlertReportDetailsListData : ListWithOffset<AlertReportDetails>
    {
        #region Conversion Methods from Json
        public static AlertReportDetailsListData FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static AlertReportDetailsListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null)
                return null;
            if (!jsonNode.IsObject)
                return null;

            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName]);

            try
            {
                var obj = new AlertReportDetailsListData();
                // Paging values come from the outer object before the items are parsed, and the
                // later count call uses only the entries that parsed.
                obj.SetValues(jsonNode);
                var dataNode = jsonNode["data"];
                if (dataNode != null && dataNode.IsArray)
                {
                    obj.Data = new List<AlertReportDetails>();
                    foreach (var node in dataNode)
                    {
                        // Calls the details parser, so each list entry carries throughput and send
                        // times. Non-object elements return null and are skipped.
                        var temp = AlertReportDetails.FromJson(node);
                        if (temp != null)
                            obj.Data.Add(temp);
                    }
                    // For example, a "data" array of three elements where one is a number gives a
                    // count of 2.
                    obj.SetValues(obj.Data.Count);
                }
                return obj;
            }
            catch { }
            return null;
        }
        #endregion
    }


    /// <summary>
    /// Only parsing is provided, with no ToJson or ToJsonNode, so reports are read from JSON but
    /// never written back by this code.
    /// </summary>
    public class AlertReportSummary
    {
        /// <summary>
        /// Push report ID to use to retrieve more details
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The state of the report
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// number of users, group of users or devices targetted by the alert filter at the alert send time
        /// </summary>
        public long DeviceToNotify { get; set; }

        /// <summary>
        /// number of devices who have acknwoledged the alert (signal notification). 
        /// </summary>
        public long DeviceReceived { get; set; }

        /// <summary>
        /// number of devices who have confirmed that the user has read the alert
        /// </summary>
        public long DeviceRead { get; set; }


        #region Conversion Methods

        /// <summary>
        /// Same as FromJson: false (and null) when the node gives no AlertReportSummary.
        /// </summary>
        public static bool TryJsonParse(JSONNode jsonNode, out AlertReportSummary alertReportSummary)
        {
            alertReportSummary = FromJson(jsonNode);
            return alertReportSummary != null;
        }

        public static AlertReportSummary FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static AlertReportSummary FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null)
                return null;
            if (!jsonNode.IsObject)
                return null;

            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName]);

            try
            {
                // Any conversion failure among the five fields is caught below and yields null for
                // the whole report.
                return new AlertReportSummary()
                {
                    Id = UtilJson.AsString(jsonNode, "id"),
                    State = UtilJson.AsString(jsonNode, "state"),
                    DeviceToNotify = UtilJson.AsLong(jsonNode, "deviceToNotify"),
                    DeviceReceived = UtilJson.AsLong(jsonNode, "deviceReceived"),
                    DeviceRead = UtilJson.AsLong(jsonNode, "deviceRead")
                };
            }
            catch { }
            return null;
        }
        #endregion
    }

    internal class AlertReportSummaryListData : ListWithOffset<AlertReportSummary>
    {
        #region Conversion Methods from Json
        public static AlertReportSummaryListData FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static AlertReportSummaryListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null)
                return null;
            if (!jsonNode.IsObject)
                return null;

            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName]);

            try
            {
                // Same flow as the details list, but each element goes through
                // AlertReportSummary.FromJson, so detail-only keys in the data are ignored.
                var obj = new AlertReportSummaryListData();
                obj.SetValues(jsonNode);
                var dataNode = jsonNode["data"];
                // Without a "data" array, this method never assigns Data and never calls the count
                // overload of SetValues.
                if (dataNode != null && dataNode.IsArray)
                {
                    obj.Data = new List<AlertReportSummary>();
                    foreach (var node in dataNode)
                    {
                        var temp = AlertReportSummary.FromJson(node);
                        if (temp != null)
                            obj.Data.Add(temp);
                    }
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
