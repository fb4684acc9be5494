using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notification about an ID
    /// </summary>

    public class IdEventArgs : EventArgs
    {
        /// <summary>
        /// Id
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">The Id involved in the notification</param>
        public IdEventArgs(string id)
        {
            Id = id;
        }
    }
}
