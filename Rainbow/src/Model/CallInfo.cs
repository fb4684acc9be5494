using System;
using Rainbow.Enums;
using Rainbow.Events;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>Provides the definition of a callInfo giving more informations about the call state and duration. This extra call information is giving some more information about the call info. It is used, for instance, to better understand the <see cref="CallLogState.COMPLETED"/> statuses.
    /// </summary>
    public class CallInfo
    {
        /// <summary>Gets/Sets the call state</summary>
        public string State { get; set; }

        /// <summary> Gets/Sets the call duration </summary>
        public long Duration { get; set; }

        /// <summary>  Gets the information in a string format.  </summary>
        /// <param name="details">The details</param>
        /// <returns>the String corresponding to the call Log</returns>
        public string ToString(string details = "medium")
        {
            return ToStringInternal(false, details);
        }

        /// <summary>
        ///  Gets the information in a string format
        /// </summary>
        /// <returns>The string representing the object </returns>
        public override string ToString()
        {
            return ToStringInternal(false, "medium");
        }

        /// <summary>
        ///  Gets the information on a string format
        /// </summary>
        /// <param name="details">The detaillog params</param>
        /// <returns>the String corresponding to the call Log</returns>
        public string ToLogString(string details = "medium")
        {
            return ToStringInternal(true, details);
        }

        /// <summary>
        /// The asLog flag is accepted for a signature shared with the other models, but this method
        /// never reads it, so log and display output are identical.
        /// </summary>
        internal string ToStringInternal(bool asLog, string details)
        {
            string result;
            // Only the exact string "medium" gives the compact one-line form; any other value,
            // including "small" or null, gives the separator-led form.
            if (details == "medium")
            {
                result = $"State:[{State}] - Duration:[{Duration}]";
            }
            else
            {
                string separator = Util.LogElementSeparator();
                result = $"{separator}State:[{State}]{separator}Duration:[{Duration}]";
            }
            return result;
        }

        /// <summary>
        ///  Deserializes the specified json string into a CallInfo object.
        /// </summary>
        /// <param name="jsonString">The json string.
        /// This json document must be in the following format:
        /// {"state": "active", "duration": 0 }</param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static CallInfo FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        ///  Deserializes the specified JsonNode into a CallInfo object.
        /// </summary>
        /// <param name="jsonNode">The json node.
        /// This json document must be in the following format:
        /// {"state": "active", "duration": 0 }</param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static CallInfo FromJson(JSONNode jsonNode, string nodeName = null)
        {
            // Arrays, primitives and nulls all yield null rather than an empty CallInfo, so
            // callers must check the result.
            if ((jsonNode == null) || (!jsonNode.IsObject)) return null;
            // A non-blank nodeName descends one level and recurses without the name, so {"info":
            // {"state": "active"}} with nodeName "info" reads the inner object; a missing child
            // gives null.
            if (!string.IsNullOrWhiteSpace(nodeName)) return FromJson(jsonNode[nodeName]);
            // Any exception while reading the fields is swallowed and turned into a null result,
            // not raised to the caller.
            try
            {
                return new CallInfo() { State = UtilJson.AsString(jsonNode, "state"), Duration = UtilJson.AsLong(jsonNode, "duration") };
            }
            catch { }
            return null;
        }
    }
}
