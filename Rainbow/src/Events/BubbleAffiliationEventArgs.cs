using System;

namespace Rainbow.Events
{
    /// <summary>
    /// event args for the Bubble Affiliation Event
    /// </summary>
    public class BubbleAffiliationEventArgs : EventArgs
    {
        /// <summary>
        /// The account id of the bubble
        /// </summary>
        public string BubbleJid { get; private set; }

        /// <summary>
        /// flag indicates if the user has joined the bubble
        /// </summary>
        public bool HasJoined { get; private set; }

        public bool CanRetryJoinRoom { get; private set; }

        /// <summary>
        /// Build a BubbleAffiliationEventArgs object from arguments
        /// </summary>
        /// <param name="bubbleJid">The account id of the bubble related to the affiliation update</param>
        /// <param name="hasJoined">flag indicates if the user has joined the bubble</param>
        /// <param name="canRetryJoinRoom">flag indicates if the join room0 succeed or if it can retry</param>
        public BubbleAffiliationEventArgs(string bubbleJid, bool hasJoined, bool canRetryJoinRoom)
        {
            BubbleJid = bubbleJid;
            HasJoined = hasJoined;
            CanRetryJoinRoom = canRetryJoinRoom;
        }
    }
}
