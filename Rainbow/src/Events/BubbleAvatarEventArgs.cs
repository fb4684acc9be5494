using System;

namespace Rainbow.Events
{
    /// <summary>
    /// event args for the Bubble Avatar Event
    /// </summary>
    public class BubbleAvatarEventArgs : EventArgs
    {
        /// <summary>
        /// The id of the bubble
        /// </summary>
        public string BubbleId { get; private set; }

        /// <summary>
        /// The account id of the bubble
        /// </summary>
        public string BubbleJid { get; private set; }

        /// <summary>
        /// The status of the operation
        /// </summary>
        public string Status { get; private set; }

        /// <summary>
        /// Build a BubbleAvatarEventArgs object from arguments
        /// </summary>
        /// <param name="bubbleId">The unique identification number of the bubble related to the avatar update</param>
        /// <param name="bubbleJid">The account id of the bubble related to the avatar update</param>
        /// <param name="status">the avatar updated status</param>
        public BubbleAvatarEventArgs(string bubbleId, string bubbleJid, string status)
        {
            BubbleId = bubbleId;
            BubbleJid = bubbleJid;
            Status = status;
        }
    }
}
