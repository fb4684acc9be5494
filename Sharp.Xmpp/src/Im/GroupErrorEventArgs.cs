using System;
using Sharp.Xmpp.Core;

namespace Sharp.Xmpp.Im
{
    /// <summary>
    /// A presence error, as a room answers a join it refuses.
    /// </summary>
    public class GroupErrorEventArgs : EventArgs
    {
        public Jid From { get; }
        public Jid To { get; }
        public Jid By { get; }
        public ErrorType ErrorType { get; }

        /// <summary>
        /// The name of the error's condition element (conflict, forbidden...).
        /// </summary>
        public string ErrorCondition { get; }

        public GroupErrorEventArgs(Jid from, Jid to, Jid by, ErrorType errorType, string errorCondition)
        {
            From = from;
            To = to;
            By = by;
            ErrorType = errorType;
            ErrorCondition = errorCondition;
        }
    }
}
