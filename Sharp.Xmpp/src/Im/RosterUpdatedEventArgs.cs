using System;

namespace Sharp.Xmpp.Im
{
    /// <summary>
    /// The server pushed a change of one roster item.
    /// </summary>
    public class RosterUpdatedEventArgs : EventArgs
    {
        public RosterItem Item { get; }

        public RosterUpdatedEventArgs(RosterItem item)
        {
            Item = item;
        }
    }
}
