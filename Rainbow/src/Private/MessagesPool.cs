/*
 * Caches the messages of one conversation in one list, and tracks paging for archive (MAM)
 * queries. Every method that reads or changes the list does so under one lock. AddMessage inserts
 * through InsertSorted, drops duplicates and swaps in replacement messages. QueryNbAdded counts
 * net additions since the last reset, so GetLastMessagesListFound can return only the tail those
 * additions produced. A query runs as InitMamQuery, which refuses to start while the countdown is
 * above zero and returns the stored ItemFirst cursor. SetMamQueryResult then stores the next
 * cursor and signals the countdown.
 */
using Microsoft.Extensions.Logging;
using Rainbow.Enums;
using Rainbow.Events;
using Rainbow.Model;
using Rainbow.SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Web;
using System.Xml.Linq;

namespace Rainbow.Private
{
    /// <summary>
    /// Per-conversation message cache kept in date order, with paging state for archive queries.
    /// All list access goes through lockDictionnary.
    /// </summary>
    internal class MessagesPool
    {
        #region Private attributes


        private readonly Microsoft.Extensions.Logging.ILogger log;
        #endregion Private attributes

        #region Public attributes
        public string ConversationId { get; private set; }
        public string ConversationJid { get; private set; }
        public string MessageIdToFound { get; set; }

        /// <summary>
        /// Starts true, and within this class it becomes false only when SetMamQueryResult receives
        /// a page with both cursors empty.
        /// </summary>
        public bool OlderMessagesArchivedAvailable { get; internal set; }
        #endregion Public attributes

        #region Private constructor

        // The list can be very long ...
        private List<Message> messagesListOrderByDate; // ORDER BY DATE

        /// <summary>
        /// Every method that reads or changes messagesListOrderByDate locks on this object.
        /// </summary>
        private readonly object lockDictionnary = new object();

        /// <summary>
        /// Net count of messages AddMessage has added since the last ResetMamQuery; re-adding an
        /// existing id removes one and inserts one, so the count is unchanged (reset, add A gives
        /// 1, add A again gives 0 then 1).
        /// </summary>
        private int QueryNbAdded;
        /// <summary>
        /// Paging cursor from the last archive result; when empty, InitMamQuery returns null
        /// instead of a cursor.
        /// </summary>
        private string ItemFirst = "";
        private string currentContactJid;

        /// <summary>
        /// Created by InitMamQuery with a count of two; while its count is above zero a query
        /// counts as in progress.
        /// </summary>
        internal AsyncCountdownEvent asyncCountdownEvent;

        #endregion Private constructor

        #region Public methods
        internal MessagesPool(string conversationId, string conversationJid, string currentContactJid, string loggerPrefix)
        {
            log = LogFactory.CreateLogger<MessagesPool>(loggerPrefix);

            ConversationId = conversationId;
            ConversationJid = conversationJid;
            this.currentContactJid = currentContactJid;

            messagesListOrderByDate = new List<Message>();

            // The countdown is still null here, so the reset always runs and QueryNbAdded starts
            // at zero.
            ResetMamQuery();
            OlderMessagesArchivedAvailable = true;
        }

        internal void DeleteAllMessages()
        {
            lock (lockDictionnary)
            {
                messagesListOrderByDate.Clear();
                // The cursor is cleared with the messages, so the next InitMamQuery returns null
                // rather than the old cursor.
                ItemFirst = "";
            }
        }

        #endregion Public methods

        #region Destructor
        ~MessagesPool()
        {
            asyncCountdownEvent = null;

            DeleteAllMessages();
        }
        #endregion Destructor

        #region Public methods
        internal List<Message> GetListFromCache()
        {
            List<Message> result;
            lock (lockDictionnary)

                result = new List<Message>(messagesListOrderByDate);

            return result;
        }



        #endregion Public methods

        #region Internal methods

        internal List<Message> GetLastMessagesListFound()
        {
            int indexStart;
            int count;
            List<Message> listResult = new List<Message>();

            lock (lockDictionnary)
            {
                count = messagesListOrderByDate.Count;

                // Returns the last QueryNbAdded entries, e.g. 10 messages with QueryNbAdded 3
                // gives indices 7, 8 and 9; when QueryNbAdded exceeds the count, the result is
                // empty rather than the whole list.
                if (count >= QueryNbAdded)
                {
                    indexStart = count - QueryNbAdded;
                    if (indexStart < 0)
                        indexStart = 0;

                    for (int index = indexStart; index < count; index++)
                        listResult.Add(messagesListOrderByDate[index]);
                }
            }
            return listResult;
        }

        internal void SetAllMessagesToClientRead()
        {
            lock (lockDictionnary)
            {
                messagesListOrderByDate.ForEach(m => { m.Receipt = MessageReceiptType.ClientRead; });
            }
        }

        internal Message GetLastMessageSent()
        {
            lock (lockDictionnary)
            {
                // Find scans from the start of the list and returns the first message whose sender
                // is the current contact, or null when there is none.
                return messagesListOrderByDate.Find(m => (m.FromJid == currentContactJid));
            }
        }

