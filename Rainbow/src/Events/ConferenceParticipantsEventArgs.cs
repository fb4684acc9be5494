using Rainbow.Model;
using System;
using Participant = Rainbow.Model.ConferenceParticipant;
using System.Collections.Generic;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies about a conference participants update
    /// </summary>

    public class ConferenceParticipantsEventArgs : EventArgs
    {
        /// <summary>
        /// The related Conference Id
        /// </summary>
        public string ConferenceId { get; private set; }

        /// <summary>
        /// The participants of the conference
        /// </summary>
        public Dictionary<string, Participant> Participants { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="conferenceId">The related Conference Id being updated</param>
        /// <param name="participants">The conference's participants</param>
        public ConferenceParticipantsEventArgs(string conferenceId, Dictionary<string, Participant> participants)
        {
            ConferenceId = conferenceId;
            Participants = participants;
        }
    }
}
