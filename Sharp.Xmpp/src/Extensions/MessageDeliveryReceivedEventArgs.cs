/*
 * Immutable event data for one receipt: the constructor stores the message id, which kind of
 * receipt arrived, and its timestamp, none of which can change afterwards.
 */
using System;

namespace Sharp.Xmpp.Extensions
{
    /// <summary>
    /// A delivery receipt for one of our messages.
    /// </summary>
    public class MessageDeliveryReceivedEventArgs : EventArgs
    {
        public string MessageId { get; }
        public ReceiptType ReceiptType { get; }
        public DateTime Timestamp { get; }

        public MessageDeliveryReceivedEventArgs(string messageId, ReceiptType receiptType, DateTime timestamp)
        {
            MessageId = messageId;
            ReceiptType = receiptType;
            Timestamp = timestamp;
        }
    }
}
