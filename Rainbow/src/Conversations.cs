/*
 * Holds a locked cache of conversations keyed by conversation id; the REST lookups fill it and the
 * event-pipe handler updates it. A lookup by jid scans the cache by peer jid.
 * GetOrCreateConversationByJidAsync falls back to resolving the jid as a bubble, then as a
 * contact, and POSTs a new conversation of type "room" or "user" for that peer id.
 * UpdateS2SConversationAsync changes the cache before raising the matching event, so handlers
 * already see the new state. Every server URL is built from the current contact id at the time of
 * the call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Rainbow.Enums;
using Rainbow.Events;
using Rainbow.Model;

namespace Rainbow
{
    /// <summary>
    /// The user's conversations: a cache by id filled from the server, the creation of the
    /// conversation with a peer, and the changes the event pipe reports.
    /// </summary>
    public class Conversations
    {
        private readonly ILogger log;
        private readonly Application application;
        private readonly Dictionary<string, Conversation> conversationsById = new Dictionary<string, Conversation>();

        public event EventHandler<ConversationEventArgs> ConversationCreated;

        public event EventHandler<ConversationEventArgs> ConversationUpdated;

        public event EventHandler<ConversationEventArgs> ConversationRemoved;

        internal Conversations(Application application)
        {
            log = LogFactory.CreateLogger<Conversations>(application.LoggerPrefix);
            this.application = application;
        }

        /// <summary>
        /// Rebuilt on every access, so it always uses the current contact id.
        /// </summary>
        private string ConversationsUrl => "api/rainbow/enduser/v1.0/users/" + application.GetContacts().GetCurrentContactId() + "/conversations";

        /// <summary>
        /// Replaces any entry with the same id. It returns its argument so callers can cache and
        /// use a conversation in one expression.
        /// </summary>
        private Conversation AddToCache(Conversation conversation)
        {
            lock (conversationsById)
                conversationsById[conversation.Id] = conversation;
            return conversation;
        }

        /// <summary>
        /// The conversation from the cache; null when unknown.
        /// </summary>
        public Conversation GetConversationByConversationId(string conversationId)
        {
            return Util.GetLockedValue(conversationsById, conversationId);
        }

        /// <summary>
        /// The conversation with the user or the bubble of the jid from the cache; null when
        /// unknown.
        /// </summary>
        internal Conversation GetConversationByJid(string jid)
        {
            // Returns the first match in dictionary order. A null jid matches the first
            // conversation whose Peer or Peer.Jid is null.
            lock (conversationsById)
                foreach (Conversation conversation in conversationsById.Values)
                    if (conversation.Peer?.Jid == jid)
                        return conversation;
            return null;
        }

        public async Task<Conversation> GetConversationFromConversationIdFromCacheFirstAsync(string conversationId)
        {
            if (string.IsNullOrEmpty(conversationId))
                return null;
            Conversation conversation = GetConversationByConversationId(conversationId);
            if (conversation != null)
                return conversation;
            // Only a cache miss reaches the server. A failed request or an unparsable body gives
            // null and nothing is cached.
            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, ConversationsUrl + "/" + conversationId, "GET").ConfigureAwait(false);
            conversation = sdkResult.Success ? Conversation.FromJson(sdkResult.Data, "data") : null;
            return conversation == null ? null : AddToCache(conversation);
        }

        /// <summary>
        /// The conversation with the user or the bubble of the jid, created on the server when
        /// there is none yet.
        /// </summary>
        public async Task<SdkResult<Conversation>> GetOrCreateConversationByJidAsync(string jid)
        {
            Conversation conversation = GetConversationByJid(jid);
            if (conversation != null)
                return new SdkResult<Conversation>(conversation);

            // The jid is tried as a bubble first, and only when no bubble is found (in the cache
            // or on the server) as a contact. The type sent below follows whichever lookup
            // succeeded; for a room's jid, peerId is bubble.Id and the type is "room".
            Bubble bubble = await application.GetBubbles().GetBubbleByJidInCacheFirstAsync(jid);
            string peerId = bubble?.Id ?? (await application.GetContacts().GetContactByJidInCacheFirstAsync(jid))?.Peer.Id;
            // When neither lookup knows the jid, it ends with CONVERSATION_UNKNOWN and no POST is
            // made.
            if (string.IsNullOrEmpty(peerId))
                return new SdkResult<Conversation>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.CONVERSATION_UNKNOWN, jid, "GetOrCreateConversationByJidAsync"));

            string body = UtilJson.ToJson(new Dictionary<string, object> { { "peerId", peerId }, { "type", bubble == null ? "user" : "room" } });
            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, ConversationsUrl, "POST", body).ConfigureAwait(false);
            // The server's failed result is passed on unchanged.
            if (!sdkResult.Success)
                return new SdkResult<Conversation>(sdkResult.Result);
            Conversation created = Conversation.FromJson(sdkResult.Data, "data");
            // A successful response whose "data" does not parse gives PARSING_JSON_TO_OBJECT, and
            // nothing is cached.
            if (created == null)
                return new SdkResult<Conversation>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "Conversation", "GetOrCreateConversationByJidAsync"));
            return new SdkResult<Conversation>(AddToCache(created));
        }

        /// <summary>
        /// A change of the conversation reported by the event pipe: "create", "update" or
        /// "delete".
        /// </summary>
        internal Task UpdateS2SConversationAsync(Conversation conversation, string action)
        {
            log.LogDebug("[UpdateS2SConversation] Action:[{Action}] - Conversation:[{Conversation}]", action, conversation);
            // Any action other than "create" or "delete", including null or unknown text, goes to
            // the default branch: it is cached as an update.
            switch (action)
            {
                case "create":
                    Util.Raise(ConversationCreated, this, new ConversationEventArgs(AddToCache(conversation)));
                    break;
                case "delete":
                    // The entry is removed before the event, so handlers no longer find it in the
                    // cache. The event carries the object that was passed in, not the one that was
                    // cached.
                    lock (conversationsById)
                        conversationsById.Remove(conversation.Id);
                    Util.Raise(ConversationRemoved, this, new ConversationEventArgs(conversation));
                    break;
                default:
                    Util.Raise(ConversationUpdated, this, new ConversationEventArgs(AddToCache(conversation)));
                    break;
            }
            // All the work above is synchronous, so a completed task is returned.
            return Task.CompletedTask;
        }
    }
}
