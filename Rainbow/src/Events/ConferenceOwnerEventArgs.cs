using Rainbow.Model;
using System;
using Participant = Rainbow.Model.ConferenceParticipant;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies about conference's owner update
    /// </summary>

    public class ConferenceOwnerEventArgs : EventArgs
    {
        /// <summary>
        /// The related Conference Id
        /// </summary>
        public string ConferenceId { get; private set; }

        /// <summary>
        /// The owner of the conference
        /// </summary>
        public Participant Owner { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="conferenceId">The related Conference Id being updated</param>
        /// <param name="owner">The conference's owner</param>
        public ConferenceOwnerEventArgs(string conferenceId, Participant owner)
        {
            ConferenceId = conferenceId;
            Owner = owner;
        }
    }
}
