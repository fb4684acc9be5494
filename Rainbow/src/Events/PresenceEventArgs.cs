using Rainbow.Model;
using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notification about Presence update
    /// </summary>

    public class PresenceEventArgs : EventArgs
    {
        /// <summary>
        /// The related Presence object
        /// </summary>
        public Presence Presence { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="presence">The related Presence object</param>
        public PresenceEventArgs(Presence presence)
        {
            Presence = presence;
        }
    }
}
