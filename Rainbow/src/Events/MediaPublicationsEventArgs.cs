using System;
using System.Collections.Generic;
using Rainbow.Model;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies about conference Media publications for all video media
    /// </summary>

    public class MediaPublicationsEventArgs : EventArgs
    {
        /// <summary>
        /// The related Conference account id
        /// </summary>
        public string ConferenceId { get; private set; }

        /// <summary>
        /// The MediaPublications actives update list
        /// </summary>
        public List<MediaPublication> MediaPublications { get; private set; }

        /// <summary>
        /// The MediaPublications added since last update
        /// </summary>
        public List<MediaPublication> MediaPublicationsAdded { get; set; }

        /// <summary>
        /// The MediaPublications removed since last update
        /// </summary>
        public List<MediaPublication> MediaPublicationsRemoved { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="conferenceId">The related Conference account id</param>
        /// <param name="mediaPublications">The MediaPublications list update</param>
        public MediaPublicationsEventArgs(string conferenceId, List<MediaPublication> mediaPublications)
        {
            ConferenceId = conferenceId;
            MediaPublications = new List<MediaPublication>(mediaPublications);
            MediaPublicationsAdded = MediaPublications;
            MediaPublicationsRemoved = null;
        }
    }
}
