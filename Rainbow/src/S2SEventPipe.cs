/*
 * Receives server-to-server HTTP callbacks for one or more connected applications and turns each
 * one into an update on that application's contacts, conversations, instant messaging, bubbles or
 * invitations. Before a callback can be routed, two things must be stored under the application's
 * clientUID. SetS2SCallbackUrl stores the application and the path of its callback URL.
 * CreateConnectionAsync stores the current contact id and opens the S2S connection.
 * ParseCallbackContentAsync then reads the userId from the JSON body, finds the clientUID whose
 * contact id matches it, strips that application's callback path from the requested path and hands
 * the rest to one Parse...Callback method. Message parsing is shared with archive retrieval, which
 * fills a registered messages pool and raises a completion event with paging tokens taken from the
 * response links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Extensions.Logging;
using Rainbow.Enums;
using Rainbow.Model;
using Rainbow.Private;
using Rainbow.SimpleJSON;
using Sharp.Xmpp.Core;
using Sharp.Xmpp.Extensions;
using Sharp.Xmpp.Im;
using Message = Rainbow.Model.Message;
using ReceiptType = Sharp.Xmpp.Extensions.ReceiptType;

namespace Rainbow
{
    /// <summary>
    /// Singleton class that will center all S2S callbacks received
    /// It can manage callbacks coming from different Application
    /// This is a singleton as we want to make sure that only one process receive S2S callbacks.
    /// Only one system can use S2S callback when sending one clientuid (if no, the last one connected will receive all callbacks and the first one never)
    /// </summary>
    public class S2SEventPipe
    {
        /// <summary>
        /// Created on the first read of Instance. The constructor is private, so this is the single
        /// object that holds every application's routing maps.
        /// </summary>
        static S2SEventPipe _instance;

        /// <summary>
        /// Logger created in the constructor. It is used for messages logged before any Application
        /// has been resolved; once one is found, messages go to application.log.
        /// </summary>
        readonly ILogger log;

        /// <summary>
        /// S2S connection returned by the S2S client, keyed by clientUID. It is set when creation
        /// succeeds and removed when creation fails.
        /// </summary>
        readonly Dictionary<String, S2SConnection> s2sConnectionsByClientUID;
        /// <summary>
        /// Application registered by SetS2SCallbackUrl, keyed by clientUID. It is read once a
        /// callback's userId has been matched to a clientUID.
        /// </summary>
        readonly Dictionary<String, Application> applicationsByClientUID;
        /// <summary>
        /// Path part of each application's callback URL, with no trailing slash, keyed by
        /// clientUID. It is removed from the requested path before routing, so only a route suffix
        /// such as /presence remains.
        /// </summary>
        readonly Dictionary<String, String> callbackUrlsByClientUID;
        /// <summary>
        /// Current contact id of each application, keyed by clientUID. The incoming userId is
        /// matched against these values, so a callback is handled only after CreateConnectionAsync
        /// has run for an application whose contact id equals it.
        /// </summary>
        readonly Dictionary<String, String> contactIdsByClientUID;

        /// <summary>
        /// Singleton instance for S2S callbacks
        /// </summary>
        public static S2SEventPipe Instance
        {
            get
            {
                // The first read creates the instance, and every later read returns that same
                // object.
                if (_instance == null)
                {
                    _instance = new S2SEventPipe();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Received by the route "/{AdministratorRelativePath}/{ApplicationRelativePath}/{Route}"
        /// Parse a HttpRequest to create a S2SNotificationEventArgs object with all info
        /// </summary>
        /// <param name="httpVerb">Get, Post,...</param>
        /// <param name="requestedPath">path</param>
        /// <param name="content">body of the request</param>
        /// <returns>True if it can manage this request</returns>
        public async Task<bool> ParseCallbackContentAsync(String httpVerb, String requestedPath, String content)
        {
            // Only POST is handled, and this is the one path that returns false; a false result
            // means the request was refused, not that handling failed. The verb is compared after
            // ToUpper, so 'post' is accepted as well.
            if (httpVerb.ToUpper() != "POST")
            {
                log.LogWarning("[ParseCallbackContent] Don't manage this request - Invalid HttpVerb - HttpVerb:[{HttpVerb}] - Path:[{RequestedPath}]", httpVerb, requestedPath);
                return false;
            }

            var jsonElement = JSON.Parse(content);
            if (jsonElement == null)
            {
                log.LogWarning("[ParseCallbackContent] Cannot parse content as valid JSON: [{Content}]", content);
                // From here on every outcome returns true, errors included, so the caller treats
                // the request as taken even when nothing was updated.
                return true;
            }

            String userId = jsonElement.AsString("userId", "");

            // Check if this callback can be managed in this running process
            String errorStr = CheckUserId(userId);
            // CheckUserId returns an empty string on success; any text means that no registered
            // application has this contact id, and the request is logged and dropped.
            if (errorStr != "")
            {
                log.LogWarning("[ParseCallbackContent] Don't manage this request - [{Message}] - Content:[{Content}]", errorStr, content);
                return true;
            }

            (Application? application, String? callbackUrl) = GetApplicationAndCallbackUrlByUserId(userId);
            // The application can be null when CreateConnectionAsync stored a contact id but
            // SetS2SCallbackUrl never registered an application for that clientUID.
            if (application == null)
            {
                log.LogWarning("[ParseCallbackContent] Cannot get Application object using UserId:[{userId}] - Content:[{Content}]", userId, content);
                return true;
            }

            if (callbackUrl == null)
            {
                application.log.LogWarning("[ParseCallbackContent] Cannot get CallbackUrl object using UserId:[{userId}] - Content:[{Content}]", userId, content);
                return true;
            }

            // Example: with a stored path of /api/rainbow/SystemId/ApplicationId, a request to
            // /api/rainbow/SystemId/ApplicationId/presence becomes /presence. An empty stored
            // path, from a callback URL with no path, leaves the request path unchanged. Replace
            // removes every occurrence of the stored path, not only a leading one.
            if (callbackUrl.Length > 0)
            {
                requestedPath = requestedPath.Replace(callbackUrl, "");
            }

            application.log.LogDebug("[ParseCallbackContent] For UserID:[{UserId}] - {Content}", userId, content);

            // Stays null when the path matches no case. The bare /telephony/rvcp and
            // /telephony/pcg routes also leave it null, so they are logged as not managed, just
            // like unknown paths.
            bool? result = null;

            // The match is an exact string comparison on the stripped path, so a trailing slash or
            // a query string falls through to the not-managed branch.
            switch (requestedPath)
            {
                case "/connection":
                    result = ParseConnectionCallback(application, content);
                    break;
                case "/presence":
                    result = ParsePresenceCallback(application, content);
                    break;
                // The rvcp and pcg telephony presence routes share one parser, and the string tag
                // tells the parser which route it came from.
                case "/telephony/rvcp/presence":
                    result = ParseTelephonyPresenceCallBack(application, content, "rvcp");
                    break;
                case "/telephony/pcg/presence":
                    result = ParseTelephonyPresenceCallBack(application, content, "pcg");
                    break;
                case "/chat-state":
                    result = await ParseChatStateCallbackAsync(application, content);
                    break;
                case "/receipt":
                    result = ParseReceitpCallback(application, content);
                    break;
                case "/all-receipt":
                    result = ParseAllReceitpCallback(application, content);
                    break;
                case "/all-deleted":
                    result = await ParseAllDeletedCallbackAsync(application, content);
                    break;
                case "/conversation":
                    result = await ParseConversationCallbackAsync(application, content);
                    break;
                case "/room-invite":
                    result = await ParseBubbleInviteCallbackAsync(application, content);
                    break;
                case "/room-member":
                    result = await ParseBubbleMemberCallbackAsync(application, content);
                    break;
                case "/room-state":
                    result = await ParseBubbleStateCallbackAsync(application, content);
                    break;
                case "/message":
                    result = await ParseMessageCallbackAsync(application, content);
                    break;
                case "/user":
                    result = ParseUserCallback(application, content);
                    break;
                case "/error":
                    result = ParseErrorCallback(application, content);
                    break;
                case "/telephony/rvcp":
                case "/telephony/pcg":
                    break;
            }

            // Null means no handler exists for the route, and false means the handler rejected the
            // body. Both cases are only logged, and the request is still reported as handled.
            if (result == null)
            {
                application.log.LogWarning("[ParseCallbackContent] NOT MANAGED - Path:{RequestedPath} - Content:[{Content}]", requestedPath, content);
                return true;
            }
            else if (result == false)
            {
                application.log.LogWarning("[ParseCallbackContent] NOT MANAGED CORRECTLY: {Content}", content);
                return true;
            }

            return true;
        }

        /// <summary>
        /// Callback Url is the URl provided by the Application to receive all S2S callbacks. Use it to connect correctly the Application, its userId and this callback
        /// </summary>
        internal void SetS2SCallbackUrl(Application application, String callbackUrl)
        {
            // A null or empty URL leaves every map untouched and does not configure the S2S
            // client.
            if (!String.IsNullOrEmpty(callbackUrl))
            {
                // The trimmed URL is the one given to the S2S client. The path is trimmed again on
                // the next lines, so stripping it from a request path leaves a suffix that starts
                // with '/', for example /presence.
                callbackUrl = callbackUrl.TrimEnd('/');
                // new Uri throws UriFormatException for a relative or malformed URL, before any
                // map has been changed.
                var uri = new Uri(callbackUrl);
                String pathUrl = uri.AbsolutePath.TrimEnd('/'); // /api/rainbow/SystemId/ApplicationId

                // we need to store app and callback URL to be able to parse request
                applicationsByClientUID[application.clientUID] = application;
                // Stored together with the application above, so both lookups for a clientUID
                // succeed together.
                callbackUrlsByClientUID[application.clientUID] = pathUrl;

                // The full URL, including scheme and host, goes to the S2S client; only the path
                // is kept here for routing.
                application.GetS2SClient().SetS2SCallbackUrl(callbackUrl);
                application.log.LogInformation("[SetS2SCallbackUrl] CallbackURL set [{CallbackUrl}] - ClientUID:[{ClientUID}]", callbackUrl, application.clientUID);
            }
        }

        /// <param name="application">Application Object connected currently to Rainbow. The method  returns false if no application has this clientuid </param>
        /// <returns>success:true - failure: "message of the error"</returns>
        internal async Task<SdkResult<bool>> CreateConnectionAsync(Application application)
        {
            // Save the contact Id <-> clientUID mapping for debugging logs
            contactIdsByClientUID[application.clientUID] = application.GetContacts().GetCurrentContactId();

            // The contact id mapping above was written before this call and stays in place even if
            // creation fails, so callbacks for this user can still be routed.
            SdkResult<S2SConnection> resultS2SConnectionCreation = await application.GetS2SClient().CreateConnectionAsync();
            if (resultS2SConnectionCreation.Success)
            {
                // Replaces any connection stored earlier for the same clientUID.
                s2sConnectionsByClientUID[application.clientUID] = resultS2SConnectionCreation.Data;

                application.log.LogInformation("[CreateConnectionAsync] S2SConnection created: [{S2SConnection}] - ClientUID:[{ClientUID}]", resultS2SConnectionCreation.Data, application.clientUID);
                return new SdkResult<bool>(true);
            }

            application.log.LogInformation("[CreateConnectionAsync] S2SConnection not created: [{SDKError}] - ClientUID:[{ClientUID}]", resultS2SConnectionCreation.Result, application.clientUID);
            // On failure, any entry for this clientUID is dropped, and the SDK error from the
            // creation result is passed back to the caller.
            s2sConnectionsByClientUID.Remove(application.clientUID);

            return new SdkResult<bool>(resultS2SConnectionCreation.Result);
        }

        private S2SEventPipe()
        {
            // Runs once, from the Instance getter. All four maps start empty, so nothing is routed
            // until an application registers.
            log = LogFactory.CreateS2SLogger();
            log.LogInformation("[S2SEventPipe] Instance created");

            s2sConnectionsByClientUID = new Dictionary<String, S2SConnection>();
            applicationsByClientUID = new Dictionary<String, Application>();
            callbackUrlsByClientUID = new Dictionary<String, String>();
            contactIdsByClientUID = new Dictionary<string, string>();
        }

        // Check if there is a connection for thie userid
        // return error message otherwise return ""
        private String CheckUserId(String userId)
        {
            String errorString = "";

            // A linear scan over every stored contact id. If two clientUIDs share the same id,
            // both pass here, and GetApplicationAndCallbackUrlByUserId resolves them by taking the
            // first match.
            if (!contactIdsByClientUID.Values.ToList().Contains(userId))
            {
                errorString += "No connection with this UserId:[" + userId + "]";
            }

            return errorString;
        }

        /// <summary>
        /// Looks up the clientUID from the contact id, then the application and its stored callback
        /// path. Both results are null when no clientUID matches.
        /// </summary>
        private (Application? application, String? callbackUrl) GetApplicationAndCallbackUrlByUserId(String userId)
        {
            // When no value matches, FirstOrDefault on KeyValuePair returns a default pair whose
            // Key is null, and the null check below relies on that. When several clientUIDs share
            // the userId, the first one enumerated wins.
            String? clientUID = (from o in contactIdsByClientUID where o.Value == userId select o).FirstOrDefault().Key;

            Application? application = null;
            String? callbackUrl = null;

            if (clientUID != null)
            {
                applicationsByClientUID.TryGetValue(clientUID, out application);
                callbackUrlsByClientUID.TryGetValue(clientUID, out callbackUrl);
            }
            return (application, callbackUrl);
        }

        /// <summary>
        /// Reads connection.state and marks the S2S client connected only for 'ready'; any other
        /// non-empty state, for example 'failed', marks it not connected. A missing body,
        /// connection object or state returns false and leaves the client state unchanged.
        /// </summary>
        private bool ParseConnectionCallback(Application application, string content)
        {
            var jsonElement = JSON.Parse(content);
            if (jsonElement == null)
            {
                return false;
            }

            var connectionElement = jsonElement["connection"];
            if (connectionElement == null)
            {
                return false;
            }

            String state = connectionElement.AsString("state", "");
            if (string.IsNullOrEmpty(state))
            {
                return false;
            }

            application.GetS2SClient().SetConnectionState(state == "ready");

            return true;
        }

        /// <summary>
        /// Handles telephony presence for a contact. The route tag must be rvcp or pcg, the 'from'
        /// user must be a known contact, and the state must be busy, free or out_of_service.
        /// Otherwise the method returns false and raises no presence.
        /// </summary>
        private bool ParseTelephonyPresenceCallBack(Application application, String content, String type)
        {
            if (type == "rvcp")
            {
                type = "phone";
            }
            else if (type == "pcg")
            {
                type = "pcg2";
            }
            else
            {
                // Any other tag is rejected before the body is even parsed.
                return false;
            }

            var jsonElement = JSON.Parse(content);
            if (jsonElement == null)
            {
                return false;
            }

            String from = jsonElement.AsString("from", "");
            if (string.IsNullOrEmpty(from))
            {
                return false;
            }

            // Contact concerned by this callback
            Contacts contacts = application.GetContacts();
            String currentUserId = contacts.GetCurrentContactId();

            Contact? contact = contacts.GetContactById(from);
            if (contact == null)
            {
                return false;
            }

            String eventStr;

            String state = jsonElement.AsString("state", "");
            // Maps S2S phone states to the event strings that Presence.PresencePhone takes; for
            // example, busy gives EVT_ESTABLISHED. An unknown or missing state stops here and
            // returns false.
            switch (state)
            {
                case "busy":
                    eventStr = "EVT_ESTABLISHED"; 
                    break;
                case "free":
                    eventStr = "EVT_CONNECTION_CLEARED"; 
                    break;
                case "out_of_service":
                    eventStr = "NOT_AVAILABLE";
                    break;
                default:
                    return false;
            }

            // The first argument flags the current user's own phone presence. It is found by
            // comparing contact ids, not JIDs.
            var presence = Presence.PresencePhone(contact.Peer.Id == currentUserId, contact, contact.Peer.Jid, eventStr);

            DateTime date = jsonElement.AsDateTime("timestamp");
            // DateTime.MinValue is treated as having no usable timestamp, in which case the date
            // set by PresencePhone is kept.
            if (date != DateTime.MinValue)
            {
                presence.Date = date;
            }

            contacts.S2SPresenceUpdated(presence);

            return true;
        }

        /// <summary>
        /// Builds a Presence from presence.from, show, status and resource and hands it to
        /// Contacts. autoSet is false only for the calendar and presence resources. Only the
        /// calendar resource reads an 'until' end time, taken from extensions.
        /// </summary>
        private bool ParsePresenceCallback(Application application, string content, String resourceSpecific = "")
        {
            var jsonElement = JSON.Parse(content);
            if (jsonElement == null)
            {
                return false;
            }

            var presenceElement = jsonElement["presence"];
            if (presenceElement == null)
            {
                application.log.LogError("[ParsePresenceCallback] Impossible to get Presence object using from info provided:[{0}]", content);
                return false;
            }
            String from = presenceElement.AsString("from", "");
            string show = presenceElement.AsString("show", "");
            string status = presenceElement.AsString("status", "");
            string resource = presenceElement.AsString("resource", "");
            // Keeps its default value, DateTime.MinValue, unless a calendar extension supplies an
            // end time.
            DateTime until = new();

            DateTime date = jsonElement.AsDateTime("timestamp");

            // Example: resource 'calendar' gives autoSet false and reads extensions.until, while
            // resource 'mobile' gives autoSet true and until keeps its default.
            bool autoSet = resource != "calendar" && resource != "presence";
            if (resource == "calendar")
            {
                var extensionsElement = presenceElement["extensions"];
                if (extensionsElement != null)
                {
                    until = extensionsElement.AsDateTime("until");
                }
            }

            // Checked only after the other fields have been read. An empty sender logs an error
            // and returns false before any contact lookup.
            if (string.IsNullOrEmpty(from))
            {
                application.log.LogError("[ParsePresenceCallback] Impossible to get 'from' property from info provided:[{0}]", content);
                return false;
            }

            // Contact concerned by this callback
            Contacts contacts = application.GetContacts();
            Contact? contact = contacts.GetContactById(from);
            if (contact == null)
            {
                application.log.LogError("[ParsePresenceCallback] Impossible to get Contact using from field:[{0}]", from);
                return false;
            }

            // A missing show, or 'chat', becomes 'online'; other values such as 'away' or 'dnd'
            // pass through unchanged.
            if (String.IsNullOrEmpty(show) || show == "chat")
            {
                show = "online";
            }

            // Self-detection here compares JIDs, whereas the telephony handler compares ids. The
            // date starts at the current UTC time and is replaced below when the callback carries
            // a timestamp.
            Presence presence = new(contact.Peer.Jid == contacts.GetCurrentContactJid(),
                contact,
                contact.Peer.Jid,
                resource,
                autoSet,
                DateTime.UtcNow,
                show, status, until, "");

            if (date != DateTime.MinValue)
            {
                presence.Date = date;
            }

            contacts.S2SPresenceUpdated(presence);

            return true;
        }

        /// <summary>
        /// Raises a typing notification: state 'composing' gives true, and any other state gives
        /// false. Only an unparseable body returns false; a missing chatstate, peer, contact or
        /// conversation returns true with nothing raised.
        /// </summary>
        private async Task<bool> ParseChatStateCallbackAsync(Application application, string content)
        {
            var jsonElement = JSON.Parse(content);
            if (jsonElement == null)
            {
                return false;
            }

            var jsonChatState = jsonElement["chatstate"];
            if (jsonChatState == null)
            {
                return true;
            }

            String peer = jsonChatState.AsString("peer", "");
            if (string.IsNullOrEmpty(peer))
            {
                return true;
            }

            String conversationId = jsonChatState.AsString("conversation_id", "");
            String state = jsonChatState.AsString("state", "");

            Contacts contacts = application.GetContacts();
            InstantMessaging im = application.GetInstantMessaging();
            Conversations conversations = application.GetConversations();

            // Get contact from its userId
            Contact? fromContact = await contacts.GetContactByIdInCacheFirstAsync(peer);
            if (fromContact == null)
            {
                return true;
            }

            Conversation? conversation = await conversations.GetConversationFromConversationIdFromCacheFirstAsync(conversationId);
            if (conversation == null)
            {
                return true;
            }

            im.S2SChatStateChanged(conversation, fromContact, state == "composing");

            return true;
        }

        /// <summary>
        /// Turns a receipt into a delivery event for msg_id. Example: entity 'server' gives
        /// ServerReceived whatever the event says; entity 'user' with event 'received' gives
        /// PeerReceived; any other event, including an empty one, gives PeerRead.
        /// </summary>
        private bool ParseReceitpCallback(Application application, string content)
        {
            var jsonElement = JSON.Parse(content);
            if (jsonElement == null)
            {
                return false;
            }

            var receiptElement = jsonElement["receipt"];
            if (receiptElement == null)
            {
                return true;
            }
            String msg_id = receiptElement.AsString("msg_id", "");
            if (string.IsNullOrEmpty(msg_id))
            {
                return true;
            }

            String entity = receiptElement.AsString("entity", "");
            String evt = receiptElement.AsString("event", "");
            // The top-level timestamp is passed to the event as read, without the MinValue check
            // that the presence handlers apply.
            DateTime date = jsonElement.AsDateTime("timestamp");

            ReceiptType receiptType;
            switch (entity)
            {
                case "server":
                    receiptType = ReceiptType.ServerReceived;
                    break;
                default:
                    switch (evt)
                    {
                        case "received":
                            receiptType = ReceiptType.PeerReceived;
                            break;
                        default:
                            receiptType = ReceiptType.PeerRead;
                            break;
                    }
                    break;
            }

            application.GetInstantMessaging().S2SMessageDeliveryReceived(this, new MessageDeliveryReceivedEventArgs(msg_id, receiptType, date));

            return true;
        }

        /// <summary>
        /// Marks every message of a conversation as read, using the peer's JID. The conversation is
        /// looked up synchronously; when it is not found, the callback is dropped but still counts
        /// as handled.
        /// </summary>
        private bool ParseAllReceitpCallback(Application application, string content)
        {
            var jsonElement = JSON.Parse(content);
            if (jsonElement == null)
            {
                return false;
            }

            var allReceiptElement = jsonElement["all-receipt"];
            if (allReceiptElement == null)
            {
                return true;
            }
            String conversation_id = allReceiptElement.AsString("conversation_id", "");
            if (string.IsNullOrEmpty(conversation_id))
            {
                return true;
            }

            Conversations conversations = application.GetConversations();
            InstantMessaging im = application.GetInstantMessaging();

            Conversation? conversation = conversations.GetConversationByConversationId(conversation_id);
            if (conversation != null)
            {
                im.S2SMessagesAllRead(conversation.Peer.Jid);
            }

            return true;
        }

        /// <summary>
        /// Marks every message of a conversation as deleted, using the peer's JID. Unlike the
        /// all-receipt handler, it uses the awaited cache-first lookup; an unknown conversation is
        /// ignored and true is still returned.
        /// </summary>
        private async Task<bool> ParseAllDeletedCallbackAsync(Application application, string content)
        {
            var jsonElement = JSON.Parse(content);
            if (jsonElement == null)
            {
                return false;
            }
            var allDeletedElement = jsonElement["all-deleted"];
            if (allDeletedElement == null)
            {
                return true;
            }
            String conversation_id = allDeletedElement.AsString("conversation_id", "");
            if (string.IsNullOrEmpty(conversation_id))
            {
                return true;
            }

            Conversations conversations = application.GetConversations();
            InstantMessaging im = application.GetInstantMessaging();
            Conversation? conversation = await conversations.GetConversationFromConversationIdFromCacheFirstAsync(conversation_id);
            if (conversation != null)
            {
                im.S2SMessagesAllDeleted(conversation.Peer.Jid);
            }

            return true;
        }

        /// <summary>
        /// A missing message element gives a null node, which ParseS2SMessageJsonAsync turns into a
        /// null message, so nothing is raised.
        /// </summary>
        private async Task<bool> ParseMessageCallbackAsync(Application application, string content)
        {
            var jsonElement = JSON.Parse(content);
            if (jsonElement == null)
            {
                return false;
            }

            Contacts contacts = application.GetContacts();
            InstantMessaging im = application.GetInstantMessaging();

            var messageElement = jsonElement["message"];
            // The timestamp is always passed as a value, so inside ParseS2SMessageJsonAsync date
            // is never null; live messages therefore never read their own datetime field.
            DateTime date = jsonElement.AsDateTime("timestamp");
            Message? message = await ParseS2SMessageJsonAsync(application, messageElement, null, date);
            if (message != null)
            {
                // The second argument is true when the sender JID resolved in
                // ParseS2SMessageJsonAsync is the current user's JID.
                im.S2SMessageReceived(message, message.FromJid == contacts.GetCurrentContactJid());
            }

            return true;
        }

        /// <summary>
        /// Handles two kinds of user event. user-invite is checked first, so a body that carries
        /// both only raises the invitation. A body with neither element returns false.
        /// </summary>
        private bool ParseUserCallback(Application application, string content)
        {
            var jsonElement = JSON.Parse(content);
            if (jsonElement == null)
            {
                return false;
            }

            var userInviteElement = jsonElement["user-invite"];
            var userNetworkElement = jsonElement["user-network"];
            if (userInviteElement != null)
            {
                String id = userInviteElement.AsString("id", "");
                String action = userInviteElement.AsString("action", "");
                String status = userInviteElement.AsString("status", "");

                // All three fields are required; if any one is missing, the callback counts as
                // badly handled.
                if (String.IsNullOrEmpty(id) || String.IsNullOrEmpty(action) || String.IsNullOrEmpty(status))
                {
                    return false;
                }

                Invitations invitations = application.GetInvitations();

                invitations.Xmpp_UserInvitation(this, new UserInvitationEventArgs(id, action, "", status));

                return true;
            }
            else if (userNetworkElement != null)
            {
                String userId = userNetworkElement.AsString("user_id", "");
                String action = userNetworkElement.AsString("action", "");

                Contacts contacts = application.GetContacts();
                // An action of 'added' passes true as the last flag, and any other action passes
                // false. The returned task is not awaited, so this callback returns true before
                // the contact fetch completes.
                contacts.GetContactByIdInternalAsync(false, userId, action == "added");

                return true;
            }

            return false;
        }

        /// <summary>
        /// Updates an existing conversation with the callback's action. id, type and action are all
        /// required, although type is only logged. An unknown conversation is logged at debug level
        /// and ignored.
        /// </summary>
        private async Task<bool> ParseConversationCallbackAsync(Application application, string content)
        {
            var jsonElement = JSON.Parse(content);
            if (jsonElement == null)
            {
                return false;
            }

            var conversationElement = jsonElement["conversation"];
            if (conversationElement == null)
            {
                return true;
            }

            string? conversationId = conversationElement.AsString("id", "");
            string? type = conversationElement.AsString("type", "");
            string? action = conversationElement.AsString("action", "");

            if (String.IsNullOrEmpty(conversationId) || String.IsNullOrEmpty(type) || String.IsNullOrEmpty(action))
            {
                return true;
            }

            Conversations conversations = application.GetConversations();

            Conversation? conversation = await conversations.GetConversationFromConversationIdFromCacheFirstAsync(conversationId);
            if (conversation != null)
            {
                application.log.LogDebug("[ParseConversationCallback] conversationId:[{0}] - type:[{1}] - action:[{2}]", conversationId, type, action);

                await conversations.UpdateS2SConversationAsync(conversation, action);
            }
            else
            {
                application.log.LogDebug("[ParseConversationCallback] Cannot get conversation from conversationId:[{0}]", conversationId);
            }

            return true;
        }

        /// <summary>
        /// Records a bubble invitation only when both the bubble and the inviting contact ('by')
        /// can be resolved. Each missing piece logs a warning, and the method still returns true.
        /// </summary>
        private async Task<bool> ParseBubbleInviteCallbackAsync(Application application, string content)
        {
            var jsonElement = JSON.Parse(content);
            if (jsonElement == null)
            {
                return false;
            }

            var bubbleInviteElement = jsonElement["room-invite"];
            if (bubbleInviteElement == null)
            {
                return true;
            }

            Bubbles bubbles = application.GetBubbles();
            Contacts contacts = application.GetContacts();

            String bubbleId = bubbleInviteElement.AsString("id", "");
            String byUserId = bubbleInviteElement.AsString("by", "");
            if (String.IsNullOrEmpty(bubbleId) || String.IsNullOrEmpty(byUserId))
            {
                return true;
            }

            Bubble? bubble = await bubbles.GetBubbleByIdInCacheFirstAsync(bubbleId);
            if (bubble == null)
            {
                application.log.LogWarning("[ParseBubbleInviteCallback] Cannot find bubble related to bubbleId:[{0}]", bubbleId);
                return true;
            }
            Contact? byContact = await contacts.GetContactByIdInCacheFirstAsync(byUserId);
            if (byContact == null)
            {
                application.log.LogWarning("[ParseBubbleInviteCallback] Cannot find contact related to userId:[{0}]", byUserId);
                return true;
            }

            application.log.LogDebug("[ParseBubbleInviteCallback] bubbleId:[{0}] - userId:[{1}]", bubbleId, byUserId);

            bubbles.AddS2SBubbleInvitation(bubble, byContact);

            return true;
        }

        /// <summary>
        /// Forwards a member status change for the given room id and user id. All three fields are
        /// required, and a missing one is logged as a warning.
        /// </summary>
        private async Task<bool> ParseBubbleMemberCallbackAsync(Application application, string content)
        {
            var jsonElement = JSON.Parse(content);
            if (jsonElement == null)
            {
                return false;
            }

            var bubbleMemberElement = jsonElement["room-member"];
            if (bubbleMemberElement == null)
            {
                return true;
            }

            Bubbles bubbles = application.GetBubbles();

            String roomId = bubbleMemberElement.AsString("id", "");
            String userId = bubbleMemberElement.AsString("user", "");
            String status = bubbleMemberElement.AsString("status", "");

            if (String.IsNullOrEmpty(roomId) || String.IsNullOrEmpty(userId) || String.IsNullOrEmpty(status))
            {
                application.log.LogWarning("[ParseBubbleMemberCallback] Cannot read som data -roomId:[{0}] - userId:[{1}] - status:[{2}]", roomId, userId, status);
                return true;
            }
            application.log.LogDebug("[ParseBubbleMemberCallback] roomId:[{0}] - userId:[{1}] - status:[{2}]", roomId, userId, status);

            await bubbles.AddS2SBubbleMemberUpdateAsync(roomId, userId, status);

            return true;
        }

        /// <summary>
        /// Handles room-state events. available and unavailable change the current user's
        /// affiliation. deactivated, resumed, shutdown and deleted are all forwarded as the current
        /// user's membership status 'deleted'. Any other event is ignored.
        /// </summary>
        private async Task<bool> ParseBubbleStateCallbackAsync(Application application, string content)
        {
            var jsonElement = JSON.Parse(content);
            if (jsonElement == null)
            {
                return false;
            }

            Bubbles bubbles = application.GetBubbles();
            // Read before the room-state check, because the deactivation branch uses it as the
            // member id.
            String currentUserId = application.GetContacts().GetCurrentContactId();

            var bubbleStateElement = jsonElement["room-state"];
            if (bubbleStateElement == null)
            {
                return true;
            }

            string roomId = bubbleStateElement.AsString("id", "");
            string evt = bubbleStateElement.AsString("event", "");

            if (String.IsNullOrEmpty(roomId) || String.IsNullOrEmpty(evt))
            {
                return true;
            }

            if (evt == "available" || evt == "unavailable")
            {
                Bubble? bubble;
                // For unavailable, a bubble that is not found returns silently. For available, a
                // different lookup is used, and a miss is logged as a warning.
                if (evt == "unavailable") {
                    bubble = bubbles.GetBubbleById(roomId);
                    if (bubble == null) {
                        return true;
                    }
                }
                else {
                    bubble = bubbles.GetBubbleByIdSync(roomId);
                    if (bubble == null) {
                        application.log.LogWarning("[ParseBubbleStateCallbackAsync] Cannot find bubble related to roomId:[{0}]", roomId);
                        return true;
                    }
                }
                // The flag is true for available and false for unavailable.
                bubbles.AddS2SBubbleAffiliation(bubble, (evt == "available"));
                return true;
            }

            else if (evt == "deactivated" || evt == "resumed" || evt == "shutdown" || evt == "deleted")
            {
                await bubbles.AddS2SBubbleMemberUpdateAsync(roomId, currentUserId, "deleted");
            }
            return true;
        }

        /// <summary>
        /// Only checks that the body is JSON. The error content is not used beyond the debug log
        /// that the dispatcher has already written.
        /// </summary>
        private bool ParseErrorCallback(Application application, string content)
        {
            var jsonElement = JSON.Parse(content);
            if (jsonElement == null)
            {
                return false;
            }

            return true;
        }      

        /// <summary>
        /// Builds a Message from one S2S message node; both live /message callbacks and archive
        /// pages use it. When not null, convId replaces the node's conversation_id and date
        /// replaces the node's datetime. The result stays null when the node is null, the
        /// conversation id or sender is empty, or the conversation is not found.
        /// </summary>
        internal async Task<Message?> ParseS2SMessageJsonAsync(Application application, JSONNode? jsonNode, String? convId = null, DateTime? date = null)
        {
            Message? message = null;

            if (jsonNode != null)
            {
                string conversation_id;
                if (convId != null)
                {
                    conversation_id = convId;
                }
                else
                {
                    conversation_id = jsonNode.AsString("conversation_id", "");
                }
                String from = jsonNode.AsString("from", "");
                if (!String.IsNullOrEmpty(conversation_id)
                    && !String.IsNullOrEmpty(from))
                {
                    Contacts contacts = application.GetContacts();
                    Conversations conversations = application.GetConversations();
                    InstantMessaging im = application.GetInstantMessaging();

                    // Get conversation from conversationId
                    Conversation? conversation = await conversations.GetConversationFromConversationIdFromCacheFirstAsync(conversation_id);
                    if (conversation != null)
                    {
                        String? fromJid = null;
                        // Sender resolution: the conversation peer's own id gives the peer JID
                        // with no lookup. Any other id that is not the current user's is resolved
                        // through Contacts and stays null if unknown. The current user's id gives
                        // the current user's JID.
                        if (from == conversation.Peer.Id)
                        {
                            fromJid = conversation.Peer.Jid;
                        }
                        else if (from != contacts.GetCurrentContactId())
                        {
                            Contact? fromContact = await contacts.GetContactByIdInCacheFirstAsync(from);
                            if (fromContact != null)
                            {
                                fromJid = fromContact.Peer.Jid;
                            }
                        }
                        else
                        {
                            fromJid = contacts.GetCurrentContactJid();
                        }

                        // No message is built when the sender JID could not be found.
                        if (fromJid != null)
                        {
                            String lang = jsonNode.AsString("lang", "");
                            String id = jsonNode.AsString("id", "");
                            String body = jsonNode.AsString("body", "");
                            // Archive pages pass no date, so there the message's own datetime is
                            // used. AsDateTime returns a DateTime, so date is non-null by the time
                            // of the cast below.
                            if (date == null)
                            {
                                date = jsonNode.AsDateTime("datetime");
                            }
                            // A missing urgency defaults to 'std', and GetMessageUrgency also maps
                            // unrecognized values to Std.
                            MessageUrgencyType urgency = GetMessageUrgency(jsonNode.AsString("urgency", "std"));
                            String subject = jsonNode.AsString("subject", "");
                            bool deleted = jsonNode.AsBoolean("isDeleted", false);
                            bool modified = jsonNode.AsBoolean("isModified", false);

                            ReplyMessage? replyOfMessage;
                            // Only the id and stamp of the replied-to message are kept; missing
                            // fields become empty strings.
                            JSONNode? replyOfNode = jsonNode["replyOf"];
                            if (replyOfNode != null)
                            {
                                replyOfMessage = new ReplyMessage
                                {
                                    Id = replyOfNode.AsString("id", ""),
                                    Stamp = replyOfNode.AsString("stamp", "")
                                };
                            }
                            else
                            {
                                replyOfMessage = null;
                            }

                            bool isForwarded;
                            // Only the presence of forwardOf matters; its content is not read.
                            if (jsonNode["forwardOf"] != null)
                            {
                                isForwarded = true;
                            }
                            else
                            {
                                isForwarded = false;
                            }

                            // The storage mode, the empty resource and the ServerReceived receipt
                            // are the same for every message built here.
                            message = new Message
                            {
                                MessageStorageMode = SdkMessageStorageMode.Store,
                                FromResource = "",
                                Receipt = MessageReceiptType.ServerReceived,
                                Id = id,
                                Lang = lang,
                                Content = body,
                                Date = (DateTime)date,
                                Urgency = urgency,
                                Subject = subject,
                                Deleted = deleted,
                                Modified = modified,
                                ReplyMessage = replyOfMessage,
                                IsForwarded = isForwarded
                            };

                            // Room messages are addressed to the room JID, which is also recorded
                            // as InBubbleJid. One-to-one example: when the current user sends,
                            // ToJid is the peer's JID; when the peer sends, ToJid is the current
                            // user's JID; InBubbleJid is empty in both cases.
                            if (conversation.Peer.Type == "room")
                            {
                                // From room
                                message.FromJid = fromJid;
                                message.ToJid = conversation.Peer.Jid;
                                message.InBubbleJid = conversation.Peer.Jid;
                            }
                            else
                            {
                                // From user
                                message.FromJid = fromJid;
                                if (message.FromJid == contacts.GetCurrentContactJid())
                                {
                                    message.ToJid = conversation.Peer.Jid;
                                }
                                else
                                {
                                    message.ToJid = contacts.GetCurrentContactJid();
                                }
                                message.InBubbleJid = "";
                            }

                            var attachmentNode = jsonNode["attachment"];
                            if (attachmentNode != null)
                            {
                                // The file id is derived from the attachment URL by
                                // Util.GetFileIdFromUrl, and a missing size becomes 0.
                                message.FileAttachment = new FileAttachment
                                {
                                    Id = Util.GetFileIdFromUrl(attachmentNode.AsString("url", "")),
                                    MimeType = attachmentNode.AsString("mime", ""),
                                    Name = attachmentNode.AsString("filename", ""),
                                    Size = attachmentNode.AsLong("size", 0)
                                };
                            }

                            var contentsNodes = jsonNode["contents"];
                            // Each entry of contents becomes one alternative content, with its
                            // 'data' value stored as Content. If contents is missing or not an
                            // array, AlternativeContent is not assigned.
                            if (contentsNodes != null && contentsNodes.IsArray)
                            {
                                message.AlternativeContent = new List<MessageAlternativeContent>();
                                foreach (var item in contentsNodes.Values)
                                {
                                    var altContent = new MessageAlternativeContent
                                    {
                                        Type = item.AsString("type", ""),
                                        Content = item.AsString("data", "")
                                    };
                                    message.AlternativeContent.Add(altContent);
                                }
                            }
                        }
                        // Check if the message has already been received (for example when a peer is mobile and desktop) and so tagged as carbon copy
                        message = await im.CheckMessageAsync(message);
                    }
                }
            }
            return message;
        }

        /// <summary>
        /// Fills a registered messages pool with one archive page for a conversation and raises the
        /// archive result event. It returns false without raising the event when the conversation
        /// is not found, queryId has no pool, the content is empty or not JSON, _links is missing,
        /// or there is no messages array.
        /// </summary>
        internal async Task<bool> FromS2SAddMessagesArchiveAsync(Application application, String conversationId, String queryId, string content)
        {
            Contacts contacts = application.GetContacts();
            Conversations conversations = application.GetConversations();
            InstantMessaging im = application.GetInstantMessaging();

            // Check if conversationId correspond to an existing conversation
            Conversation? conversation = conversations.GetConversationByConversationId(conversationId);
            if (conversation == null)
            {
                return false;
            }

            // Check if queryId has been registered in sdk
            MessagesPool? pool = im.GetMessagesPoolByMamQueryId(queryId);
            if (pool == null)
            {
                return false;
            }

            // The paging tokens start empty and stay that way unless _links provides them.
            String? mamFirst = "";
            String? mamLast = "";
            int totalCount = 0;

            if (!String.IsNullOrEmpty(content))
            {
                var jsonElement = JSON.Parse(content);
                if (jsonElement != null)
                {
                    var linkNode = jsonElement["_links"];
                    if (linkNode != null)
                    {
                        String next = linkNode.AsString("next", "");
                        String prev = linkNode.AsString("prev", "");

                        // Here we need to invert the value known one to be usable by IM
                        mamFirst = GetTokenValue("before", prev);
                        // Example: prev '...?before=T1&limit=20' gives mamFirst 'T1', and then
                        // next '...?after=T2' gives mamLast 'T2'. Without a before token, mamFirst
                        // is null or empty and mamLast is forced to empty, whatever next holds.
                        if (String.IsNullOrEmpty(mamFirst))
                        {
                            mamLast = "";
                        }
                        else
                        {
                            mamLast = GetTokenValue("after", next);
                        }
                    }
                    else
                    {
                        log.LogWarning("[FromS2SAddMessagesArchiveAsync] No node called _links found");
                        return false;
                    }

                    var messagesNodes = jsonElement["messages"];
                    if (messagesNodes != null && messagesNodes.IsArray)
                    {
                        // Counted before parsing, so messages that ParseS2SMessageJsonAsync drops
                        // are still included in the total reported to listeners.
                        totalCount = messagesNodes.Count;

                        Message? message;
                        foreach (JSONNode messageNode in messagesNodes.Values)
                        {
                            // Passing conversationId means each node's own conversation_id is
                            // ignored. No date is passed, so each node's datetime is used.
                            message = await ParseS2SMessageJsonAsync(application, messageNode, conversationId);
                            if (message != null)
                            {
                                // Messages are added in array order.
                                pool.AddMessage(message);
                            }
                        }

                        log.LogWarning("[FromS2SAddMessagesArchiveAsync] Nb messages retrieved:[{Count}] - MamFirst:[{MamFirst}] - MamLast:[{MamLast}]", totalCount, mamFirst, mamLast);

                        // Finally tell the clients that all messages has been parsed and save in the pool
                        var resultEventArgs = new MessageArchiveManagementResultEventArgs(queryId, MamResult.Completed, totalCount, mamFirst, mamLast, false);
                        // Reports Completed, with false as the last argument, whenever a messages
                        // array was present, even an empty one.
                        im.S2SMessageArchiveManagementResult(this, resultEventArgs);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Search token in an URI like before or after in type of mamFirst or mamLast
        /// </summary>
        internal String? GetTokenValue(String token, String uri)
        {
            // Example: token 'after' with uri '/api/messages?limit=20&after=ID7&x=1' searches for
            // 'after=', starts right after it and stops at the next '&', returning 'ID7'. With no
            // following '&', the rest of the string is returned. An empty uri or token, or no
            // match, returns null. The first occurrence of the text is taken, and the value is not
            // URL-decoded.
            if (String.IsNullOrEmpty(uri))
            {
                return null;
            }
            if (String.IsNullOrEmpty(token))
            {
                return null;
            }

            token += "=";
            int index = uri.IndexOf(token);
            if (index > -1)
            {
                int indexEnd = uri.IndexOf("&", index + token.Length);
                if (indexEnd > -1)
                {
                    return uri.Substring(index + token.Length, indexEnd - (index + token.Length));
                }
                else
                {
                    return uri.Substring(index + token.Length);
                }
            }

            return null;
        }

        /// <summary>
        /// Matching is case-sensitive: 'high' gives High, but 'HIGH' or any unknown text gives Std.
        /// </summary>
        internal MessageUrgencyType GetMessageUrgency(String str)
        {
            return str switch
            {
                "low" => MessageUrgencyType.Low,
                "middle" => MessageUrgencyType.Middle,
                "high" => MessageUrgencyType.High,
                _ => MessageUrgencyType.Std,
            };
        }
    }
}
