using Rainbow.SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rainbow.Model
{
    /// <summary>
    /// This class contains conference details without the participants and the invited elements.
    /// </summary>
    public class ConferenceDetails
    {
        /// <summary>
        ///  Indicates whether the conference is scheduled.
        /// </summary>
        public bool Scheduled { get; set; }

        /// <summary>
        ///  Conference schedule start date (only if isScheduled is true).
        /// </summary>
        public DateTime ScheduledStartDate { get; set; }

        /// <summary>
        ///  Conference schedule end date (only if isScheduled is true).
        /// </summary>
        public DateTime ScheduledEndDate { get; set; }

        /// <summary>
        ///  Conference schedule duration in minutes (only if isScheduled is true).
        /// </summary>
        public int ScheduledDuration { get; set; }

        /// <summary>
        ///  Conference media type.
        /// </summary>
        public string MediaType { get; set; }

        /// <summary>
        ///  Conference last update date.
        /// </summary>
        public DateTime LastUpdateDate { get; set; }

        /// <summary>
        ///  Mute participant on joint.
        /// </summary>
        public bool MuteUponEntry { get; set; }

        /// <summary>
        ///  Play entry tone to all participants.
        /// </summary>
        public bool PlayEntryTone { get; set; }

        /// <summary>
        ///  Conference session list.
        /// </summary>
        public List<ConferenceSession> Sessions { get; set; }

        /// <summary>
        ///  Conference webinar.
        /// </summary>
        public Webinar Webinar { get; set; }

        /// <summary>
        /// Provide a displayable string.
        /// </summary>
        /// <param name="details">The presentation type.</param>
        /// <returns>
        /// The displayable string.
        /// </returns>
        public string ToString(string details = "medium") => ToStringInternal(false, details);

        /// <summary>
        /// Provide a displayable string.
        /// </summary>
        /// <returns>
        /// The displayable string.
        /// </returns>
        public override string ToString() => ToStringInternal(false, "medium");

        /// <summary>
        /// Provide a displayable string adapted to logs for language security.
        /// Use this method instead of ToString() to display this object through logs.
        /// </summary>
        /// <param name="details">The presentation type.</param>
        /// <returns>
        /// The displayable string securized for language.
        /// </returns>
        public string ToLogString(string details = "medium") => ToStringInternal(true, details);

        #region Internal
        /// <summary>
        /// (For internal usage) Provide a displayable string.
        /// </summary>
        /// <param name="asLog">Indicates if we its for log.</param>
        /// <param name="details">The presentation type.</param>
        /// <returns>
        /// The displayable string.
        /// </returns>
        internal string ToStringInternal(bool asLog, string details)
        {
            // "small" gives a one-line form with " - " between fields and no leading separator.
            // Any other value, including null or an unknown word, gives the multi-line form that
            // also starts with the separator.
            string EOL;
            string PropName;

            // Pares d'arguments possibles: 
            if (details == "small")
            {
                EOL = " - "; // Séparateur standard;
                PropName = "";
            }
            else
            {
                EOL = Util.LogElementSeparator();
                PropName = EOL;
            }

            // asLog is accepted but never read here, so ToLogString and ToString produce the same
            // text.
            string result;

            // When Scheduled is false the method returns at once with only the Scheduled flag.
            // MediaType, LastUpdateDate and the entry flags appear only for scheduled conferences.
            if (Scheduled)
                result = PropName + $"Scheduled:[{Scheduled}]" + EOL + $"Start:[{ScheduledStartDate:o}]" + EOL + $"End:[{ScheduledEndDate:o}]" + EOL + $"Duration:[{ScheduledDuration}]";
            else
                return (PropName + $"Scheduled:[{Scheduled}]");

            // This appends to the scheduled text built just above. Moving it above the early
            // return would change what unscheduled conferences print.
            result += EOL + $"MediaType:[{MediaType}]" + EOL + $"LastUpdateDate:[{LastUpdateDate:o}]" + EOL + $"MuteUponEntry:[{MuteUponEntry}]" + EOL + $"PlayEntryTone:[{PlayEntryTone}]";

            return result;
        }
        #endregion

        #region JSON
        /// <summary>
        /// (For internal usage) Create an ConferenceDetails from a JSON string
        /// </summary>
        /// <param name="jsonString">The JSON String</param>
        /// <param name="nodeName">The optional node to look</param>
        /// <returns>An instance of ConferenceDetails or null in case of error</returns>
        public static ConferenceDetails FromJson(string jsonString, string nodeName = null)
        {
            // JSON.Parse output goes straight to the node overload, which returns null for
            // anything that is not a JSON object.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// (For internal usage) Create an ConferenceDetails from a JSON Node
        /// </summary>
        /// <param name="jsonNode">The JSON String</param>
        /// <param name="nodeName">The optional node to look</param>
        /// <returns>An instance of ConferenceDetails or null in case of error</returns>
        public static ConferenceDetails FromJson(JSONNode jsonNode, string nodeName = null)
        {
            // A null node, an array or a scalar gives null instead of an empty instance.
            if (jsonNode is null || !jsonNode.IsObject)
                return null;
            // When nodeName is set, the method recurses once into that child with no nodeName, so
            // only one level of nesting is followed.
            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName]);

            // Any exception while reading fields is swallowed, and the whole object becomes null
            // rather than partly filled.
            try
            {
                ConferenceDetails instance = new ConferenceDetails();
                instance.Scheduled = UtilJson.AsBoolean(jsonNode, "scheduled");
                instance.ScheduledStartDate = UtilJson.AsDateTime(jsonNode, "scheduledStartDate");
                instance.ScheduledEndDate = UtilJson.AsDateTime(jsonNode, "scheduledEndDate");
                instance.ScheduledDuration = UtilJson.AsInt(jsonNode, "scheduledDuration");
                instance.MediaType = UtilJson.AsString(jsonNode, "mediaType");
                instance.LastUpdateDate = UtilJson.AsDateTime(jsonNode, "lastUpdateDate");

                instance.MuteUponEntry = UtilJson.AsBoolean(jsonNode, "muteUponEntry");
                instance.PlayEntryTone = UtilJson.AsBoolean(jsonNode, "playEntryTone");

                // Sessions stays null when "sessions" is missing or not an array. It is an empty
                // list when the array is empty or every entry fails to parse.
                JSONNode sessions = jsonNode["sessions"];
                if (sessions is not null && sessions.IsArray)
                {
                    instance.Sessions = new List<ConferenceSession>();
                    foreach (KeyValuePair<string, JSONNode> sNode in sessions)
                    {
                        // Entries that fail to parse come back as null and are dropped, so
                        // Sessions can be shorter than the JSON array.
                        ConferenceSession session = ConferenceSession.FromJson((JSONNode)sNode);
                        if (session != null)
                            instance.Sessions.Add(session);
                    }
                }

                // Webinar stays null when "webinar" is missing or cannot be parsed.
                Webinar webinar = Webinar.FromJson(jsonNode["webinar"]);
                if (webinar != null)
                    instance.Webinar = webinar;

                return instance;
            }
            catch { }
            return null;
        }
        #endregion

    }
}
