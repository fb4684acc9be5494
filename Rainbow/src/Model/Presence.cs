using System;

namespace Rainbow.Model
{
    /// <summary>
    /// The presence of a user on one resource (a device, or a context such as "calendar",
    /// "phone", "pcg2" or "presence"): a level ("online", "away", "dnd", "busy", "xa", "offline",
    /// "unavailable") with its details, the date it was set, and for the calendar the date it
    /// applies until.
    /// </summary>
    public class Presence
    {
        /// <summary>
        /// Whether this is the presence of the current user.
        /// </summary>
        public bool IsCurrentUser { get; }

        public Contact Contact { get; set; }

        public string BasicNodeJid { get; }

        public string Resource { get; }

        public bool Apply { get; }

        public DateTime Date { get; set; }

        public string PresenceLevel { get; }

        public string PresenceDetails { get; set; }

        public DateTime Until { get; }

        /// <summary>
        /// For the "phone" resource: the telephony state (see PresencePhoneState).
        /// </summary>
        public string PresencePhoneState { get; }

        public Presence(bool createMyPresence, Contact contact, string jid, string resource, bool apply, DateTime date, string presenceLevel,
            string presenceDetails, DateTime until = default, string presencePhoneState = "")
        {
            IsCurrentUser = createMyPresence;
            Contact = contact;
            BasicNodeJid = Util.GetBasicNodeJid(jid);
            Resource = resource;
            Apply = apply;
            Date = date;
            PresenceLevel = presenceLevel;
            PresenceDetails = presenceDetails ?? "";
            Until = until;
            PresencePhoneState = presencePhoneState ?? "";
        }

        /// <summary>
        /// A copy of the presence.
        /// </summary>
        public Presence(Presence presence)
            : this(presence.IsCurrentUser, presence.Contact, presence.BasicNodeJid, presence.Resource, presence.Apply, presence.Date,
                   presence.PresenceLevel, presence.PresenceDetails, presence.Until, presence.PresencePhoneState)
        {
        }

        /// <summary>
        /// The presence of the "phone" resource for a telephony state: busy/phone while a call
        /// is set up or established, online once it is cleared or when the phone is not
        /// available.
        /// </summary>
        public static Presence PresencePhone(bool createMyPresence, Contact contact, string jid, string phoneState)
        {
            bool inCall = !string.IsNullOrEmpty(phoneState) && phoneState != Model.PresencePhoneState.EVT_CONNECTION_CLEARED
                          && phoneState != Model.PresencePhoneState.NOT_AVAILABLE;
            return new Presence(createMyPresence, contact, jid, "phone", true, DateTime.UtcNow, inCall ? Model.PresenceLevel.Busy : Model.PresenceLevel.Online,
                inCall ? Model.PresenceDetails.Phone : "", default, phoneState);
        }

        public override string ToString() => ToStringInternal(false, "medium");

        public string ToLogString(string details = "medium") => ToStringInternal(true, details);

        /// <summary>
        /// "small" gives the level and details; other details add the jid, the resource, the
        /// dates and the phone state. For a log, the jid is masked.
        /// </summary>
        internal string ToStringInternal(bool asLog, string details)
        {
            string separator = Util.LogElementSeparator();
            string result = $"PresenceLevel:[{PresenceLevel}] - PresenceDetails:[{PresenceDetails}]";
            if (details == "small")
                return result;
            return result + $"{separator}Jid:[{Util.ToStringInternal(asLog, BasicNodeJid)}]{separator}Resource:[{Resource}] - Apply:[{Apply}]"
                   + $"{separator}Date:[{Date:u}] - Until:[{Until:u}] - PhoneState:[{PresencePhoneState}]";
        }
    }
}
