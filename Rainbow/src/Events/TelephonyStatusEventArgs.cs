using Rainbow.Model;
using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies when the user telephony status
    /// </summary>

    public class TelephonyStatusEventArgs : EventArgs
    {
        /// <summary>
        /// the new telephony status
        /// </summary>
        public bool Enabled { get; private set; }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="enabled">true if the telephony is enabled</param>
        public TelephonyStatusEventArgs(bool enabled)
        {
            Enabled = enabled;
        }
    }
}
