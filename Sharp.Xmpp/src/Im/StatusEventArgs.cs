using System;

namespace Sharp.Xmpp.Im
{
    /// <summary>
    /// The presence status of an address changed.
    /// </summary>
    public class StatusEventArgs : EventArgs
    {
        public Jid Jid { get; }
        public Status Status { get; }

        public StatusEventArgs(Jid jid, Status status)
        {
            Jid = jid;
            Status = status;
        }
    }
}
