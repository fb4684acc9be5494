using Rainbow.Model;
using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notification about Data messages (any Message, ChatMessage, that the user has received or sent)
    /// </summary>

    public class MessageEventArgs : EventArgs
    {
        /// <summary>
        /// Id of the related Conversation
        /// </summary>
        public string ConversationId { get; private set; }

        /// <summary>
        /// Jid of the user being contacted (In/Out
        /// </summary>
        public string ContactJid { get; private set; }

        /// <summary>
        /// the Message object
        /// </summary>
        public Message Message { get; private set; }

        /// <summary>
        /// True if the notification has been marked as received through the "other device" - MessageCarbonCopy - xep-0280 mechanism
        /// </summary>
        public bool CarbonCopy { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="conversationId">Conversation Id</param>
        /// <param name="contactJid">Contact Jid</param>
        /// <param name="carbonCopy">Carbon Copy flag</param>
        /// <param name="message">Message object</param>
        public MessageEventArgs(string conversationId, string contactJid, bool carbonCopy, Message message)
        {
            ConversationId = conversationId;
            ContactJid = contactJid;
            CarbonCopy = carbonCopy;
            Message = message;
        }
    }
}
