using System;
using System.Collections.Generic;

namespace Rainbow.Events
{
    /// <summary>
    /// Notification about user settings update
    /// </summary>

    public class UserSettingsEventArgs : EventArgs
    {
        private Dictionary<string, object> UserSettings;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="userSettings">The user settings</param>
        public UserSettingsEventArgs(Dictionary<string, object> userSettings)
        {
            UserSettings = userSettings;
        }
    }
}
