using Rainbow.Model;
using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notification about Alert Message received fot the user connected on Rainbow.
    /// </summary>

    public class AlertMessageEventArgs : EventArgs
    {
        /// <summary>
        /// AlertMessage associated to Alert Message
        /// </summary>
        public AlertMessage AlertMessage { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="alertMessage">The AlertMessage object received</param>
        public AlertMessageEventArgs(AlertMessage alertMessage)
        {
            AlertMessage = alertMessage;
        }
    }
}
