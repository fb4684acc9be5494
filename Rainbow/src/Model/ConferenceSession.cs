using Rainbow.SimpleJSON;
using System;
using System.Linq;

namespace Rainbow.Model {
/// <summary>
/// This class contains conference started session.
/// </summary>
	public class ConferenceSession
	{
        /// <summary>
        ///  Conference session type
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        ///  Conference session id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        ///  Conference session owner id
        /// </summary>
        public string OwnerId { get; set; }

        /// <summary>
        ///  Conference session start date
        /// </summary>
        public DateTime StartDate { get; set; }

        #region JSON
        /// <summary>
        /// (For internal usage) Create an ConferenceSession from a JSON string
        /// </summary>
        /// <param name="jsonString">The JSON String</param>
        /// <param name="nodeName">The optional node to look</param>
        /// <returns>An instance of ConferenceSession or null in case of error</returns>
        public static ConferenceSession FromJson(string jsonString, string nodeName = null)
        {
            // The string overload only parses. All checks are done in the node overload.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// (For internal usage) Create an ConferenceSession from a JSON Node
        /// </summary>
        /// <param name="jsonNode">The JSON String</param>
        /// <param name="nodeName">The optional node to look</param>
        /// <returns>An instance of ConferenceSession or null in case of error</returns>
        public static ConferenceSession FromJson(JSONNode jsonNode, string nodeName = null)
        {
            // Null or non-object input gives null. The caller in ConferenceDetails relies on this
            // to skip bad entries.
            if (jsonNode is null || !jsonNode.IsObject)
                return null;
            // A nodeName descends one level into that child before reading fields.
            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName]);

            // Any failure while reading fields is swallowed, and the result is null.
            try
            {
                ConferenceSession result = new ConferenceSession
                {
                    Type = UtilJson.AsString(jsonNode, "type"),
                    Id = UtilJson.AsString(jsonNode, "id"),
                    OwnerId = UtilJson.AsString(jsonNode, "ownerId"),
                    StartDate = UtilJson.AsDateTime(jsonNode, "startDate")
                };
            return result;
            }
            catch { }
            return null;
        }
        #endregion

    }
}
