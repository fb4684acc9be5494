/*
 * Drives the server-to-server (S2S) connection through REST calls under
 * api/rainbow/ucs/v1.0/connections and sends chat actions over it. SetS2SCallbackUrl must run
 * first: it stores the callback URL that CreateConnectionAsync registers and caches the
 * conversations service that SendMessageAsync uses. CreateConnectionAsync deletes any existing
 * connections, creates a new one, stores it in currentS2SConnection and starts a watchdog timer.
 * SetConnectionState(true) cancels that timer; otherwise, when it fires while the event pipe is
 * not connected, the connection is dropped and a disconnected state is raised. The bubble,
 * presence, typing, receipt, forward, send and archive methods each build their URL from
 * currentS2SConnection.Id and return an error, or false, when no connection exists.
 */
using Microsoft.Extensions.Logging;
using Rainbow.Enums;
using Rainbow.Model;
using Rainbow.Private;
using Rainbow.SimpleJSON;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace Rainbow.Private
{
    internal class S2SClient
    {
        private readonly ILogger log;

        private readonly Application application;
        private Contacts contacts;
        private Conversations conversations;
        private InstantMessaging instantMessaging;

        /// <summary>
        /// Time the watchdog started by CreateConnectionAsync waits for the event pipe to report
        /// connected before it gives up.
        /// </summary>
        private readonly static int waitingS2SConnectionDelay = 5000; // Milliseconds

        private Contact currentContact;
        /// <summary>
        /// Set only by a successful CreateConnectionAsync and cleared by the watchdog on timeout;
        /// the action methods below need it non-null.
        /// </summary>
        private S2SConnection currentS2SConnection;
        private string callbackUrl;
        /// <summary>
        /// Becomes true as soon as the connection is created, before any connection message
        /// arrives, and false again if the watchdog expires.
        /// </summary>
        private bool isConnected = false;

        /// <summary>
        /// Pending watchdog timer; null when none was started or after SetConnectionState(true)
        /// cancelled it.
        /// </summary>
        CancelableDelay waitingS2SConnection;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="application"></param>
        internal S2SClient(Application application)
        {
            log = LogFactory.CreateLogger<S2SClient>(application.LoggerPrefix);

            this.application = application;
        }

        /// <summary>
        /// Must be called before CreateConnectionAsync and SendMessageAsync, which read callbackUrl
        /// and conversations set here.
        /// </summary>
        internal void SetS2SCallbackUrl(string callbackUrl)
        {
            this.callbackUrl = callbackUrl;

            contacts = application.GetContacts();
            conversations = application.GetConversations();
            instantMessaging = application.GetInstantMessaging();
        }

        internal S2SConnection GetCurrentConnection()
        {
            return currentS2SConnection;
        }

        /// <summary>
        /// Test if the SDK is connected to S2S 
        /// </summary>
        /// <returns></returns>
        internal bool IsConnected()
        {
            return isConnected;
        }



        /// <summary>
        /// Returns the connections listed by the server; a successful request whose body parses to
        /// null becomes a PARSING_JSON_TO_OBJECT error, and a failed request forwards its error
        /// result unchanged.
        /// </summary>
        internal async Task<SdkResult<List<S2SConnection>>> GetConnectionsListAsync(bool checkApplicationInitialization)
        {
            string urlS2S = $"api/rainbow/ucs/v1.0/connections";

            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, urlS2S, "GET", null, null, "application/json", null, checkApplicationInitialization).ConfigureAwait(false);
            if (sdkResult.Success)
            {
                log.LogDebug("S2S ConnectionsList - result content:[" + sdkResult.Data + "]");

                S2SConnectionsListData response = S2SConnectionsListData.FromJson(sdkResult.Data);

                if (response != null)
                {
                    return new SdkResult<List<S2SConnection>>(response.Data);
                }
                else
                {
                    return new SdkResult<List<S2SConnection>>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "S2SConnectionsData", "GetConnectionsList"));
                }
            }
            else
            {
                return new SdkResult<List<S2SConnection>>(sdkResult.Result);
            }
        }


        internal void SetConnectionState(bool connected)
        {
            if (connected)
            {
                // Only a connected state cancels the watchdog; a disconnected state leaves any
                // pending timer running.
                waitingS2SConnection?.Cancel();
                waitingS2SConnection = null;
            }

            // The level is info for connected and error for disconnected, with no error object
            // attached.
            application.ConnectionStatusChangedForEventPipeAsync(
                         new ConnectionState(connected ? "connected" : "disconnected",
                                             connected ? "info" : "error",
                                             "",
                                             (long)0,
                                             null
                                            )

                                            );
        }


        internal async Task<SdkResult<S2SConnection>> CreateConnectionAsync()
        {
            // Every request in this method, including the cleanup list and deletes, runs with
            // checkApplicationInitialization false.
            bool checkApplicationInitialization = false;

            // First delete existing connections
            SdkResult<List<S2SConnection>> sdkResultS2SConnectionsList = await GetConnectionsListAsync(checkApplicationInitialization).ConfigureAwait(false);
            // Cleanup is best effort: a failed list request is ignored and a failed delete is only
            // logged; the new connection is created either way.
            if (sdkResultS2SConnectionsList.Success)
            {
                List<S2SConnection> s2SConnections = sdkResultS2SConnectionsList.Data;
                if (s2SConnections?.Count > 0)
                {
                    foreach (S2SConnection connection in s2SConnections)
                    {
                        SdkResult<bool> sdkResultDeleteConnectionAsync = await DeleteConnectionAsync(connection.Id, checkApplicationInitialization).ConfigureAwait(false);
                        if (sdkResultDeleteConnectionAsync.Success)
                        {
                            log.LogDebug("S2S Connection deleted:[{0}]", connection.Id);
                        }
                        else
                        {
                            log.LogWarning("S2S Connection NOT deleted:[{0}] - error:[{1}]", connection.Id, sdkResultDeleteConnectionAsync.Result);
                        }
                    }
                }
            }

            string urlS2S = $"api/rainbow/ucs/v1.0/connections";
            // {0} is the callback URL and {1} the resource, with doubled braces written as literal
            // braces, e.g. callback cbUrl and resource r1 give {"connection": {"resource":"r1",
            // "callback_url":"cbUrl"}}; both values are inserted as-is, so they must not contain
            // quotes or backslashes.
            string jsonContent = string.Format("{{\"connection\": {{\"resource\":\"{1}\", \"callback_url\":\"{0}\"}}}}", callbackUrl, application.GetResource());

            // create new S2S connection
            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, urlS2S, "POST", jsonContent, null, "application/json", null, checkApplicationInitialization).ConfigureAwait(false);
            if (sdkResult.Success)
            {
                // The connection object is read from the data property of the response.
                S2SConnection nresponse = S2SConnection.FromJson(sdkResult.Data, "data");

                if (nresponse != null)
                {
                    // A response without a resource or an id is reported as a parse failure and
                    // nothing is stored.
                    if (string.IsNullOrEmpty(nresponse.Resource) || string.IsNullOrEmpty(nresponse.Id))
                        return new SdkResult<S2SConnection>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "S2SConnectionData", "CreateConnection"));

                    currentS2SConnection = nresponse;
                    isConnected = true;
                    log.LogDebug($"[CreateConnection] S2SConnection result:[{currentS2SConnection}]");
                    log.LogInformation($"[CreateConnection] Waiting connection message on [{currentS2SConnection.Callback_url}] - Max [{waitingS2SConnectionDelay} ms]");
                    // Cancelling any earlier timer first keeps only one watchdog alive when
                    // CreateConnectionAsync is called again.
                    waitingS2SConnection?.Cancel();
                    waitingS2SConnection = CancelableDelay.StartAfter(waitingS2SConnectionDelay,
                        () =>
                        {
                            // Test if the user is not already logged in
                            if (application.eventPipeConnectionState.Status != "connected")
                            {
                                // On timeout the stored connection is cleared before the delete,
                                // so the action methods report no connection, and
                                // DeleteConnectionAsync is started without being awaited, so its
                                // result is not checked.
                                isConnected = false;
                                SdkError sdkError;
                                if (currentS2SConnection != null)
                                {
                                    string connectionId = currentS2SConnection.Id;
                                    currentS2SConnection = null;
                                    DeleteConnectionAsync(connectionId, false);
                                }
                                // The LOGIN_PROCESS_DELAY_EXPIRED error text includes the callback
                                // URL on which the connection message was expected.
                                sdkError = SdkError.FromSdkIncorrectUseError(SdkInternalError.FromInternalError(SdkInternalErrorEnum.LOGIN_PROCESS_DELAY_EXPIRED, "No connection message received on S2S callback URL:[" + callbackUrl + "] before the delay expired"));
                                // Raise connection changed event for SDK user notification
                                application.ConnectionStatusChangedForEventPipeAsync(
                                    new ConnectionState("disconnected",
                                                        "error",
                                                        "",
                                                        (long)0,
                                                        sdkError
                                                       )
                                    );
                            }
                        }
                    );

                    // Returns success right away; the watchdog's outcome is reported only through
                    // the connection state event.
                    return new SdkResult<S2SConnection>(currentS2SConnection);
                }
                else
                    return new SdkResult<S2SConnection>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "S2SConnectionData", "CreateConnection"));


            }
            else
            {
                return new SdkResult<S2SConnection>(sdkResult.Result);
            }
        }


        internal async Task<SdkResult<bool>> DeleteConnectionAsync(string connectionId, bool checkApplicationInitialization)
        {
            // A null or empty id counts as already deleted and returns success without any
            // request.
            if (string.IsNullOrEmpty(connectionId))
            {
                return new SdkResult<bool>(true);
            }

            string url = "api/rainbow/ucs/v1.0/connections/" + connectionId;

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, "DELETE", null, null, "application/json", null, checkApplicationInitialization).ConfigureAwait(false);
        }

        internal async Task<SdkResult<bool>> JoinBubbleAsync(string bubbleId)
        {
            // Both a missing connection and an empty bubble id return an error without sending a
            // request.
            if (currentS2SConnection == null)
            {
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, "currentS2SConnection is null", "SendMessageAsync"));
            }

            if (string.IsNullOrEmpty(bubbleId))
            {
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "bubbleId", "JoinBubbleAsync"));
            }

            string url = $"api/rainbow/ucs/v1.0/connections/{currentS2SConnection.Id}/rooms/{bubbleId}/join";

            // The bubble id goes into the path and the body asks for the member role:
            // {"role":"member"}.
            string content = UtilJson.ToJson(
                new Dictionary<string, object>()
                {
                    { "role", "member" }
                });

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, "POST", content, null, "application/json").ConfigureAwait(false);
        }


        internal async Task<SdkResult<bool>> SetPresenceLevelAsync(string presenceLevel, string details = "")
        {
            if (currentS2SConnection == null)
            {
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, "currentS2SConnection is null", "SendMessageAsync"));
            }

            string url = "api/rainbow/ucs/v1.0/connections/" + currentS2SConnection.Id + "/presences";

            // Maps the SDK level to the show and status fields: online gives empty show and status
            // mode=auto; dnd and busy give show dnd with empty status; away with details inactive
            // gives show away; any other away gives show xa with status away; any other level is
            // sent as show with details as status.
            string s2SPresence = presenceLevel, s2SMode = details;
            if (s2SPresence == "online")
            {
                s2SPresence = "";
                s2SMode = "mode=auto";
            }
            else if (s2SPresence == "dnd")
                s2SMode = "";
            else if (s2SPresence == "busy")
            {
                s2SPresence = "dnd";
                s2SMode = "";
            }
            else if (s2SPresence == "away")
            {
                if (details == "inactive")
                {
                    s2SPresence = "away";
                    s2SMode = "";
                }
                else
                {
                    s2SPresence = "xa";
                    s2SMode = "away";
                }
            }

            // {0} fills status and {1} fills show, so busy produces {"presence": {"status":"",
            // "show":"dnd"}}.
            string jsonContent = string.Format("{{\"presence\": {{\"status\":\"{0}\", \"show\":\"{1}\"}}}}", s2SMode, s2SPresence);
            // Passes 202, the HTTP Accepted status, as the last argument to the request helper.
            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, "PUT", jsonContent, null, "application/json", null, true, null, null, 202).ConfigureAwait(false);
        }

        internal async Task<SdkResult<bool>> SendIsTypingInConversationAsync(string conversationId, bool isTyping)
        {
            if (currentS2SConnection == null)
            {
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, "currentS2SConnection is null", "SendMessageAsync"));
            }

            // An empty conversation id is rejected before any request is made.
            if (string.IsNullOrEmpty(conversationId))
            {
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "conversationId", "SendIsTypingInConversationAsync"));
            }

            // The typing state goes into the URL path as composing or paused; the PUT has no body.
            string state = isTyping ? "composing" : "paused";

            string url = $"api/rainbow/ucs/v1.0/connections/{currentS2SConnection.Id}/conversations/{conversationId}/chatstate/{state}";

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, "PUT").ConfigureAwait(false);
        }

        internal async Task<SdkResult<bool>> MarkMessageAsReadAsync(string conversationId, string messageId)
        {
            if (currentS2SConnection == null)
            {
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, "currentS2SConnection is null", "SendMessageAsync"));
            }

            // conversationId and messageId are placed in the path without checks; the PUT has no
            // body and, like MarkMessageAsReceivedAsync, passes 202 to the helper.
            string url = $"api/rainbow/ucs/v1.0/connections/{currentS2SConnection.Id}/conversations/{conversationId}/messages/{messageId}/read";

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, "PUT", null, null, "application/json", null, true, null, null, 202).ConfigureAwait(false);
        }

        internal async Task<SdkResult<bool>> MarkMessageAsReceivedAsync(string conversationId, string messageId)
        {
            if (currentS2SConnection == null)
            {
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, "currentS2SConnection is null", "SendMessageAsync"));
            }

            string url = $"api/rainbow/ucs/v1.0/connections/{currentS2SConnection.Id}/conversations/{conversationId}/messages/{messageId}/received";

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, "PUT", null, null, "application/json", null, true, null, null, 202).ConfigureAwait(false);
        }

        internal async Task<SdkResult<bool>> ForwardMessageAsync(string messageId, Conversation sourceConversation, Conversation destinationConversation)
        {
            if (currentS2SConnection == null)
            {
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, "currentS2SConnection is null", "SendMessageAsync"));
            }

            // Only the Id of each conversation is read, both placed in the path, so neither
            // conversation may be null.
            string url = $"api/rainbow/ucs/v1.0/connections/{currentS2SConnection.Id}/conversations/{sourceConversation.Id}/messages/{messageId}/forward/{destinationConversation.Id}";

            return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, "POST").ConfigureAwait(false);
        }

        /// <summary>
        /// Send, edit, reply and delete all go through this method, chosen by the message's
        /// Deleted, ReplyMessage and ReplaceId fields.
        /// </summary>
        internal async Task<SdkResult<bool>> SendMessageAsync(Message message)
        {
            if (currentS2SConnection == null)
            {
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, "currentS2SConnection is null", "SendMessageAsync"));
            }

            // Resolves or creates the conversation for the recipient JID through the conversations
            // service cached by SetS2SCallbackUrl; its id, not the JID, goes into the URLs.
            SdkResult<Conversation> sdkResultConversation = await conversations.GetOrCreateConversationByJidAsync(message.ToJid).ConfigureAwait(false);
            if (!sdkResultConversation.Success)
            {
                return new SdkResult<bool>(sdkResultConversation.Result);
            }
            Conversation conversation = sdkResultConversation.Data;

            string url, method;
            string jsonContent = null;

            // A deleted message is sent as a DELETE on its own id with no body; none of the
            // content fields are used.
            if (message.Deleted)
            {
                url = $"api/rainbow/ucs/v1.0/connections/{currentS2SConnection.Id}/conversations/{conversation.Id}/messages/{message.Id}";
                method = "DELETE";
            }
            else
            {
                // Language defaults to en when the message has none; the body, like each
                // alternative content below, passes through Util.StringWithoutCDATA.
                var request = new Dictionary<string, object>
                    {
                        { "body", Util.StringWithoutCDATA(message.Content) },
                        { "subject", message.Subject },
                        { "lang", string.IsNullOrEmpty(message.Lang) ? "en" : message.Lang },
                    };

                string urgency = Util.ToFriendlyString(message.Urgency);
                // urgency is added only when Util.ToFriendlyString gives a non-empty string.
                if (!string.IsNullOrEmpty(urgency))
                {
                    request.Add("urgency", urgency);
                }
                if (message.AlternativeContent != null)
                {
                    List<object> contents = new List<object>();
                    foreach (MessageAlternativeContent item in message.AlternativeContent)
                    {
                        Dictionary<string, object> content = new Dictionary<string, object>
                            {
                                {"type", item.Type },
                                {"data", Util.StringWithoutCDATA(item.Content) }
                            };
                        contents.Add(content);
                    }
                    request.Add("contents", contents);
                }
                if (message.FileAttachment != null)
                {
                    // The attachment URL is built from the application host name and the file id
                    // under the fileserver files path; mime, filename and size come straight from
                    // the attachment.
                    string hostname = application.GetHostName();
                    Dictionary<string, object> attachment = new Dictionary<string, object>
                        {
                             { "url", "https://"+ hostname + "/api/rainbow/fileserver/v1.0/files/" + message.FileAttachment.Id },
                             { "mime", message.FileAttachment.MimeType},
                             { "filename", message.FileAttachment.Name},
                             { "size", message.FileAttachment.Size }
                        };

                    request.Add("attachment", attachment);
                }

                jsonContent = UtilJson.ToJson(
                    new Dictionary<string, object>()
                    {
                        { "message", request }
                    });

                // Reply takes precedence over replace: a message with both ReplyMessage and
                // ReplaceId is posted as a reply to ReplyMessage.Id; a replacement is a PUT on the
                // ReplaceId message; anything else is POSTed as a new message.
                if (message.ReplyMessage != null)
                {
                    method = "POST";
                    url = $"api/rainbow/ucs/v1.0/connections/{currentS2SConnection.Id}/conversations/{conversation.Id}/messages/{message.ReplyMessage.Id}/reply";
                }
                else if (message.ReplaceId != null)
                {
                    method = "PUT";
                    url = $"api/rainbow/ucs/v1.0/connections/{currentS2SConnection.Id}/conversations/{conversation.Id}/messages/{message.ReplaceId}";
                }
                else
                {
                    method = "POST";
                    url = $"api/rainbow/ucs/v1.0/connections/{currentS2SConnection.Id}/conversations/{conversation.Id}/messages";
                }
            }
            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, url, method, jsonContent).ConfigureAwait(false);
            if (sdkResult.Success)
            {
                // When the response has data.id, it overwrites message.Id, so the caller's message
                // object carries the server id; a missing id still counts as success.
                JSONNode node = Rainbow.SimpleJSON.JSON.Parse(sdkResult.Data);
                if (node != null && node["data"] != null)
                {
                    JSONNode idNode = node["data"]["id"];
                    if (!string.IsNullOrEmpty(idNode))
                    {
                        message.Id = idNode;
                    }
                }
                return new SdkResult<bool>(true);
            }
            return new SdkResult<bool>(sdkResult.Result);
        }

        internal async Task<bool> RequestArchivedMessagesAsync(string conversationId, string queryId, int number, string before = null)
        {
            if (currentS2SConnection == null)
            {
                return false;
            }


            string url = $"api/rainbow/ucs/v1.0/connections/{currentS2SConnection.Id}/conversations/{conversationId}/messages";

            // limit is always sent; before is added only when given, so without a cursor the
            // request has no before parameter.
            Dictionary<string, object> queryParams = new Dictionary<string, object>
            {
                { "limit", number}
            };
            if (!string.IsNullOrEmpty(before))
            {
                queryParams.Add("before", before);
            }

            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, url, "GET", null, null, "application/json", queryParams, true).ConfigureAwait(false);
            // True only when the request succeeds and S2SEventPipe accepts the archive data; on a
            // failed request the pipe is not called.
            return sdkResult.Success && await S2SEventPipe.Instance.FromS2SAddMessagesArchiveAsync(application, conversationId, queryId, sdkResult.Data).ConfigureAwait(false);
        }
    }
}
