using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notification about a string value received from Rainbow Server
    /// </summary>

    public class StringEventArgs : EventArgs
    {
        /// <summary>
        /// The string value
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">The string value</param>
        public StringEventArgs(string value)
        {
            Value = value;
        }
    }
}
