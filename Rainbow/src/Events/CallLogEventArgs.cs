using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notification about a Call Log Id
    /// </summary>

    public class CallLogEventArgs : EventArgs
    {
        /// <summary>
        /// The CallLog Id
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">The Call Log Id involved in the notification</param>
        public CallLogEventArgs(string id)
        {
            Id = id;
        }
    }
}
