using Rainbow.Model;
using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notification about Acknowlegdement Message received fot the user connected on Rainbow.
    /// </summary>

    public class AckMessageEventArgs : EventArgs
    {
        /// <summary>
        /// AckMessage associated to Acknowlegdement Message
        /// </summary>
        public AckMessage AckMessage { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ackMessage">The AckMessage object received</param>
        public AckMessageEventArgs(AckMessage ackMessage)
        {
            AckMessage = ackMessage;
        }
    }
}
