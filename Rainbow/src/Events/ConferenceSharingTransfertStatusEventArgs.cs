using Rainbow.Model;
using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies about conference ConferenceSharingTranfert.
    /// </summary>

    public class ConferenceSharingTransfertStatusEventArgs : EventArgs
    {
        /// <summary>
        /// The Conference account id
        /// </summary>
        public string ConferenceId { get; private set; }

        /// <summary>
        /// If given the jid of the user who has shared its screen
        /// </summary>
        public string FromJid { get; private set; }

        /// <summary>
        /// If given the resource of the user who has shared its screen
        /// </summary>
        public string FromResource { get; private set; }

        /// <summary>
        /// the ConferenceSharingTranfert object
        /// </summary>
        public ConferenceSharingTranfertStatus ConferenceSharingTranfertStatus { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="conferenceId">The Conference account id</param>
        /// <param name="fromJid">The jid of the user who has shared its screen</param>
        /// <param name="fromResource">The resource of the user who has shared its screen</param>
        /// <param name="conferenceSharingTranfertStatus">the ConferenceSharingTranfert object</param>
        public ConferenceSharingTransfertStatusEventArgs(string conferenceId, string fromJid, string fromResource, ConferenceSharingTranfertStatus conferenceSharingTranfertStatus)
        {
            ConferenceId = conferenceId;
            FromJid = fromJid;
            FromResource = fromResource;
            ConferenceSharingTranfertStatus = conferenceSharingTranfertStatus;
        }
    }
}
