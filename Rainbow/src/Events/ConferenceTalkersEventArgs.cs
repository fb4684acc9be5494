using Rainbow.Model;
using System;
using Talker = Rainbow.Model.ConferenceTalkerParticipant;
using System.Collections.Generic;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies about a conference telephony participants update
    /// </summary>

    public class ConferenceTalkersEventArgs : EventArgs
    {
        /// <summary>
        /// The related Conference Id
        /// </summary>
        public string ConferenceId { get; private set; }

        /// <summary>
        /// The talkers of the conference
        /// </summary>
        public Dictionary<string, Talker> Talkers { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="conferenceId">The related Conference Id being updated</param>
        /// <param name="talkers">The conference's telephony participants</param>
        public ConferenceTalkersEventArgs(string conferenceId, Dictionary<string, Talker> talkers)
        {
            ConferenceId = conferenceId;
            Talkers = talkers;
        }
    }
}
