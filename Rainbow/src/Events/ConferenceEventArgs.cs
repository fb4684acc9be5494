using Rainbow.Model;
using System;
using Conference = Rainbow.Model.ConferenceDetails;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies about any Conference update
    /// </summary>

    public class ConferenceEventArgs : EventArgs
    {
        /// <summary>
        /// The related Conference object being updated
        /// </summary>
        public Conference Conference { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="conference">The related Conference object</param>
        public ConferenceEventArgs(Conference conference)
        {
            Conference = conference;
        }
    }
}
