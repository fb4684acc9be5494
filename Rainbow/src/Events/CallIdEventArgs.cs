using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notification about a Call Id
    /// </summary>

    public class CallIdEventArgs : EventArgs
    {
        /// <summary>
        /// The call Id
        /// </summary>
        public string CallId { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="callId">The Call Id involved in the notification</param>
        public CallIdEventArgs(string callId)
        {
            CallId = callId;
        }
    }
}
