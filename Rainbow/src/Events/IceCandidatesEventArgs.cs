using Rainbow.Model.Jingle;
using System;
using System.Collections.Generic;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies when a ice candidate arrive for a call id
    /// </summary>
    public class IceCandidatesEventArgs : EventArgs
    {
        /// <summary>
        /// The conversation Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The ice candidates list recevied for the call
        /// </summary>
        public List<IceCandidate> IceCandidates { get; set; }

        public IceCandidatesEventArgs(string id, List<IceCandidate> iceCandidates)
        {
            Id = id;
            IceCandidates = iceCandidates;
        }
    }
}
