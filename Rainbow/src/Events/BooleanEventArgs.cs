using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notification about a Boolean value received from Rainbow Server
    /// </summary>

    public class BooleanEventArgs : EventArgs
    {
        /// <summary>
        /// The boolean value
        /// </summary>
        public bool Value { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">The boolean value</param>
        public BooleanEventArgs(bool value)
        {
            Value = value;
        }
    }
}
