using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notification about a contact being typing to 
    /// </summary>

    public class UserTypingEventArgs : EventArgs
    {
        /// <summary>
        /// The jid of the contact being typing to the user
        /// </summary>
        public string ContactJid { get; private set; }

        /// <summary>
        /// The Id of the Conversation
        /// </summary>
        public string ConversationId { get; private set; }

        /// <summary>
        /// Is the contact typing or not
        /// </summary>
        public bool IsTyping { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="conversationId">The Id of the Conversation</param>
        /// <param name="contactJid">The jid of the contact being typing to the user</param>
        /// <param name="isTyping">Is the contact typing or not</param>
        public UserTypingEventArgs(string conversationId, string contactJid, bool isTyping)
        {
            ConversationId = conversationId;
            ContactJid = contactJid;
            IsTyping = isTyping;
        }
    }
}
