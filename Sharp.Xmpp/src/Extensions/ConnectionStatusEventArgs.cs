using System;

namespace Sharp.Xmpp.Extensions
{
    /// <summary>
    /// The client became connected (session open) or disconnected. A disconnection tells its
    /// reason, and its criticality: "fatal" when retrying cannot help (the server refused the
    /// credentials), "error" for a lost or refused connection, empty for a closure we asked for.
    /// </summary>
    public class ConnectionStatusEventArgs : EventArgs
    {
        public bool Connected { get; }
        public string Criticality { get; }
        public string Reason { get; }

        public ConnectionStatusEventArgs(bool connected, string criticality = "", string reason = "")
        {
            Connected = connected;
            Criticality = criticality;
            Reason = reason;
        }
    }
}
