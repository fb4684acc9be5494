using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notification about a Jid
    /// </summary>

    public class JidEventArgs : EventArgs
    {
        /// <summary>
        /// The Jid
        /// </summary>
        public string Jid { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="jid">The Jid involved in the notification</param>
        public JidEventArgs(string jid)
        {
            Jid = jid;
        }
    }
}