        /// <summary>
        /// Get the last locally in the conversation (no follow of conversations)
        /// </summary>
        /// <returns></returns>
        internal Message GetLastMessage()
        {
            // Returns null when the pool is empty.
            lock (lockDictionnary)
            {
                return messagesListOrderByDate.FirstOrDefault();
            }
        }

        internal Message GetMessageById(string messageId)
        {
            lock (lockDictionnary)
            {
                return messagesListOrderByDate.Find(m => (m.Id == messageId));
            }
        }

        internal Message UpdateReceiptTypeForMessageId(string messageId, MessageReceiptType receiptType, DateTime dateTime)
        {
            lock (lockDictionnary)
            {
                Message message = messagesListOrderByDate.FirstOrDefault(m => (m.Id == messageId));

                if (message != null)
                {
                    message.Receipt = receiptType;

                    // Only a Sent receipt with a real date (not DateTime.MinValue) changes the
                    // date, stored as UTC; the message keeps its place in the list even if the new
                    // date would sort it elsewhere.
                    if ((receiptType == MessageReceiptType.Sent) && (dateTime != DateTime.MinValue))
                        message.Date = dateTime.ToUniversalTime();
                    return message;
                }
            }
            // Reached when no message has the given id.
            return null;
        }

        internal bool MamQueryInProgress()
        {
            // A null countdown means no query was ever started.
            if (asyncCountdownEvent == null)
                return false;
            return (asyncCountdownEvent.CurrentCount != 0);
        }

        internal void ResetMamQuery()
        {
            // While a query is running the counter is left alone, keeping the count that query is
            // building up.
            if (MamQueryInProgress())
            {
                return;
            }
            QueryNbAdded = 0;
        }

        internal string InitMamQuery(int nbMessages)
        {
            if (MamQueryInProgress())
                return null; // Not possible to start a new request

            // No query is in progress at this point, so this always zeroes QueryNbAdded before the
            // new countdown exists.
            ResetMamQuery();

            // Two signals end the query: SetMamQueryResult gives one per call and a second when
            // the page has no cursors.
            asyncCountdownEvent = new AsyncCountdownEvent(2);

            if (!string.IsNullOrEmpty(ItemFirst))
                return ItemFirst;
            else
                return null;
        }

        /// <summary>
        /// Requires a prior InitMamQuery, since asyncCountdownEvent is dereferenced without a null
        /// check; mamFirst is stored as the next cursor even when null or empty.
        /// </summary>
        internal void SetMamQueryResult(int count, string mamFirst, string mamLast, bool mamQueryInProgress)
        {
            ItemFirst = mamFirst;

            if (asyncCountdownEvent.CurrentCount > 0)
                asyncCountdownEvent.Signal();


            // Both cursors empty is treated as the end of the archive: older messages are marked
            // unavailable and the countdown is driven to zero, e.g. 2 to 1 above, then 1 to 0
            // here.
            if ((string.IsNullOrEmpty(mamFirst)) && (string.IsNullOrEmpty(mamLast)))
            {
                OlderMessagesArchivedAvailable = false;
                if (asyncCountdownEvent.CurrentCount > 0)
                    asyncCountdownEvent.Signal();
            }
        }

        internal void AddMessage(Message message)
        {
            lock (lockDictionnary)
            {
                string id = message.Id;

                if (string.IsNullOrEmpty(id))
                {
                    // The generated id is only used for the lookup and log below and is not
                    // written back to the message, so such a message will not match an existing
                    // entry and is inserted as new.
                    id = Util.GetGUID();
                    log.LogDebug("[AddMessageToIndex] Pb to add 'easily' a message - a new id must be generated:[{0}]", id);
                }

                Message message_temp = messagesListOrderByDate.Find(m => (m.Id == id));
                // A plain duplicate is removed here and reinserted by the code below, so
                // QueryNbAdded goes down one and back up one.
                if ((message.ReplaceId == null) && (message_temp != null))
                {
                    log.LogDebug("[AddMessageToIndex] Message already in the pool - id:[{0}]", id);
                    messagesListOrderByDate.Remove(message_temp);
                    QueryNbAdded--;
                }
                // The lookup uses the new message's own Id, not ReplaceId; a replacement with no
                // match falls through and is counted as a new message.
                if ((message.ReplaceId != null) && (message_temp != null))
                {
                    // Keep the date of the previous message so the history stays in chronological order (even if the replace message was added later in the pool)
                    message.Date = message_temp.Date;
                    messagesListOrderByDate.Remove(message_temp);
                    messagesListOrderByDate.InsertSorted(message);
                    log.LogDebug("[AddMessageToIndex] Change previous message:[{0}] since it's a 'replace' message.", message.Id);
                    return;
                }

                messagesListOrderByDate.InsertSorted(message);
                QueryNbAdded++;
            }
        }

        #endregion Internal methods
    }

}
