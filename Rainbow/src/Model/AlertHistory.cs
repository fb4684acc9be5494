/*
 * AlertHistory holds one period during which an alert used a given notification template. It
 * converts that period to and from a flat JSON object with id, notificationTemplateId, startDate
 * and expirationDate keys. Alert builds its History list through FromJson(JSONNode) and writes it
 * back through ToJsonNode. It relies on both returning null for non-object input or a null value,
 * so such entries are skipped.
 */
using System;
using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    [RainbowJsonNeedSerialization]
    public class AlertHistory
    {
        /// <summary>
        /// Alert ID
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Notification Template ID used for this alert during this period of time
        /// </summary>
        public string NotificationTemplateId { get; set; }

        /// <summary>
        /// Start of alert activity time period
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// End of alert activity time period
        /// </summary>
        public DateTime ExpirationDate { get; set; }


        #region Conversion Methods

        public static AlertHistory FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static AlertHistory FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null)
                return null;
            if (!jsonNode.IsObject)
                return null;

            // Only one level is descended, because the recursive call passes no name, so a nested
            // path cannot be given.
            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName]);

            // If a field conversion throws, the exception is swallowed and null is returned
            // instead of a half-built object.
            try
            {
                return new AlertHistory()
                {
                    Id = UtilJson.AsString(jsonNode, "id"),
                    NotificationTemplateId = UtilJson.AsString(jsonNode, "notificationTemplateId"),
                    StartDate = UtilJson.AsDateTime(jsonNode, "startDate"),
                    ExpirationDate = UtilJson.AsDateTime(jsonNode, "expirationDate")
                };
            }
            catch { }
            return null;
        }

        public static string ToJson(AlertHistory alertHistory)
        {
            try
            {
                var jsonNode = ToJsonNode(alertHistory);
                if (jsonNode != null)
                    return jsonNode.ToString();
            }
            catch { }
            return null;
        }

        /// <summary>
        /// A null history yields null, which Alert.ToJsonNode checks so that the entry is left out
        /// of the array.
        /// </summary>
        public static JSONNode ToJsonNode(AlertHistory alertHistory)
        {
            if (alertHistory == null)
                return null;
            try
            {
                var jsonNode = new JSONObject();
                UtilJson.AddNode(jsonNode, "id", alertHistory.Id);
                UtilJson.AddNode(jsonNode, "notificationTemplateId", alertHistory.NotificationTemplateId);
                UtilJson.AddNode(jsonNode, "startDate", alertHistory.StartDate);
                UtilJson.AddNode(jsonNode, "expirationDate", alertHistory.ExpirationDate);

                return jsonNode;
            }
            catch { }
            return null;
        }
        #endregion
    }
}
