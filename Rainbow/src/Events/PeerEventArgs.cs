using Rainbow.Model;
using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies about a Peer's action
    /// </summary>

    public class PeerEventArgs : EventArgs
    {
        /// <summary>
        /// The related Peer object
        /// </summary>
        public Peer Peer { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="contact">The related Contact object from which the Peer object will be constructed</param>
        public PeerEventArgs(Contact contact)
        {
            Peer = new Peer(contact);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bubble">The related Bubble object from which the Peer object will be constructed</param>
        public PeerEventArgs(Bubble bubble)
        {
            Peer = new Peer(bubble);
        }
    }
}
