using Rainbow.Private;
using Rainbow.SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rainbow.Model
{
    /// <summary>
    /// This class contains conference active tlkers with sorted list and ascending order.
    /// </summary>
    public class ConferenceTalkingTime
    {
        /// <summary>
        ///  Conference has active talkers.
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        ///  List of conference active talkers.
        /// </summary>
        public List<ConferenceTalkerParticipant> Participants { get; set; }

        /// <summary>
        ///  Conference Total talkers.
        /// </summary>
        public int Total { get; set; }

        /// <summary>
        ///  Conference Limit talkers.
        /// </summary>
        public int Limit { get; set; }

        /// <summary>
        ///  Conference Offset talkers.
        /// </summary>
        public int Offset { get; set; }

        #region JSON
        /// <summary>
        /// (For internal usage) Create an ConferenceTalkingTime from a JSON string
        /// </summary>
        /// <param name="jsonString">The JSON String</param>
        /// <param name="nodeName">The optional node to look</param>
        /// <returns>An instance of ConferenceTalkingTime or null in case of error</returns>
        public static ConferenceTalkingTime FromJson(string jsonString, string nodeName = null)
        {
            // The string is parsed and passed on. Validation happens in the node overload.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// (For internal usage) Create an ConferenceTalkingTime from a JSON Node
        /// </summary>
        /// <param name="jsonNode">The JSON String</param>
        /// <param name="nodeName">The optional node to look</param>
        /// <returns>An instance of ConferenceTalkingTime or null in case of error</returns>
        public static ConferenceTalkingTime FromJson(JSONNode jsonNode, string nodeName = null)
        {
            // Null or non-object input gives null.
            if (jsonNode is null || !jsonNode.IsObject)
                return null;
            // A nodeName descends one level into that child and parses it without a further
            // nodeName.
            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName]);

            // Any exception during parsing makes the whole result null. No partial object is
            // returned.
            try
            {
                ConferenceTalkingTime instance = new ConferenceTalkingTime();

                instance.Active = UtilJson.AsBoolean(jsonNode, "active");

                // Participants stays null when "participants" is absent or not an array, and is an
                // empty list for an empty array.
                JSONNode participants = jsonNode["participants"];
                if (participants is not null && participants.IsArray)
                {
                    instance.Participants = new List<ConferenceTalkerParticipant>();
                    // Entries are kept in JSON array order. No sorting is done here.
                    foreach (KeyValuePair<string, JSONNode> participantNode in participants)
                    {
                        // Entries that fail to parse are dropped, so Participants.Count can be
                        // lower than the array length and than Total.
                        ConferenceTalkerParticipant conferenceTalkerParticipant = ConferenceTalkerParticipant.FromJson((JSONNode)participantNode);
                        if (conferenceTalkerParticipant is not null)
                            instance.Participants.Add(conferenceTalkerParticipant);
                    }
                }
                // Total, Limit and Offset are copied as paging figures. Nothing here checks them
                // against the list length.
                instance.Total = UtilJson.AsInt(jsonNode, "total");
                instance.Limit = UtilJson.AsInt(jsonNode, "limit");
                instance.Offset = UtilJson.AsInt(jsonNode, "offset");

                return instance;
            }
            catch { }
            return null;
        }
        #endregion

    }
}
