using System;

namespace Sharp.Xmpp.Im
{
    /// <summary>
    /// The status a presence carries.
    /// </summary>
    public class Status
    {
        public Availability Availability { get; }
        public string Message { get; }

        /// <summary>
        /// True when the presence is in force (any presence but unavailable).
        /// </summary>
        public bool Apply { get; }

        /// <summary>
        /// The end of a status given for a period; this library reads none from the stanza, so it
        /// stays the default date.
        /// </summary>
        public DateTime Until { get; }

        public Status(Availability availability, string message)
        {
            Availability = availability;
            Message = message;
            Apply = availability != Availability.Offline;
        }
    }
}
