using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Rainbow.Events;
using Rainbow.Model;
using Rainbow.Private;
using Sharp.Xmpp.Extensions;
using ReceiptType = Rainbow.Model.ReceiptType;
using JidEventArgs = Rainbow.Events.JidEventArgs;

namespace Rainbow
{
    /// <summary>
    /// Instant messages as the event pipe reports them: messages received (once each), receipts,
    /// all read / all deleted, typing, and the results of the archive queries, raised as events.
    /// </summary>
    public class InstantMessaging
    {
        private const int MAX_MESSAGE_IDS = 1000;

        private readonly ILogger log;
        private readonly Application application;
        private readonly Dictionary<string, MessagesPool> messagesPoolsByMamQueryId = new Dictionary<string, MessagesPool>();
        // Ids of the messages received lately, oldest first: a message received twice (the
        // same message for two resources) is raised once.
        private readonly Queue<string> receivedMessageIds = new Queue<string>();

        public event EventHandler<MessageEventArgs> MessageReceived;

        public event EventHandler<ReceiptReceivedEventArgs> ReceiptReceived;

        public event EventHandler<JidEventArgs> MessagesAllRead;

        public event EventHandler<JidEventArgs> MessagesAllDeleted;

        public event EventHandler<UserTypingEventArgs> UserTypingChanged;

        public event EventHandler<MessageArchiveManagementResultEventArgs> MessagesArchiveRetrieved;

        internal InstantMessaging(Application application)
        {
            log = LogFactory.CreateLogger<InstantMessaging>(application.LoggerPrefix);
            this.application = application;
        }

        internal MessagesPool GetMessagesPoolByMamQueryId(string queryId)
        {
            return Util.GetLockedValue(messagesPoolsByMamQueryId, queryId);
        }

        /// <summary>
        /// The message, or null when a message with its id was already received.
        /// </summary>
        internal Task<Message> CheckMessageAsync(Message message)
        {
            if (message == null || string.IsNullOrEmpty(message.Id))
                return Task.FromResult(message);
            lock (receivedMessageIds)
            {
                if (receivedMessageIds.Contains(message.Id))
                {
                    log.LogDebug("[CheckMessage] Already received:[{Id}]", message.Id);
                    return Task.FromResult<Message>(null);
                }
                receivedMessageIds.Enqueue(message.Id);
                if (receivedMessageIds.Count > MAX_MESSAGE_IDS)
                    receivedMessageIds.Dequeue();
            }
            return Task.FromResult(message);
        }

        /// <summary>
        /// A message received, or sent by the user from another resource (carbon copy).
        /// </summary>
        internal void S2SMessageReceived(Message message, bool carbonCopy)
        {
            string peerJid = !string.IsNullOrEmpty(message.InBubbleJid) ? message.InBubbleJid : carbonCopy ? message.ToJid : message.FromJid;
            string conversationId = application.GetConversations().GetConversationByJid(peerJid)?.Id ?? "";
            Util.Raise(MessageReceived, this, new MessageEventArgs(conversationId, message.FromJid, carbonCopy, message));
        }

        internal void S2SMessageDeliveryReceived(object sender, MessageDeliveryReceivedEventArgs e)
        {
            ReceiptType receiptType = e.ReceiptType switch
            {
                Sharp.Xmpp.Extensions.ReceiptType.ServerReceived => ReceiptType.ServerReceived,
                Sharp.Xmpp.Extensions.ReceiptType.PeerReceived => ReceiptType.ClientReceived,
                _ => ReceiptType.ClientRead
            };
            Util.Raise(ReceiptReceived, this, new ReceiptReceivedEventArgs("", e.MessageId, receiptType));
        }

        internal void S2SMessagesAllRead(string jid)
        {
            Util.Raise(MessagesAllRead, this, new JidEventArgs(jid));
        }

        internal void S2SMessagesAllDeleted(string jid)
        {
            Util.Raise(MessagesAllDeleted, this, new JidEventArgs(jid));
        }

        internal void S2SChatStateChanged(Conversation conversation, Contact contact, bool isTyping)
        {
            Util.Raise(UserTypingChanged, this, new UserTypingEventArgs(conversation.Id, contact.Peer.Jid, isTyping));
        }

        /// <summary>
        /// The end of an archive query: its pool learns the paging cursors, and the query is
        /// forgotten.
        /// </summary>
        internal void S2SMessageArchiveManagementResult(object sender, MessageArchiveManagementResultEventArgs e)
        {
            MessagesPool pool;
            lock (messagesPoolsByMamQueryId)
            {
                if (messagesPoolsByMamQueryId.Remove(e.QueryId, out pool))
                    pool.SetMamQueryResult(e.Count, e.First, e.Last, false);
            }
            Util.Raise(MessagesArchiveRetrieved, this, e);
        }
    }
}
