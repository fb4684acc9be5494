using Rainbow.Model;
using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notification about Receipt Received received fot the user connected on Rainbow.
    /// </summary>

    public class ReceiptReceivedEventArgs : EventArgs
    {

        /// <summary>
        /// the identifier of the conversation
        /// </summary>
        public string ConversationId { get; private set; }

        /// <summary>
        /// Id of the related message
        /// </summary>
        public string MessageId { get; private set; }

        /// <summary>
        /// The type of Receipt Received - read, received from Server, received from Client 
        /// </summary>
        public ReceiptType ReceiptType { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="conversationId">Id of the related Conversation</param>
        /// <param name="messageId">Id of the related message</param>
        /// <param name="receiptType">The type of Receipt Received - read, received from Server, received from Client</param>
        public ReceiptReceivedEventArgs(string conversationId, string messageId, ReceiptType receiptType)
        {
            ConversationId = conversationId;
            MessageId = messageId;
            ReceiptType = receiptType;
        }
    }
}
