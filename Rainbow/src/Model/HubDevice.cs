/*
 * Describes a device read from JSON and formats it for display or logs at three levels of detail.
 * FromJson fills every string property, using an empty string when a key is absent. ToString and
 * ToLogString both go through ToStringInternal, and "full" is the only level that adds the extra
 * identifiers.
 */
#nullable enable
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    public class HubDevice
    {
        public string? Id { get; set; }
        public string? DeviceId { get; set; }
        public string? Type { get; set; }
        public string? Jid_wrg { get; set; }
        public string? TelephonyLinePolicy { get; set; }
        public string? RvcpInstanceId { get; set; }
        public bool? InService { get; set; }

        /// <summary>
        /// Accepts "small", "medium" or "full"; any other value behaves like "medium".
        /// </summary>
        public string ToString(string details = "medium")
        {
            return ToStringInternal(false, details);
        }

        public override string ToString()
        {
            return ToStringInternal(false, "medium");
        }

        public string ToLogString(string details = "medium")
        {
            return ToStringInternal(true, details);
        }

        internal string ToStringInternal(bool asLog, string details)
        {
            string column;
            string line;

            // "small" joins fields with " - " and no leading text; other levels use the log
            // separator both before the first field and between the fields.
            if (details == "small")
            {
                column = " - ";
                line = "";
            }
            else
                line = column = Util.LogElementSeparator();

            var log = $"{line}Id:[{Id}]{column}DeviceId:[{DeviceId}]{column}Type:[{Type}]{column}InService:[{InService}]";

            // Only "full" appends Jid_wrg, TelephonyLinePolicy and RvcpInstanceId to the base
            // fields.
            if (details == "full")
                log += $"{column}Jid_wrg:[{Jid_wrg}]{column}TelephonyLinePolicy:[{TelephonyLinePolicy:o}]{column}RvcpInstanceId:[{RvcpInstanceId:o}]";

            return log;
        }

        public static HubDevice? FromJson(string jsonString, string? nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static HubDevice? FromJson(JSONNode? jsonNode, string? nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
                return null;

            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName], null);

            try
            {
                // InService is not read from JSON, so it stays null and prints as empty brackets.
                return new HubDevice
                {
                    Id = UtilJson.AsString(jsonNode, "id", ""),
                    DeviceId = UtilJson.AsString(jsonNode, "deviceId", ""),
                    Type = UtilJson.AsString(jsonNode, "type", ""),
                    Jid_wrg = UtilJson.AsString(jsonNode, "jid_wrg", ""),
                    TelephonyLinePolicy = UtilJson.AsString(jsonNode, "telephonyLinePolicy", ""),
                    RvcpInstanceId = UtilJson.AsString(jsonNode, "rvcpInstanceId", ""),
                };
            }
            catch { }

            return null;
        }
    }
}
