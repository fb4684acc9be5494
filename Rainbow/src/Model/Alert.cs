/*
 * Alert maps between an alert JSON object and a plain model, including a nested list of history
 * periods that are parsed and written through AlertHistory. Parsing goes from string to JSONNode
 * to Alert, optionally stepping into one named child first. Serialization goes from Alert to
 * JSONObject to string. The node parser and ToJsonNode return null rather than throw for null or
 * non-object input and for any field conversion that throws.
 */
using System;
using System.Collections.Generic;
using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    [RainbowJsonNeedSerialization]
    public class Alert
    {
        /// <summary>
        /// Alert ID
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Passed at creation to set the alert name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Passed at creation to set the alert description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// In which company the alert has been created
        /// </summary>
        public string CompanyId { get; set; }

        /// <summary>
        /// Alert creation date
        /// </summary>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Alert Status
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// The notification filter used to create this alert
        /// </summary>
        public string NotificationFilterId { get; set; }

        /// <summary>
        /// The notification template used to create this alert
        /// </summary>
        public string NotificationTemplateId { get; set; }

        /// <summary>
        /// Alert start time
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Alert expiration time
        /// </summary>
        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// Null when the source JSON had no "history" array, while an empty array gives an empty
        /// list. Periods whose node is not an object are dropped, so the count can be lower than
        /// the array length.
        /// </summary>
        public List<AlertHistory> History { get; set; }

        #region Conversion Methods

        /// <summary>
        /// Same as FromJson: false (and null) when the node gives no Alert.
        /// </summary>
        public static bool TryJsonParse(JSONNode jsonNode, out Alert alert)
        {
            alert = FromJson(jsonNode);
            return alert != null;
        }

        /// <summary>
        /// Parses the text with SimpleJSON and hands the node to the overload below, so the
        /// nodeName rules are the same.
        /// </summary>
        public static Alert FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static Alert FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null)
                return null;
            if (!jsonNode.IsObject)
                return null;

            // A non-blank nodeName descends exactly one level, because the recursive call passes
            // no name. For example, {"alert":{...}} with nodeName "alert" parses the inner object,
            // and a missing or non-object child gives null.
            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName]);

            // Any exception while reading fields is swallowed and the whole result becomes null,
            // so no partially filled Alert is returned.
            try
            {
                var obj = new Alert();
                obj.Id = UtilJson.AsString(jsonNode, "id");
                obj.Name = UtilJson.AsString(jsonNode, "name");
                obj.Description = UtilJson.AsString(jsonNode, "description");
                obj.CompanyId = UtilJson.AsString(jsonNode, "companyId");
                obj.CreationDate = UtilJson.AsDateTime(jsonNode, "creationDate");
                obj.Status = UtilJson.AsString(jsonNode, "status");
                obj.NotificationFilterId = UtilJson.AsString(jsonNode, "notificationFilterId");
                obj.NotificationTemplateId = UtilJson.AsString(jsonNode, "notificationTemplateId");
                obj.StartDate = UtilJson.AsDateTime(jsonNode, "startDate");
                obj.ExpirationDate = UtilJson.AsDateTime(jsonNode, "expirationDate");

                var historyNode = jsonNode["history"];
                // History is only built for an array value. For example, [{...}, 5, {...}] yields
                // two entries, because AlertHistory.FromJson returns null for the non-object 5.
                if (historyNode != null && historyNode.IsArray)
                {
                    obj.History = new List<AlertHistory>();
                    foreach (var node in historyNode)
                    {
                        var temp = AlertHistory.FromJson(node);
                        if (temp != null)
                            obj.History.Add(temp);
                    }
                }

                return obj;
            }
            catch { }
            return null;
        }

        public static string ToJson(Alert alert)
        {
            // Serialization failures also come back as null, so callers cannot tell a null alert
            // from a failed conversion.
            try
            {
                var jsonNode = ToJsonNode(alert);
                if (jsonNode != null)
                    return jsonNode.ToString();
            }
            catch { }
            return null;
        }

        public static JSONNode ToJsonNode(Alert alert)
        {
            if (alert == null)
                return null;
            try
            {
                var jsonNode = new JSONObject();
                UtilJson.AddNode(jsonNode, "id", alert.Id);
                UtilJson.AddNode(jsonNode, "name", alert.Name);
                UtilJson.AddNode(jsonNode, "description", alert.Description);
                UtilJson.AddNode(jsonNode, "companyId", alert.CompanyId);
                UtilJson.AddNode(jsonNode, "creationDate", alert.CreationDate);
                UtilJson.AddNode(jsonNode, "status", alert.Status);
                UtilJson.AddNode(jsonNode, "notificationFilterId", alert.NotificationFilterId);
                UtilJson.AddNode(jsonNode, "notificationTemplateId", alert.NotificationTemplateId);
                UtilJson.AddNode(jsonNode, "startDate", alert.StartDate);
                UtilJson.AddNode(jsonNode, "expirationDate", alert.ExpirationDate);

                // The key is written only for a non-empty list, so null and an empty list both
                // produce no "history" key. Parsing that JSON back leaves History null, not empty.
                if (alert.History?.Count > 0)
                {
                    var historyNode = new JSONArray();
                    foreach (var temp in alert.History)
                    {
                        var tempNode = AlertHistory.ToJsonNode(temp);
                        if (tempNode != null)
                            historyNode.Add(tempNode);
                    }
                    UtilJson.AddNode(jsonNode, "history", historyNode);
                }

                return jsonNode;
            }
            catch { }
            return null;
        }
        #endregion

    }
}
