/*
 * Holds the phone system agent state: API status, agent status, version, a raw feature string and
 * two flags that tell which of two PBX families is in use. Construction goes through Clear, which
 * seeds lowercase placeholder strings rather than nulls. The internal copy constructor duplicates
 * every field. Display text and log text both come from ToStringInternal.
 */
using System;
using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// This object contains the MakeMyPhone status
    /// </summary>
    [RainbowJsonAvoidParser]
    public class HybridPbxAgentInfo
    {
        /// <summary>
        /// Provides the status of the MakeMyPhone API. Can be Connected, Disconnected or Incompatible
        /// </summary>
        public string PhoneApiStatus { get; internal set; }
        /// <summary>
        /// Availability status of the XMPP server (MakeMyPhone agent). Can be Started, available or stopped
        /// </summary>
        public string XmppAgentStatus { get; internal set; }
        /// <summary>
        /// Provides the version number of the MakeMyPhone Agent
        /// </summary>
        public string Version { get; internal set; }
        /// <summary>
        /// Provides the features supported by the MakeMyPhone Agent : NoCCCallerVerifMethod = Caller verification is disabled in the PBX so the app should not send the CC_CallerVerif message to the pbx or HasEasyMeeting = The MakeMyPhone Agent supports audio conference"
        /// </summary>
        public string Features { get; internal set; }
        /// <summary>
        /// Informs if the current pbx is an OXO
        /// </summary>
        public bool IsOXO { get; internal set; }

        /// <summary>
        /// Informs if the current pbx is an OXE
        /// </summary>
        public bool IsOXE { get; internal set; }

        /// <summary>
        /// Used to present this object in strings
        /// </summary>
        /// <param name="details">contains 'small', 'medium' or 'detailed'</param>
        public string ToString(string details = "medium")
        {
            return ToStringInternal(false, details);
        }

        /// <summary>
        /// Used to present this object in strings
        /// </summary>
        public override string ToString()
        {
            return ToStringInternal(false, "medium");
        }

        /// <summary>
        /// Used to present this object in strings
        /// </summary>
        /// <param name="details">contains 'small', 'medium' or 'detailed'</param>
        public string ToLogString(string details = "medium")
        {
            return ToStringInternal(true, details);
        }

        /// <summary>
        /// Follows the same layout rule as the other model objects. Exactly "small" joins the
        /// fields with " - " and adds no leading separator. Any other value prefixes every field,
        /// the first included, with Util.LogElementSeparator(). All six fields appear at every
        /// level, so "medium" and "detailed" produce identical text, and Features is printed as one
        /// unsplit string.
        /// </summary>
        internal string ToStringInternal(bool asLog, string details)
        {
            string separator, separator2;
            if (details == "small")
            {
                separator = " - ";
                separator2 = "";
            }
            else
            {
                separator = separator2 = Util.LogElementSeparator();
            }
            return $"{separator2}PhoneApiStatus:[{PhoneApiStatus}]" +
                   $"{separator}XmppAgentStatus:[{XmppAgentStatus}]" +
                   $"{separator}Version:[{Version}]" +
                   $"{separator}Features:[{Features}]" +
                   $"{separator}IsOXO:[{IsOXO}]" +
                   $"{separator}IsOXE:[{IsOXE}]";
        }

        /// <summary>
        /// Builds an empty HybridPbxAgentInfo object
        /// </summary>
        public HybridPbxAgentInfo()
        {
            Clear();
        }

        /// <summary>
        /// Clear the HybridPbxAgentInfo object
        /// </summary>
        public void Clear()
        {
            // The placeholders are lowercase ("disconnected", "stopped", "unknown"), so code that
            // compares PhoneApiStatus or XmppAgentStatus against them after Clear must match that
            // exact case. Features is empty rather than null, so string operations on it need no
            // null check right after Clear.
            PhoneApiStatus = "disconnected";
            XmppAgentStatus = "stopped";
            Version = "unknown";
            Features = "";
            // Chained assignment: IsOXE is set to false and that result is then assigned to IsOXO,
            // which leaves both false.
            IsOXO = IsOXE = false;
        }

        /// <summary>
        /// Copy HybridPbxAgentInfo object
        /// </summary>
        /// <param name="pbxAgentInfo"></param>
        internal HybridPbxAgentInfo(HybridPbxAgentInfo pbxAgentInfo)
        {
            // Copies all six fields from a non-null source; a null argument throws
            // NullReferenceException. Strings are immutable, so sharing the references keeps the
            // two objects independent.
            PhoneApiStatus = pbxAgentInfo.PhoneApiStatus;
            XmppAgentStatus = pbxAgentInfo.XmppAgentStatus;
            Version = pbxAgentInfo.Version;
            Features = pbxAgentInfo.Features;
            IsOXO = pbxAgentInfo.IsOXO;
            IsOXE = pbxAgentInfo.IsOXE;
        }
    }
}
