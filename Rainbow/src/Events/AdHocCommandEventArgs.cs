using Rainbow.Model;
using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notification about AdHoc command received for the user connected on Rainbow.
    /// </summary>

    public class AdHocCommandEventArgs : EventArgs
    {
        /// <summary>
        /// AdHocCommand associated to AdHoc command
        /// </summary>
        public AdHocCommand AdHocCommand { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="adHocCommand">The AdHocCommand object received</param>
        public AdHocCommandEventArgs(AdHocCommand adHocCommand)
        {
            AdHocCommand = adHocCommand;
        }
    }
}
