using System;

namespace Rainbow.Events
{
    /// <summary>
    /// event args for the Bubble Invitation Event
    /// </summary>
    public class BubbleInvitationEventArgs : EventArgs
    {
        /// <summary>
        /// The id of the related Bubble
        /// </summary>
        public string BubbleId { get; private set; }

        /// <summary>
        /// The jid of the related Bubble
        /// </summary>
        public string BubbleJid { get; private set; }

        /// <summary>
        /// The name of the related Bubble
        /// </summary>
        public string BubbleName { get; private set; }

        /// <summary>
        /// The id of the user with whom the current user is in conversation
        /// </summary>
        public string UserId { get; private set; }

        /// <summary>
        /// The jid of the user with whom the current user is in conversation
        /// </summary>
        public string UserJid { get; private set; }

        /// <summary>
        /// The displayName of the user with whom the current user is in conversation
        /// </summary>
        public string UserDisplayName { get; private set; }

        /// <summary>
        /// Invitation subject
        /// </summary>
        public string Subject { get; private set; }

        /// <summary>
        /// Build a BubbleInvitationEventArgs object from arguments
        /// </summary>
        /// <param name="bubbleId">The id of the related bubble</param>
        /// <param name="bubbleJid">The jid of the related bubble</param>
        /// <param name="bubbleName">The name of the related bubble</param>
        /// <param name="userId">The id of the inviters</param>
        /// <param name="userJid">The jid of the inviters</param>
        /// <param name="userDisplayName">The displayName of the inviters</param>
        /// <param name="subject">The subject of the invitation</param>
        public BubbleInvitationEventArgs(string bubbleId,
            string bubbleJid,
            string bubbleName,
            string userId,
            string userJid,
            string userDisplayName,
            string subject)
        {
            BubbleId = bubbleId;
            BubbleJid = bubbleJid;
            BubbleName = bubbleName;
            UserId = userId;
            UserJid = userJid;
            UserDisplayName = userDisplayName;
            Subject = subject;
        }
    }
}
