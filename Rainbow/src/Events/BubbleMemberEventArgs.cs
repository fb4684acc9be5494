using System;

namespace Rainbow.Events
{
    /// <summary>
    /// event args for the Bubble Member Event
    /// </summary>
    public class BubbleMemberEventArgs : EventArgs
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
        /// The jid of the contact to update
        /// </summary>
        public string ContactJid { get; private set; }

        /// <summary>
        /// status of the operation - invited, accepted...
        /// </summary>
        public string Status { get; private set; }

        /// <summary>
        /// the privilege of the member : moderator, user
        /// </summary>
        public string Privilege { get; private set; }

        /// <summary>
        /// Build a BubbleMemberEventArgs object from arguments
        /// </summary>
        /// <param name="bubbleId">The id of the bubble</param>
        /// <param name="bubbleJid">The account id of the bubble</param>
        /// <param name="contactJid">The jid of the contact to update</param>
        /// <param name="status">status of the operation - invited, accepted...</param>
        /// <param name="privilege">the privilege of the member : moderator, user</param>
        public BubbleMemberEventArgs(string bubbleId, string bubbleJid, string contactJid, string status, string privilege)
        {
            BubbleId = bubbleId;
            BubbleJid = bubbleJid;
            ContactJid = contactJid;
            Status = status;
            Privilege = privilege;
        }
    }
}
