/*
 * Describes a calendar's current state as read from JSON: status text, busy flag, subject, the
 * Since and Until dates and the provider. IsEnabled derives a flag from the status alone, and the
 * ToString forms print more fields as the details level grows.
 */
using Rainbow.SimpleJSON;
using System;

namespace Rainbow.Model
{
    public class CalendarState
    {
        public string Status { get; set; }
        public bool Busy { get; set; }
        public string Subject { get; set; }
        public DateTime Since { get; set; }
        public DateTime Until { get; set; }
        public string Provider { get; set; }

        /// <summary>
        /// Get if calendar is enabled in terms of doNotDisturb options selection.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                // Only the exact, case-sensitive values free, out_of_office and busy count as
                // enabled; an empty status, which FromJson gives when the key is missing, is not.
                if ((Status == "free") || (Status == "out_of_office") || (Status == "busy")) return true; return false;
            }
        }
        #region Public For Log and override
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
            // The small form has no separator before it: Status free and Busy false give
            // "Status:[free]- Busy:[False]".
            if (details == "small")
            {
                return "Status:[" + Status + "]" + "- Busy:[" + Busy + "]";
            }
            string Tab = Util.LogElementSeparator();
            // Only Subject receives the asLog flag; Status and Busy are printed as they are.
            string stringInfos = Tab +
                "Status:[" + Status + "]" +
                Tab + "Busy:[" + Busy + "]" +
                Tab + "Subject:[" + Util.ToStringInternal(asLog, Subject) + "]";

            if (details == "medium") return stringInfos;
            // Any level other than small or medium adds Since and Until in round-trip "o" format;
            // Provider is not printed at any level.
            stringInfos += Tab + "Since:[" + Since.ToString("o") + "]" + Tab + "Until:[" + Until.ToString("o") + "]";

            return stringInfos;
        }
        #endregion Public For Log and override

        public static CalendarState FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static CalendarState FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if ((jsonNode == null) || (!jsonNode.IsObject)) return null;
            if (!string.IsNullOrWhiteSpace(nodeName)) return FromJson(jsonNode[nodeName], null);

            try
            {
                // Missing keys give empty strings and false; Since and Until take whatever
                // UtilJson.AsDateTime returns for an absent key.
                CalendarState returnedObject = new CalendarState()
                {
                    Status = UtilJson.AsString(jsonNode, "status", ""),
                    Busy = UtilJson.AsBoolean(jsonNode, "busy", false),
                    Subject = UtilJson.AsString(jsonNode, "subject", ""),
                    Since = UtilJson.AsDateTime(jsonNode, "since"),
                    Until = UtilJson.AsDateTime(jsonNode, "until"),
                    Provider = UtilJson.AsString(jsonNode, "provider", "")
                };

                return returnedObject;
            }
            catch
            { }

            return null;
        }
    }
}
