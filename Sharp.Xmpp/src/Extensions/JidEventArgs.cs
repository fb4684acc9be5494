using System;

namespace Sharp.Xmpp.Extensions
{
    /// <summary>
    /// A notification about one address (all messages with it read or deleted).
    /// </summary>
    public class JidEventArgs : EventArgs
    {
        public string Jid { get; }

        public JidEventArgs(string jid)
        {
            Jid = jid;
        }
    }
}
