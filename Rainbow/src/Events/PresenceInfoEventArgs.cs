/*
 * Event arguments that carry a jid through JidEventArgs, plus the resource and one kind of
 * presence. That presence is either a general presence with a date, a calendar state, or a phone
 * presence held as a string. The aliases PresenceInfo and PresenceCalendar stand for
 * Rainbow.Model.Presence and CalendarState, so those properties have the model types. All
 * properties are set only by the constructors.
 */
using System;
using Rainbow;
using Rainbow.Model;
using PresenceInfo = Rainbow.Model.Presence;
using PresenceCalendar = Rainbow.Model.CalendarState;

namespace Rainbow.Events
{
    internal class PresenceInfoEventArgs : JidEventArgs
    {
        public string Resource { get; private set; }
        public PresenceInfo PresenceInfo { get; private set; }
        public DateTime Date { get; private set; }

        public PresenceInfoEventArgs(string jid, string resource, DateTime date, PresenceInfo presenceInfo) : base(jid)
        {
            this.Resource = resource;
            this.Date = date;
            this.PresenceInfo = presenceInfo;
        }
    }

    internal class PresenceCalendarEventArgs : JidEventArgs
    {
        public string Resource { get; private set; }
        public PresenceCalendar CalendarPresence { get; private set; }

        public PresenceCalendarEventArgs(string jid, string resource, PresenceCalendar calendarPresence) : base(jid)
        {
            this.Resource = resource;
            this.CalendarPresence = calendarPresence;
        }
    }

    internal class PresencePhoneEventArgs : JidEventArgs
    {
        public string Resource { get; private set; }
        public string PresencePhone { get; private set; }

        /// <summary>
        /// The phone presence is plain text, unlike the two model types above.
        /// </summary>
        public PresencePhoneEventArgs(string jid, string resource,string presencePhone) : base(jid)
        {
            this.Resource = resource;
            this.PresencePhone = presencePhone;
        }
    }
}
