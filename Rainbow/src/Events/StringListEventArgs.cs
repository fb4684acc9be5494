using System;
using System.Collections.Generic;

namespace Rainbow.Events
{
    /// <summary>
    /// Notification about a list of string value received from Rainbow Server
    /// </summary>

    public class StringListEventArgs : EventArgs
    {
        /// <summary>
        /// The string list value
        /// </summary>
        public List<string> Values { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="values">The string list value</param>
        public StringListEventArgs(List<string> values)
        {
            Values = new List<string>(values);
        }
    }
}
