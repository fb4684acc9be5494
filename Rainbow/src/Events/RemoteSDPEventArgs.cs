using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies when a call event occurs for a call id
    /// </summary>

    public class RemoteSDPEventArgs : EventArgs
    {
        /// <summary>
        /// The conversation Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// type (initiate, reject, accept, terminate, ..)
        /// </summary>
        public string Type { get; private set; }

        /// <summary>
        /// The SDP received for the call
        /// </summary>
        public string SDP { get; private set; }

        public RemoteSDPEventArgs(string id, string type, string sdp)
        {
            Id = id;
            Type = type;
            SDP = sdp;
        }
    }
}
