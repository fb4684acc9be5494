using System;
using System.Collections.Generic;

namespace Sharp.Xmpp.Im
{
    /// <summary>
    /// A presence from a multi-user chat room about one occupant.
    /// </summary>
    public class GroupPresenceEventArgs : EventArgs
    {
        public Occupant Person { get; }
        public IEnumerable<MucStatusType> Statuses { get; }
        public bool Unavailable { get; }

        public GroupPresenceEventArgs(Occupant person, IEnumerable<MucStatusType> statuses, bool unavailable)
        {
            Person = person;
            Statuses = statuses;
            Unavailable = unavailable;
        }
    }
}
