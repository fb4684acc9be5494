/*
 * Wraps one Sharp.Xmpp XmppClient so the rest of the SDK can talk to the XMPP server. Login
 * creates a websocket-based client, applies the stream-management and proxy settings, attaches
 * this class's handlers once, and connects. CloseXmppClient detaches the handlers, closes the
 * client and clears it. Outbound methods forward to the client and report false or a failed
 * SdkResult when there is no client. Inbound library events are re-raised as this class's internal
 * events: most are passed through unchanged, while presence, room presence, room errors, vCard and
 * roster changes are first turned into model objects or bare JIDs. The connection handler sets a
 * flag that SetPresenceLevelAsync reads, so the first presence after each connect also carries an
 * application element and may enable monitoring.
 */
using System;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Net;
using System.Net.WebSockets;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using Rainbow.Model;
using System.Linq.Expressions;
using Rainbow.Delegates;
using Rainbow.Enums;
using System.Security.Authentication;
using System.Diagnostics.Contracts;
using System.Web;
using Sharp.Xmpp;
using Sharp.Xmpp.Client;
using Sharp.Xmpp.Core;
using Sharp.Xmpp.Extensions;
using Sharp.Xmpp.Im;
using Sharp.Xmpp.Tls;
using Sharp.Xmpp.Tools;
using MessageType = Sharp.Xmpp.Im.MessageType;

namespace Rainbow.Private
{
    /// <summary>
    /// This class manages all XMPP exchanges with the server
    /// It relies on the Sharp.Xmpp open source library
    /// </summary>
    internal class Xmpp
    {
        /// <summary>
        /// Created in the constructor with the application's logger prefix, so log lines from
        /// several application instances can be told apart.
        /// </summary>
        private readonly ILogger log;

        /// <summary>
        /// Set to true by XmppClient_ConnectionStatus when a connection comes up.
        /// SetPresenceLevelAsync clears it and adds the application element, and possibly the
        /// monitoring request, to that one presence only. It starts false, so a presence sent
        /// before any connect event carries neither.
        /// </summary>
        private bool needToSendFirstPresenceLevel = false;

        /// <summary>
        /// Guards SetEventsToManage and RemoveEventsManaged so that handlers are attached at most
        /// once and detached only if they were attached. Without it, a second attach on the same
        /// client would add a duplicate handler set and every event would be raised twice.
        /// </summary>
        private bool eventsManaged = false;

        /// <summary>
        /// The full login name given to Login. JoinBubbleAsync uses it, joined with the resource
        /// id, as the room nickname, and the monitoring IQ uses the same joined value as its
        /// sender.
        /// </summary>
        private string currentContactJid;
        /// <summary>
        /// Basic node JID derived from the login name. It is passed to XmppClient as the user name,
        /// and it is compared with incoming JIDs to decide whether a presence or room event
        /// concerns the current user.
        /// </summary>
        private string currentContactBasicNodeJid;
        /// <summary>
        /// Filled by SetClientInfo together with the next two fields. The client name and version
        /// are written into the websocket query string, and the resource id is passed to Connect.
        /// </summary>
        private string clientName;
        private string clientVersion;
        /// <summary>
        /// Passed to XmppClient.Connect and appended after a slash to build the room nickname and
        /// the own full JID.
        /// </summary>
        private string clientResourceId;
        /// <summary>
        /// Stored by Login. It is used for the websocket URI and, in BuildXmppMessage, for the file
        /// server URL of attachments.
        /// </summary>
        private string hostName;
        /// <summary>
        /// Applied only when Login creates a client, so a proxy set after login takes effect at the
        /// next Login.
        /// </summary>
        private WebProxy webProxy;
        /// <summary>
        /// Mirrors the Connected flag of the last connection status event and is reset to false by
        /// CloseXmppClient.
        /// </summary>
        private bool isLogged;
        /// <summary>
        /// Null before the first Login and after CloseXmppClient. Every forwarding method checks it
        /// before calling into the library.
        /// </summary>
        private XmppClient xmppClient;
        private readonly Application application;

        #region Internal Events

        /// <summary>
        /// Raised from the library's connection status events, and also directly by CloseXmppClient
        /// on an abnormal closure, because the handlers are already detached at that point.
        /// </summary>
        internal event ConnectionStateDelegate ConnectionStatus;
        internal event JidDelegate ContactUpdated;
        internal event JidDelegate AvatarUpdated;
        /// <summary>
        /// Fed by XmppClient_StatusChanged with Model.Presence objects built for the calendar,
        /// phone, pcg2, presence and plain contexts.
        /// </summary>
        internal event PresenceDelegate PresenceUpdated;
        /// <summary>
        /// Raised only for the current user's phone resource. It is true unless the phone presence
        /// state is NOT_AVAILABLE.
        /// </summary>
        internal event BooleanDelegate InternalTelephonyStatus;
        /// <summary>
        /// Raised only for the current user's pcg2 resource. It is true when the mapped presence
        /// level is online.
        /// </summary>
        internal event BooleanDelegate InternalVoiceStatus;
        /// <summary>
        /// Raised by XmppClient_RosterUpdated with the bare JID. The roster subscription state To
        /// triggers InvitationApproved, and None triggers InvitationCancelled.
        /// </summary>
        internal event JidDelegate InvitationApproved;
        internal event JidDelegate InvitationCancelled;
        internal event VoidDelegate PasswordUpdated;
        internal event System.EventHandler<FileManagementEventArgs> FileManagement;
        internal event System.EventHandler<ThumbnailEventArgs> ThumbnailManagement;
        internal event System.EventHandler<ChannelManagementEventArgs> ChannelManagement;
        internal event System.EventHandler<XmlElementEventArgs> GroupManagement;
        internal event System.EventHandler<XmlElementEventArgs> RecordingFile;
        internal event System.EventHandler<XmlElementEventArgs> OpenInvite;
        internal event System.EventHandler<XmlElementEventArgs> SupervisionGroup;
        internal event System.EventHandler<SynchroProviderStatusEventArgs> SynchroProviderStatus;
        internal event System.EventHandler<UserSettingEventArgs> UserSetting;
        internal event System.EventHandler<XmlElementEventArgs> ChannelItemManagement;
        internal event System.EventHandler<UserInvitationEventArgs> UserInvitation;
        internal event System.EventHandler<ConversationManagementEventArgs> ConversationManagement;
        /// <summary>
        /// Fed by the library's FavoriteManagement event, even though its name refers to
        /// invitations.
        /// </summary>
        internal event System.EventHandler<FavoriteManagementEventArgs> InvitationManagement;
        /// <summary>
        /// Fed by the library's RoomManagement event, and BubbleInvitation below by RoomInvitation.
        /// </summary>
        internal event System.EventHandler<RoomManagementEventArgs> BubbleManagement;
        internal event System.EventHandler<RoomInvitationEventArgs> BubbleInvitation;
        /// <summary>
        /// Raised by the room presence and room error handlers with the bubble, whether it counts
        /// as joined, and whether a new join may be tried.
        /// </summary>
        internal event BubbleAffiliationDelegate BubbleAffiliationChanged;
        internal event System.EventHandler<Sharp.Xmpp.Im.MessageEventArgs> AlertMessageReceived;
        internal event System.EventHandler<XmlElementEventArgs> AckMessageReceived;
        internal event System.EventHandler<XmlElementEventArgs> ApplicationMessageReceived;
        internal event System.EventHandler<ChatStateChangedEventArgs> ChatStateChanged;
        internal event System.EventHandler<Sharp.Xmpp.Im.MessageEventArgs> MessageReceived;
        internal event System.EventHandler<MessageDeliveryReceivedEventArgs> MessageDeliveryReceived;
        internal event System.EventHandler<MessageDeliveryReceivedEventArgs> AlertMessageDeliveryReceived;
        internal event System.EventHandler<JidEventArgs> MessagesAllRead;
        internal event System.EventHandler<MessageArchiveManagementResultEventArgs> MessageArchiveManagementResult;
        internal event System.EventHandler<XmlElementEventArgs> MessageArchiveResultsRetrieved;
        internal event System.EventHandler<JidEventArgs> MessagesAllDeleted;
        internal event System.EventHandler<CallLogItemEventArgs> CallLogItemRetrieved;
        internal event System.EventHandler<CallLogItemEventArgs> CallLogItemAdded;
        internal event System.EventHandler<CallLogResultEventArgs> CallLogResult;
        internal event System.EventHandler<CallLogReadEventArgs> CallLogRead;
        internal event System.EventHandler<CallLogItemDeletedEventArgs> CallLogItemsDeleted;
        internal event System.EventHandler<CallForwardEventArgs> CallForwardUpdated;
        internal event System.EventHandler<NomadicEventArgs> NomadicUpdated;
        internal event System.EventHandler<PbxAgentInfoEventArgs> PbxAgentInfoUpdated;
        internal event System.EventHandler<VoiceMessagesEventArgs> VoiceMessagesUpdated;
        internal event System.EventHandler<XmlElementEventArgs> CallServiceMessageReceived;
        internal event System.EventHandler<XmlElementEventArgs> PBXCallsInProgress;
        internal event System.EventHandler<XmlElementEventArgs> ConferenceUpdated;
        internal event System.EventHandler<XmlElementEventArgs> AdHocCommandReceived;
        internal event System.EventHandler<XmlElementEventArgs> HubTelephonyRoutingUpdated;
        internal event System.EventHandler<XmlElementEventArgs> HubTelephonyForwardUpdated;
        internal event System.EventHandler<XmlElementEventArgs> HubTelephonyEvent;
        internal event System.EventHandler<JingleMessageEventArgs> JingleMessageInitiationReceived;
        internal event System.EventHandler<XmlElementEventArgs> JingleIqReceived;
        internal event VoidDelegate StreamManagementFailed;
        internal event VoidDelegate StreamManagementResumed;


        #endregion

        /// <summary>
        /// No client exists until Login, so every forwarding method returns a failure value until
        /// then.
        /// </summary>
        public Xmpp(Application application)
        {
            this.log = LogFactory.CreateLogger<Xmpp>(application.LoggerPrefix);
            this.application = application;
            this.isLogged = false;
            xmppClient = null;
        }

        /// <summary>
        /// Only stored here. The proxy is copied onto the client the next time Login builds one.
        /// </summary>
        internal void SetWebProxy(WebProxy webProxy)
        {
            this.webProxy = webProxy;
        }

        /// <summary>
        /// Returns false when there is no client. Otherwise it returns the library's result. The
        /// before marker and useBulk are passed through unchanged, and the argument after before is
        /// always null.
        /// </summary>
        internal async Task<bool> RequestArchivedMessagesAsync(string jid, string queryId, int number, bool isBubble, string? before = null, bool useBulk = false)
        {
            return xmppClient is not null && await xmppClient.RequestArchivedMessagesAsync(jid, queryId, number, isBubble, before, null, useBulk);
        }

        /// <summary>
        /// Asks the server to delete the archived messages exchanged with a JID and waits for the
        /// IQ reply. On success the result is the count read from the reply; on an error reply, an
        /// unparsable reply or an unexpected IQ type it is an OPERATION_FAILED error.
        /// </summary>
        internal async Task<SdkResult<int>> DeleteAllArchivedMessagesAsync(string with, string queryId, string toJid)
        {
            if (xmppClient is null)
                return new SdkResult<int>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, [
                    "xmppClient is null",
                    "DeleteAllArchivedMessagesAsync"]));

            // The callback below completes this source, so the final await resumes only once the
            // library invokes the callback with the response IQ.
            var tcs = TaskCompletionSourceExtensions.CreateAsyncTaskSource<SdkResult<int>>();
            Action<string, Iq> callback = (id, iq) =>
            {
                SdkResult<int> result;
                // Three cases are handled. An Error IQ is a failure, a Result IQ is parsed for the
                // count, and any other IQ type is a failure that records the type it received.
                if (iq.Type == IqType.Error)
                    result = new SdkResult<int>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, [
                        "Query to delete archived messages failed",
                        "DeleteAllArchivedMessagesAsync"]));
                else if (iq.Type == IqType.Result)
                {
                    try
                    {
                        // search for <fin xmlns='urn:xmpp:mam:2' complete='true' queryid='mam@@1'><set xmlns='http://jabber.org/protocol/rsm'><max>1</max></set></fin>
                        if (iq.Data["fin"] != null && iq.Data["fin"]["set"] != null && iq.Data["fin"]["set"]["count"] != null)
                            result = new SdkResult<int>(Int32.Parse(iq.Data["fin"]["set"]["count"].InnerText));
                        else
                            result = new SdkResult<int>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, [
                                "Cannot parse the Query result",
                                "DeleteAllArchivedMessages"]));
                    }
                    catch (Exception)
                    {
                        result = new SdkResult<int>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, [
                            "Cannot parse the Query result - exception",
                            "DeleteAllArchivedMessages"]));
                    }
                }
                else
                    result = new SdkResult<int>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, [
                        $"Bad Query type returned:[{iq.Type}]",
                        "DeleteAllArchivedMessages"]));
                // TrySetResult rather than SetResult, so a second invocation of the callback does
                // not throw but leaves the first result in place.
                tcs.TrySetResult(result);
            };

            xmppClient?.DeleteAllArchivedMessages(with, queryId, toJid, callback);
            return await tcs.Task;
        }

        /// <summary>
        /// Returns false without a client. The paging marker before is passed through and the
        /// argument after it is always null.
        /// </summary>
        internal async Task<bool> RequestCallLogsAsync(string queryId, int number, string? before = null)
        {
            return xmppClient is not null && await xmppClient.RequestCallLogsAsync(queryId, number, before, null);
        }

        /// <summary>
        /// Reflects only the Connected flag of the last connection status event, or false after
        /// CloseXmppClient.
        /// </summary>
        internal bool IsLogged()
        {
            return isLogged;
        }

        /// <summary>
        /// Must be called before Login, because Login reads these values to build the websocket URI
        /// and passes the resource id to Connect. Null values are written as empty text by
        /// string.Format.
        /// </summary>
        internal void SetClientInfo(string clientName, string clientVersion, string clientResourceId)
        {
            this.clientName = clientName;
            this.clientVersion = clientVersion;
            this.clientResourceId = clientResourceId;
        }

        /// <summary>
        /// Replaces any existing client with a new one, so at most one client is alive at a time.
        /// An exception from the build or connect steps is logged and not rethrown, so the caller
        /// learns the outcome only through the ConnectionStatus event.
        /// </summary>
        internal void Login(string hostName, string domain, string loginName, string password, bool useStreamManagement, string resumeId, uint lastStanzaReceivedHandled, uint lastStanzaSentHandled)
        {
            try
            {
                // Closing first detaches the handlers from the old client and resets
                // eventsManaged, which lets SetEventsToManage below attach them to the new client.
                if (xmppClient is not null)
                    this.CloseXmppClient();

                this.hostName = hostName;
                currentContactJid = loginName;
                currentContactBasicNodeJid = Util.GetBasicNodeJid(currentContactJid);

                var webSocketUri = string.Format("wss://{0}//websocket?x-rainbow-client={1}&x-rainbow-client-version={2}&x-rainbow-xmpp-dom={3}", hostName, clientName, clientVersion, domain);
                log.LogDebug("Web socket URI: [{wsuri}]", [webSocketUri]);
                // 5222 is the standard XMPP client port. UseWebSocket and WebSocketUri are set
                // further down, before Connect is called.
                xmppClient = new XmppClient(hostName, domain, currentContactBasicNodeJid, password,
                                   5222,
                                   true,
                                   null,
                                   application.LoggerPrefix);
                // The resume id and the two stanza counters come from the caller.
                // GetResumeStreamInfo returns this same triple from a live client, or an empty id
                // and zero counters when there is no client.
                xmppClient.EnableStreamManagement(useStreamManagement);
                xmppClient.ResumeStreamManagement(resumeId, lastStanzaReceivedHandled, lastStanzaSentHandled);
                xmppClient.WebProxy = webProxy;
                xmppClient.UseWebSocket = true;
                xmppClient.WebSocketUri = webSocketUri;
                // Handlers are attached before Connect so that the first connection status event
                // already reaches XmppClient_ConnectionStatus.
                SetEventsToManage();
                xmppClient.Connect(clientResourceId);
            }
            catch (Exception ex)
            {
                log.LogError($"[Login] Exception:[{ex}]");
            }
        }

        /// <summary>
        /// Binds each library event to one handler of this class. RemoveEventsManaged must detach
        /// the same pairs, so any event added here has to be added there too.
        /// </summary>
        private void SetEventsToManage()
        {
            // Returns early when the handlers are already attached. This prevents a duplicate
            // subscription and doubled events.
            if (eventsManaged)
            {
                return;
            }
            eventsManaged = true;

            if (xmppClient is null)
                return;

            xmppClient.ConnectionStatus += this.XmppClient_ConnectionStatus;
            xmppClient.VCardChanged += this.XmppClient_VCardChanged;
            xmppClient.RosterUpdated += this.XmppClient_RosterUpdated;
            xmppClient.StatusChanged += this.XmppClient_StatusChanged;
            xmppClient.GroupPresenceChanged += this.XmppClient_GroupPresenceChanged;
            xmppClient.GroupMucError += this.XmppClient_GroupMucError;
            xmppClient.UserInvitation += this.XmppClient_UserInvitation;
            xmppClient.ConversationManagement += this.XmppClient_ConversationManagement;
            xmppClient.FavoriteManagement += this.XmppClient_FavoriteManagement;
            xmppClient.RoomManagement += this.XmppClient_RoomManagement;
            xmppClient.RoomInvitation += this.XmppClient_RoomInvitation;
            xmppClient.PasswordUpdated += this.XmppClient_PasswordUpdated;
            xmppClient.FileManagement += this.XmppClient_FileManagement;
            xmppClient.ThumbnailManagement += this.XmppClient_ThumbnailManagement;
            xmppClient.ChannelManagement += this.XmppClient_ChannelManagement;
            xmppClient.ChanneItemManagement += this.XmppClient_ChanneItemManagement;
            xmppClient.GroupManagement += this.XmppClient_GroupManagement;
            xmppClient.RecordingFile += this.XmppClient_RecordingFile;
            xmppClient.OpenInvite += this.XmppClient_OpenInvite;
            xmppClient.SupervisionGroup += this.XmppClient_SupervisionGroup;
            xmppClient.SynchroProviderStatus += this.XmppClient_SynchroProviderStatus;
            xmppClient.UserSetting += this.XmppClient_UserSetting;
            xmppClient.ChatStateChanged += this.XmppClient_ChatStateChanged;
            xmppClient.Message += this.XmppClient_Message;
            xmppClient.MessageDeliveryReceived += this.XmppClient_MessageDeliveryReceived;
            xmppClient.MessagesAllRead += this.XmppClient_MessagesAllRead;
            xmppClient.AlertMessageDeliveryReceived += this.XmppClient_AlertMessageDeliveryReceived;
            xmppClient.AckMessage += this.XmppClient_AckMessage;
            xmppClient.ApplicationMessage += this.XmppClient_ApplicationMessage;
            xmppClient.MessageArchiveResultsRetrieved += this.XmppClient_MessageArchiveResultsRetrieved;
            xmppClient.MessageArchiveManagementResult += this.XmppClient_MessageArchiveManagementResult;
            xmppClient.MessagesAllDeleted += this.XmppClient_MessagesAllDeleted;
            xmppClient.AlertMessage += this.XmppClient_AlertMessage;
            xmppClient.CallLogItemRetrieved += this.XmppClient_CallLogItemRetrieved;
            xmppClient.CallLogResult += this.XmppClient_CallLogResult;
            xmppClient.CallLogRead += this.XmppClient_CallLogRead;
            xmppClient.CallLogItemsDeleted += this.XmppClient_CallLogItemsDeleted;
            xmppClient.CallLogItemAdded += this.XmppClient_CallLogItemAdded;
            xmppClient.NomadicUpdated += this.XmppClient_NomadicUpdated;
            xmppClient.CallForwardUpdated += this.XmppClient_CallForwardUpdated;
            xmppClient.PbxAgentInfoUpdated += this.XmppClient_PbxAgentInfoUpdated;
            xmppClient.VoiceMessagesUpdated += this.XmppClient_VoiceMessagesUpdated;
            xmppClient.CallServiceMessageReceived += this.XmppClient_CallServiceMessageReceived;
            xmppClient.PBXCallsInProgress += this.XmppClient_PBXCallsInProgress;
            xmppClient.HubTelephonyForwardUpdated += this.XmppClient_HubTelephonyForwardUpdated;
            xmppClient.HubTelephonyRoutingUpdated += this.XmppClient_HubTelephonyRoutingUpdated;
            xmppClient.HubTelephonyEvent += this.XmppClient_HubTelephonyEvent;
            xmppClient.ConferenceUpdated += this.XmppClient_ConferenceUpdated;
            xmppClient.AdHocCommandReceived += this.XmppClient_AdHocCommandReceived;
            xmppClient.JingleMessageInitiationReceived += this.XmppClient_JingleMessageInitiationReceived;
            xmppClient.JingleIqReceived += this.XmppClient_JingleIqReceived;
            xmppClient.StreamManagementFailed += this.XmppClient_StreamManagementFailed;
            xmppClient.StreamManagementResumed += this.XmppClient_StreamManagementResumed;
        }

        /// <summary>
        /// Exact mirror of SetEventsToManage. It resets the flag first so that a later Login can
        /// attach the handlers again.
        /// </summary>
        private void RemoveEventsManaged()
        {
            if (!eventsManaged)
            {
                return;
            }
            eventsManaged = false;

            if (xmppClient is null)
                return;

            xmppClient.ConnectionStatus -= this.XmppClient_ConnectionStatus;
            xmppClient.VCardChanged -= this.XmppClient_VCardChanged;
            xmppClient.RosterUpdated -= this.XmppClient_RosterUpdated;
            xmppClient.StatusChanged -= this.XmppClient_StatusChanged;
            xmppClient.GroupPresenceChanged -= this.XmppClient_GroupPresenceChanged;
            xmppClient.GroupMucError -= this.XmppClient_GroupMucError;
            xmppClient.UserInvitation -= this.XmppClient_UserInvitation;
            xmppClient.ConversationManagement -= this.XmppClient_ConversationManagement;
            xmppClient.FavoriteManagement -= this.XmppClient_FavoriteManagement;
            xmppClient.RoomManagement -= this.XmppClient_RoomManagement;
            xmppClient.RoomInvitation -= this.XmppClient_RoomInvitation;
            xmppClient.PasswordUpdated -= this.XmppClient_PasswordUpdated;
            xmppClient.FileManagement -= this.XmppClient_FileManagement;
            xmppClient.ThumbnailManagement -= this.XmppClient_ThumbnailManagement;
            xmppClient.ChannelManagement -= this.XmppClient_ChannelManagement;
            xmppClient.ChanneItemManagement -= this.XmppClient_ChanneItemManagement;
            xmppClient.GroupManagement -= this.XmppClient_GroupManagement;
            xmppClient.RecordingFile -= this.XmppClient_RecordingFile;
            xmppClient.OpenInvite -= this.XmppClient_OpenInvite;
            xmppClient.SupervisionGroup -= this.XmppClient_SupervisionGroup;
            xmppClient.SynchroProviderStatus -= this.XmppClient_SynchroProviderStatus;
            xmppClient.UserSetting -= this.XmppClient_UserSetting;
            xmppClient.ChatStateChanged -= this.XmppClient_ChatStateChanged;
            xmppClient.Message -= this.XmppClient_Message;
            xmppClient.MessageDeliveryReceived -= this.XmppClient_MessageDeliveryReceived;
            xmppClient.MessagesAllRead -= this.XmppClient_MessagesAllRead;
            xmppClient.AlertMessageDeliveryReceived -= this.XmppClient_AlertMessageDeliveryReceived;
            xmppClient.AckMessage -= this.XmppClient_AckMessage;
            xmppClient.ApplicationMessage -= this.XmppClient_ApplicationMessage;
            xmppClient.MessageArchiveResultsRetrieved -= this.XmppClient_MessageArchiveResultsRetrieved;
            xmppClient.MessageArchiveManagementResult -= this.XmppClient_MessageArchiveManagementResult;
            xmppClient.MessagesAllDeleted -= this.XmppClient_MessagesAllDeleted;
            xmppClient.AlertMessage -= this.XmppClient_AlertMessage;
            xmppClient.CallLogItemRetrieved -= this.XmppClient_CallLogItemRetrieved;
            xmppClient.CallLogResult -= this.XmppClient_CallLogResult;
            xmppClient.CallLogRead -= this.XmppClient_CallLogRead;
            xmppClient.CallLogItemsDeleted -= this.XmppClient_CallLogItemsDeleted;
            xmppClient.CallLogItemAdded -= this.XmppClient_CallLogItemAdded;
            xmppClient.NomadicUpdated -= this.XmppClient_NomadicUpdated;
            xmppClient.CallForwardUpdated -= this.XmppClient_CallForwardUpdated;
            xmppClient.PbxAgentInfoUpdated -= this.XmppClient_PbxAgentInfoUpdated;
            xmppClient.VoiceMessagesUpdated -= this.XmppClient_VoiceMessagesUpdated;
            xmppClient.CallServiceMessageReceived -= this.XmppClient_CallServiceMessageReceived;
            xmppClient.PBXCallsInProgress -= this.XmppClient_PBXCallsInProgress;
            xmppClient.HubTelephonyForwardUpdated -= this.XmppClient_HubTelephonyForwardUpdated;
            xmppClient.HubTelephonyRoutingUpdated -= this.XmppClient_HubTelephonyRoutingUpdated;
            xmppClient.HubTelephonyEvent -= this.XmppClient_HubTelephonyEvent;
            xmppClient.ConferenceUpdated -= this.XmppClient_ConferenceUpdated;
            xmppClient.AdHocCommandReceived -= this.XmppClient_AdHocCommandReceived;
            xmppClient.JingleMessageInitiationReceived -= this.XmppClient_JingleMessageInitiationReceived;
            xmppClient.JingleIqReceived -= this.XmppClient_JingleIqReceived;
            xmppClient.StreamManagementFailed -= this.XmppClient_StreamManagementFailed;
            xmppClient.StreamManagementResumed -= this.XmppClient_StreamManagementResumed;
        }

        /// <summary>
        /// Handlers are removed before the client is closed, so any event the library raises while
        /// closing is not forwarded. The client field is then cleared, and the connection flag is
        /// reset.
        /// </summary>
        internal void CloseXmppClient(bool normalClosure = true)
        {
            RemoveEventsManaged();

            xmppClient?.Close(normalClosure);
            xmppClient = null;
            isLogged = false;
            // On an abnormal closure, the disconnected/error state is raised here because the
            // library handler that would normally report it is no longer attached.
            if (!normalClosure)
            {
                // We must raise an event to inform that our Rainbow SDK is not connected anymore
                Util.RaiseEvent(() => this.ConnectionStatus, application, new ConnectionState("disconnected", "error"));
            }
        }

        internal string GetResourceId()
        {
            return clientResourceId;
        }

        /// <summary>
        /// The nickname is the full login name, a slash and the resource id. For example, user@d
        /// with resource r1 gives user@d/r1. Returns false without a client.
        /// </summary>
        internal async Task<bool> JoinBubbleAsync(string roomJid)
        {
            var nickName = currentContactJid + "/" + clientResourceId;
            return xmppClient is not null && await xmppClient.JoinRoomAsync(roomJid, nickName);
        }

        /// <summary>
        /// Maps the SDK presence level onto an XMPP availability and status message. offline and xa
        /// become Xa. away with details inactive becomes Away with no message, and any other away
        /// becomes Xa with the message away. dnd and busy become Dnd with the details as the
        /// message. Any other level stays Online.
        /// </summary>
        internal async Task<bool> SetPresenceLevelAsync(string presenceLevel, string details = "", int priority = 5)
        {
            bool result = false;

            if (xmppClient is not null)
            {
                var availability = Availability.Online;
                string personalMessage = "";
                if ((presenceLevel == "offline") || (presenceLevel == "xa"))
                    availability = Availability.Xa;
                else if (presenceLevel == "away")
                {
                    if (details == "inactive")
                    {
                        availability = Availability.Away;
                        personalMessage = "";
                    }
                    else
                    {
                        availability = Availability.Xa;
                        personalMessage = "away";
                    }
                }
                else if ((presenceLevel == "dnd") || (presenceLevel == "busy"))
                {
                    availability = Availability.Dnd;
                    personalMessage = details;
                }

                XmlElement xmlElement = null;
                bool needToSendIqForMonitoring = false;
                var companyId = "";
                // Taken only on the first call after a connect. It builds an application element
                // from the SDK's app id, user id, client name and short version, and sends it with
                // this presence.
                if (this.needToSendFirstPresenceLevel)
                {
                    this.needToSendFirstPresenceLevel = false;

                    companyId = this.application.GetContacts().GetCurrentCompanyId();
                    var userId = this.application.GetContacts().GetCurrentContactId();
                    var appId = this.application.applicationId;
                    var appName = this.application.clientName;
                    var shortClientVersion = this.application.shortClientVersion;

                    xmlElement = Xml.Element("application", "jabber:iq:application");
                    Xml.Child(xmlElement, Xml.Text(Xml.Element("appid"), appId));
                    Xml.Child(xmlElement, Xml.Text(Xml.Element("userid"), userId));
                    Xml.Child(xmlElement, Xml.Text(Xml.Element("xrbclient"), appName));
                    Xml.Child(xmlElement, Xml.Text(Xml.Element("xrbversion"), shortClientVersion));
                    // The company id is added, and monitoring is enabled, only when a company id
                    // is known. Monitoring also needs the restrictions to report IsMonitorable.
                    if (!string.IsNullOrEmpty(companyId))
                    {
                        Xml.Child(xmlElement, Xml.Text(Xml.Element("companyid"), companyId));
                        needToSendIqForMonitoring = this.application.Restrictions.IsMonitorable;
                    }
                    else
                    {
                        log.LogWarning("[SetPresenceLevel] We don't have a valid Company Id !");
                    }

                    this.needToSendFirstPresenceLevel = false;
                    log.LogInformation("[SetPresenceLevel]  First presence level taken into account");
                }

                // An empty message is passed to the library as null rather than as an empty
                // string.
                if (personalMessage == "")
                    personalMessage = null;

                // The priority is cast to sbyte without a range check, so values outside -128 to
                // 127 wrap around. For example, 200 becomes -56.
                result = xmppClient is not null && await xmppClient.SetStatusAsync(availability, personalMessage, (sbyte)priority, xmlElement);

                // The monitoring request is sent only after the presence succeeded. Its success
                // then replaces the result, so a failed request makes the method return false even
                // though the presence went out.
                if (result && needToSendIqForMonitoring)
                {
                    /*
                    <iq type="set" id="12">
                        <enable xmlns="urn:xmpp:monitoring:0" companyid="...">
                        </enable>
                    </iq>
                    */
                    var enableMonitoring = Xml.Element("enable", "urn:xmpp:monitoring:0");
                    enableMonitoring.SetAttribute("companyid", companyId);
                    // No recipient is given, and the sender is the own full JID. It waits up to 60
                    // seconds for the reply.
                    var resultIq = await SendIqRequestAsync(IqType.Set, null, currentContactJid + "/" + clientResourceId, enableMonitoring, msDelay: 60000);
                    result = resultIq.Success;
                }          
            }

            return result;
        }

        /// <summary>
        /// Turns the library's boolean into an SdkResult. A missing client and a false result both
        /// give the same OPERATION_FAILED error.
        /// </summary>
        internal async Task<SdkResult<bool>> SetChatStateAsync(string jid, MessageType type, ChatState chatState)
        {
            var result = xmppClient is not null && await xmppClient.SetChatStateAsync(jid, type, chatState);
            if (result)
                return new SdkResult<bool>(true);

            return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, [
                        "Cannot set chat state",
                        "SetChatStateAsync"]));
        }

        /// <summary>
        /// A conversation type of exactly user selects a one-to-one chat, and any other value
        /// selects groupchat. isActive maps to Active or Inactive.
        /// </summary>
        internal async Task<SdkResult<bool>> SendIsActiveInConversationAsync(string jid, string conversationType, bool isActive)
        {
            var type = conversationType == "user" ? MessageType.Chat : MessageType.Groupchat;
            return await SetChatStateAsync(jid, type, isActive ? ChatState.Active : ChatState.Inactive);
        }

        /// <summary>
        /// Same type rule as above. isTyping maps to Composing, and false maps to Paused.
        /// </summary>
        internal async Task<SdkResult<bool>> SendIsTypingInConversationAsync(string jid, string conversationType, bool isTyping)
        {
            var type = conversationType == "user" ? MessageType.Chat : MessageType.Groupchat;
            return await SetChatStateAsync(jid, type, isTyping ? ChatState.Composing : ChatState.Paused);
        }

        /// <summary>
        /// Sends an IQ and waits for the response for up to msDelay milliseconds. A delay below 200
        /// is rejected before the client is checked. An Error reply becomes OPERATION_FAILED, and
        /// any other reply returns its data element.
        /// </summary>
        internal async Task<SdkResult<XmlElement>> SendIqRequestAsync(IqType type, string toFullJid, string fromFullJid, XmlElement data, int msDelay = 60 * 1000)
        {
            if (msDelay < 200)
            {
                return new SdkResult<XmlElement>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, [
                    "msDelay must not be lesser than 200",
                    "SendIqRequestAsync"]));
            }

            if (xmppClient is null)
            {
                return new SdkResult<XmlElement>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, [
                    "xmppClient is null",
                    "SendIqRequestAsync"]));
            }

            // The first element of the returned tuple is discarded; only the response IQ is
            // inspected.
            var (_, iq) = await xmppClient.IqRequestAsync(type, toFullJid, fromFullJid, data, customNameSpace: null, msDelay: msDelay);
            if (iq.Type == IqType.Error)
            {
                return new SdkResult<XmlElement>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, [
                    "IqType.Error ha been returned",
                    "SendIqRequestAsync"]));
            }

            return new SdkResult<XmlElement>(iq.Data);
        }

        /// <summary>
        /// Answers an incoming IQ using its id. Returns false without a client.
        /// </summary>
        internal async Task<bool> SendIqResponseAsync(IqType type, string id, string toFullJid, string fromFullJid, System.Xml.XmlElement data)
        {
            return xmppClient is not null && await xmppClient.IqResponseAsync(type, id, toFullJid, fromFullJid, data, customNameSpace: null);
        }

        /// <summary>
        /// Builds the outgoing stanza from the model message. It is passed by ref because
        /// message.Content is replaced with the output of Util.StringWithCDATA, and the caller
        /// keeps that change. Extension children are appended in a fixed order: storage hint,
        /// forwarded, headers, mention, geoloc, correction, answeredMsg, then alternative contents.
        /// </summary>
        internal Sharp.Xmpp.Im.Message BuildXmppMessage(ref Model.Message message, bool useMessageEditionAndDeletionV2)
        {
            Dictionary<string, string> attributes = null;
            if (message.FileAttachment is not null)
            {
                // The attachment URL joins https, hostName, the file server files path and the
                // attachment id. The attachment's mime type, name and size are added as further
                // attributes.
                attributes = new Dictionary<string, string> {
                    { "url", "https://" + hostName + "/api/rainbow/fileserver/v1.0/files/" + message.FileAttachment.Id },
                    { "mime", message.FileAttachment.MimeType },
                    { "filename", message.FileAttachment.Name },
                    { "size", message.FileAttachment.Size.ToString() }
                };
            }

            // A message that has a bubble JID is sent as groupchat; otherwise it is sent as chat.
            var messageType = (message.InBubbleJid is null) ? MessageType.Chat : MessageType.Groupchat;
            message.Content = Util.StringWithCDATA(message.Content);
            var imMessage = new Sharp.Xmpp.Im.Message(message.ToJid, message.Content, subject: null, thread: null, type: messageType,
                                                      language: null, attributes: attributes)
            {
                Id = message.Id
            };

            var xmlElement = imMessage.Data;
            var doc = xmlElement.OwnerDocument;

            // https://xmpp.org/extensions/xep-0334.html : Messages Processing Hints
            XmlElement storageHint;
            // Store, NoStore and NoPermanentStore each map to their own processing hint. Any other
            // mode falls back to store, so every stanza carries exactly one hint.
            if (message.MessageStorageMode == SdkMessageStorageMode.Store)
                storageHint = doc.CreateElement("store", "urn:xmpp:hints");
            else if (message.MessageStorageMode == SdkMessageStorageMode.NoStore)
                storageHint = doc.CreateElement("no-store", "urn:xmpp:hints");
            else if (message.MessageStorageMode == SdkMessageStorageMode.NoPermanentStore)
                storageHint = doc.CreateElement("no-permanent-store", "urn:xmpp:hints");
            else
                storageHint = doc.CreateElement("store", "urn:xmpp:hints");

            // Append to parent Element.
            xmlElement.AppendChild(storageHint);

            // A forward needs both the flag and the original stanza. ImportNode makes a deep copy
            // in this stanza's document, because an XmlDocument cannot append a node owned by
            // another document.
            if (message.IsForwarded && message.OriginalXmppMessage is not null)
            {
                var forwarded = doc.CreateElement("forwarded", "urn:xmpp:forward:0");
                xmlElement.AppendChild(forwarded);
                forwarded.AppendChild(doc.ImportNode(message.OriginalXmppMessage, true));
            }

            // Standard urgency adds nothing. Any other value adds a shim header named Urgency
            // whose text is the enum member name in lower case.
            if (message.Urgency != MessageUrgencyType.Std)
            {
                var headers = doc.CreateElement("headers", "http://jabber.org/protocol/shim");
                xmlElement.AppendChild(headers);

                var header = doc.CreateElement("header");
                header.SetAttribute("name", "Urgency");
                header.InnerText = message.Urgency.ToString("g").ToLower();
                headers.AppendChild(header);
            }

            // https://xmpp.org/extensions/xep-0372.html : Mentions
            if ((message.Mentions is not null) && (message.Mentions.Count > 0))
            {
                var mention = doc.CreateElement("mention", "urn:xmpp:attention:0");
                foreach (var userJid in message.Mentions)
                {
                    var jidTag = doc.CreateElement("jid");
                    jidTag.InnerText = userJid;
                    mention.AppendChild(jidTag);
                }
                xmlElement.AppendChild(mention);
            }

            // https://xmpp.org/extensions/xep-0080.html
            if (message.Geolocation is not null)
            {
                // The datum is written only when it is set. Latitude and longitude are always
                // written with the invariant culture, so the decimal separator is a dot, as in
                // 48.85 rather than 48,85. An altitude of exactly 0.0 is omitted.
                var geoloc = doc.CreateElement("geoloc", "http://jabber.org/protocol/geoloc");

                if (message.Geolocation.Datum is not null)
                {
                    var datum = doc.CreateElement("datum");
                    datum.InnerText = message.Geolocation.Datum;
                    geoloc.AppendChild(datum);
                }

                var lat = doc.CreateElement("lat");
                lat.InnerText = message.Geolocation.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
                geoloc.AppendChild(lat);

                var lon = doc.CreateElement("lon");
                lon.InnerText = message.Geolocation.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
                geoloc.AppendChild(lon);

                if (message.Geolocation.Altitude != 0.0)
                {
                    var alt = doc.CreateElement("alt");
                    alt.InnerText = message.Geolocation.Altitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    geoloc.AppendChild(alt);
                }

                xmlElement.AppendChild(geoloc);
            }

            // https://xmpp.org/extensions/xep-0308.html
            if (useMessageEditionAndDeletionV2)
            {
                //<message from='juliet@capulet.lit/balcony'
                //         to='romeo@montague.lit/orchard'
                //         type='chat'>
                //  <deleted xmlns='urn:xmpp:message-correct:0'/>
                //</message> 
                if (message.Deleted)
                {
                    var deleted = doc.CreateElement("deleted", "urn:xmpp:message-correct:0");
                    xmlElement.AppendChild(deleted);
                }
                // <message from='juliet@capulet.lit/balcony'
                //         id='msgtoreplace'
                //         to='romeo@montague.lit/orchard'
                //         type='chat'>
                //  <body> usefull if new message is just one content ...
                //  <modified xmlns='urn:xmpp:message-correct:0'/>
                //</message>
                else if (message.Modified)
                {
                    var replace = doc.CreateElement("modified", "urn:xmpp:message-correct:0");
                    xmlElement.AppendChild(replace);
                }
            }
            else if (message.ReplaceId is not null)
            {
                imMessage.Id = message.ReplaceId;
                var replace = doc.CreateElement("replace", "urn:xmpp:message-correct:0");
                replace.SetAttribute("id", message.Id);
                xmlElement.AppendChild(replace);
            }

            // https://xmpp.org/extensions/xep-0033.html Extended Stanza Addressing 
            if (message.ReplyMessage is not null)
            {
                var answeredMsg = doc.CreateElement("answeredMsg");
                answeredMsg.SetAttribute("stamp", message.ReplyMessage.Stamp);
                answeredMsg.InnerText = message.ReplyMessage.Id;
                xmlElement.AppendChild(answeredMsg);
            }

            // https://xmpp.org/extensions/xep-0367.html
            if (message.AlternativeContent  is not null)
            {
                // Each alternative content becomes its own content element, in list order, with
                // its text passed through Util.StringWithCDATA like the body.
                foreach (MessageAlternativeContent altContent in message.AlternativeContent)
                {
                    var content = doc.CreateElement("content", "urn:xmpp:content");
                    content.SetAttribute("type", altContent.Type);
                    content.InnerText = Util.StringWithCDATA(altContent.Content);
                    xmlElement.AppendChild(content);
                }
            }

            // Logs the finished stanza at debug level, before any send.
            log.LogDebug("[BuildXmppMessage] imMessage:[{imMessage}]", Xml.ToXmlString(imMessage.Data, false));
            
            return imMessage;
        }

        /// <summary>
        /// Sends a stanza built by BuildXmppMessage. Returns false without a client.
        /// </summary>
        internal async Task<bool> SendXmppMessageAsync(Sharp.Xmpp.Im.Message imMessage)
        {
            return xmppClient is not null && await xmppClient.SendMessageAsync(imMessage);
        }

        /// <summary>
        /// A conversation type of user maps to Chat, exactly Headline maps to Headline, and
        /// anything else maps to Groupchat. A non-zero span delays the send. A missing client and a
        /// false result both give the same error.
        /// </summary>
        internal async Task<SdkResult<bool>> MarkMessageAsReadAsync(string jid, string messageId, string conversationType, TimeSpan span=default)
        {
            MessageType type = conversationType switch
            {
                "user" => MessageType.Chat,
                "Headline" => MessageType.Headline,
                _ => MessageType.Groupchat,
            };
            if (span != TimeSpan.Zero)
                await Task.Delay(span);
            var result = xmppClient is not null && await xmppClient.MarkMessageAsReadAsync(jid, messageId, type);
            if (result)
                return new SdkResult<bool>(true);

            return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, [
                    "cannot mark message as read",
                    "MarkMessageAsReadAsync"]));
        }


        /// <summary>
        /// Same type mapping and optional delay as MarkMessageAsReadAsync, but it sends a received
        /// marker instead of a read marker.
        /// </summary>
        internal async Task<SdkResult<bool>> MarkMessageAsReceivedAsync(string jid, string messageId, string conversationType, TimeSpan span = default)
        {
            MessageType type = conversationType switch
            {
                "user" => MessageType.Chat,
                "Headline" => MessageType.Headline,
                _ => MessageType.Groupchat,
            };
            if (span != TimeSpan.Zero)
                await Task.Delay(span);
            var result = xmppClient is not null && await xmppClient.MarkMessageAsReceiveAsync(jid, messageId, type);
            if (result)
                return new SdkResult<bool>(true);

            return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, [
                    "cannot mark message as receive",
                    "MarkMessageAsReceivedAsync"]));
        }

        /// <summary>
        /// Thin forwarder, like the call log and PBX methods below. Each returns false when there
        /// is no client, and otherwise returns the library's boolean.
        /// </summary>
        internal async Task<bool> SendJingleMessageAsync(JingleMessage jingleMessage)
        {
            return xmppClient is not null && await xmppClient.SendJingleMessageAsync(jingleMessage);
        }

        internal async Task<bool> DeleteCallLogAsync(string callId)
        {
            return xmppClient is not null && await xmppClient.DeleteCallLogAsync(callId);
        }

        internal async Task<bool> DeleteCallsLogForContactAsync(string jid)
        {
            return xmppClient is not null && await xmppClient.DeleteCallsLogForContactAsync(jid);
        }

        internal async Task<bool> DeleteAllCallsLogAsync()
        {
            return xmppClient is not null && await xmppClient.DeleteAllCallsLogAsync();
        }

        internal async Task<bool> MarkCallLogAsReadAsync(string callId)
        {
            return xmppClient is not null && await xmppClient.MarkCallLogAsReadAsync(callId);
        }

        /// <summary>
        /// The to argument is passed unchanged to the library.
        /// </summary>
        internal async Task<bool> AskPbxAgentInfoAsync(string to)
        {
            return xmppClient is not null && await xmppClient.AskPbxAgentInfoAsync(to);
        }

        internal async Task<bool> AskVoiceMessagesNumberAsync(string to)
        {
            return xmppClient is not null && await xmppClient.AskVoiceMessagesNumberAsync(to);
        }

        internal async Task<bool> AskPBXCallsInProgressAsync(string to, bool onSecondary)
        {
            return xmppClient is not null && await xmppClient.AskPBXCallsInProgressAsync(to, onSecondary);
        }

        /// <summary>
        /// Reads the stream-management resume triple from the live client. Without a client it
        /// returns an empty id and zero counters, so callers always get defined out values.
        /// </summary>
        internal void GetResumeStreamInfo(out string resumeId, out uint lastStanzaReceivedHandled, out uint lastStanzaSentHandled)
        {
            if (xmppClient is not null)
            {
                xmppClient.GetResumeStreamInfo(out resumeId, out lastStanzaReceivedHandled, out lastStanzaSentHandled); ;
            }
            else
            {
                resumeId = "";
                lastStanzaReceivedHandled = 0;
                lastStanzaSentHandled = 0;
            }
        }

        #region XMPP events management

        /// <summary>
        /// Pass-through handler, like most handlers below. It re-raises the library's arguments
        /// with this class as the sender.
        /// </summary>
        private void XmppClient_MessageArchiveManagementResult(object sender, MessageArchiveManagementResultEventArgs e)
        {
            Util.Raise(this.MessageArchiveManagementResult, this, e);
        }

        private void XmppClient_MessagesAllDeleted(object sender, JidEventArgs e)
        {
            Util.Raise(this.MessagesAllDeleted, this, e);
        }

        private void XmppClient_MessageArchiveResultsRetrieved(object sender, XmlElementEventArgs e)
        {
            Util.Raise(this.MessageArchiveResultsRetrieved, this, e);
        }

        private void XmppClient_MessageDeliveryReceived(object sender, MessageDeliveryReceivedEventArgs e)
        {
            Util.Raise(this.MessageDeliveryReceived, this, e);
        }

        private void XmppClient_AlertMessageDeliveryReceived(object sender, MessageDeliveryReceivedEventArgs e)
        {
            Util.Raise(this.AlertMessageDeliveryReceived, this, e);
        }

        private void XmppClient_AckMessage(object sender, XmlElementEventArgs e)
        {
            Util.Raise(this.AckMessageReceived, this, e);
        }

        private void XmppClient_ApplicationMessage(object sender, XmlElementEventArgs e)
        {
            Util.Raise(this.ApplicationMessageReceived, this, e);
        }

        private void XmppClient_MessagesAllRead(object sender, JidEventArgs e)
        {
            Util.Raise(this.MessagesAllRead, this, e);
        }

        /// <summary>
        /// Incoming chat messages are forwarded as the library's MessageEventArgs, without
        /// conversion.
        /// </summary>
        private void XmppClient_Message(object sender, Sharp.Xmpp.Im.MessageEventArgs e)
        {
            Util.Raise(this.MessageReceived, this, e);
        }

        private void XmppClient_AlertMessage(object sender, Sharp.Xmpp.Im.MessageEventArgs e)
        {
            Util.Raise(this.AlertMessageReceived, this, e);
        }

        private void XmppClient_ChatStateChanged(object sender, ChatStateChangedEventArgs e)
        {
            Util.Raise(this.ChatStateChanged, this, e);
        }

        /// <summary>
        /// Turns a library presence into Model.Presence events. The bare JID is rebuilt as
        /// node@domain, and the resource tells which presence context the update belongs to.
        /// </summary>
        private void XmppClient_StatusChanged(object sender, StatusEventArgs e)
        {
            var contextResource = e.Jid.Resource;
            var jid = string.Format("{0}@{1}", e.Jid.Node, e.Jid.Domain);
            var presenceLevel = Util.AvailabilityToString(e.Status.Availability);
            var presenceDetails = "";

            var node = Util.GetJidNode(jid);
            var basicJid = Util.GetBasicNodeJid(jid);

            // Presences from room JIDs are ignored here. Room joins and leaves are handled by
            // XmppClient_GroupPresenceChanged.
            if (node.StartsWith("room_"))
            {
                return;
            }

            // When the availability maps to an empty level, nothing is raised.
            if (!string.IsNullOrEmpty(presenceLevel))
            {

                // Need to check if it's bubble / user / Phone ?
                if (node != basicJid)
                {
                    presenceDetails = e.Jid.Resource;

                    // For the calendar context, chat is renamed online, and the status message and
                    // Until date are kept.
                    if (presenceDetails == "calendar")
                    {
                        // hacky to fit with the CSTA handler
                        if (presenceLevel == "chat")
                            presenceLevel = "online";

                        var presence = new Model.Presence((basicJid == currentContactBasicNodeJid), null, basicJid, presenceDetails, e.Status.Apply, DateTime.UtcNow,
                            presenceLevel, e.Status.Message, e.Status.Until, "");
                        Util.RaiseEvent(() => this.PresenceUpdated, application, presence);
                    }
                    else if (presenceDetails == "phone")
                    {
                        // "availability='dnd'>\r\n        <status>1</status>\r\n        <priority>5</priority>\r\n      <event>NOT_AVAILABLE</event>\r\n      <device>TABLET</device>
                        // "availability=\"chat\">\r\n        <status>1</status>\r\n        <priority>5</priority>\r\n      <event>AVAILABLE</event>\r\n      <device>DESKTOP</device>
                        if (presenceLevel == "chat")
                        {
                            // The notification will be sent for both a change in state or in device
                            var presence = Model.Presence.PresencePhone((basicJid == currentContactBasicNodeJid), null, jid, e.Status.Message);
                            Util.RaiseEvent(() => this.PresenceUpdated, application, presence);
                            if (basicJid == currentContactBasicNodeJid)
                            {
                                Util.RaiseEvent(() => this.InternalTelephonyStatus, application, presence.PresencePhoneState != "NOT_AVAILABLE");
                            }
                        }
                    }
                    else if (presenceDetails == "pcg2")
                    {
                        // hacky to fit with the CSTA handler
                        if (presenceLevel == "chat")
                            presenceLevel = "online";

                        var presence = new Model.Presence((basicJid == currentContactBasicNodeJid), null, basicJid, presenceDetails, e.Status.Apply, DateTime.UtcNow,
                            presenceLevel, "", default(DateTime), "");
                        Util.RaiseEvent(() => this.PresenceUpdated, application, presence);
                        if (basicJid == currentContactBasicNodeJid)
                            Util.RaiseEvent(() => this.InternalVoiceStatus, application, presence.PresenceLevel == "online");
                    }
                    else if (presenceDetails == "presence")
                    {
                        // hacky to fit with Rainbow presence handler
                        if (presenceLevel == "chat")
                            presenceLevel = "online";

                        var presence = new Model.Presence((basicJid == currentContactBasicNodeJid), null, basicJid, presenceDetails, e.Status.Apply, DateTime.UtcNow,
                            presenceLevel, "", default(DateTime), "");
                        Util.RaiseEvent(() => this.PresenceUpdated, application, presence);
                    }
                    else
                    {
                        // Any other resource is logged as a warning and raises nothing.
                        log.LogWarning("[XmppClient_StatusChanged] presence context not managed: jid:[{jid}] - context:[{context}] - presenceLevel:[{presenceLevel}]", jid, presenceDetails, presenceLevel);
                    }
                }
                else
                {
                    // The plain presence is always marked as applied, and its level is not
                    // renamed, so chat stays chat here.
                    var presence = new Model.Presence((basicJid == currentContactBasicNodeJid), null, basicJid, contextResource, true, DateTime.UtcNow, presenceLevel, e.Status.Message, default(DateTime), "");
                    Util.RaiseEvent(() => this.PresenceUpdated, application, presence);
                }
            }
        }

        /// <summary>
        /// Turns a room error into a BubbleAffiliation. Cancel and Continue mean not joined and no
        /// retry. Modify counts as joined with retry allowed. Auth and Wait mean not joined with
        /// retry allowed. Any other type leaves both values false.
        /// </summary>
        private async void XmppClient_GroupMucError(object sender, GroupErrorEventArgs e)
        {
            log.LogError($"[XmppClient_GroupMucError] From:[{e.From?.GetBareJid()}] - To:[{e.To?.GetBareJid()}] - By:[{e.By?.GetBareJid()}] - ErrorType:[{e.ErrorType}] - ErrorCondition:[{e.ErrorCondition}]");

            bool hasJoined = false;
            bool canRetryToJoinBubble = false;
            if ((e is not null) && e.From != null)
            {
                var roomJid = e.From.GetBareJid().ToString();

                switch (e.ErrorType)
                {
                    case ErrorType.Cancel:
                    case ErrorType.Continue:
                        hasJoined = false;
                        canRetryToJoinBubble = false;
                        break;
                    case ErrorType.Modify:
                        hasJoined = true; // could mean "you are already in bubble" => yes it's joined
                        canRetryToJoinBubble = true;
                        break;
                    case ErrorType.Auth:
                    case ErrorType.Wait:
                        hasJoined = false;
                        canRetryToJoinBubble = true;
                        break;
                }

                // The bubble is looked up cache-first by its bare room JID, and the event is
                // raised after that await completes.
                var bubble = await application.GetBubbles().GetBubbleByJidInCacheFirstAsync(roomJid);
                Util.RaiseEvent(() => this.BubbleAffiliationChanged, application, new BubbleAffiliation(bubble, hasJoined, canRetryToJoinBubble));
            }
        }

        /// <summary>
        /// Turns room presence into a BubbleAffiliation for the current user only. Becoming
        /// unavailable means left, with no retry. Otherwise the statuses are scanned and no event
        /// is raised unless one of them is recognised.
        /// </summary>
        private async void XmppClient_GroupPresenceChanged(object sender, GroupPresenceEventArgs e)
        {
            bool hasJoined = false;
            string roomJid;

            bool isHandled = false;
            bool canRetryJoinBubble = false;
            if ((e is not null) && (e.Person is not null) && e.Person.GroupJid != null)
            {
                // When the real JID is known and differs from the current user's basic JID, the
                // presence belongs to another occupant and is skipped.
                var realJid = Util.GetBasicNodeJid(e.Person.RealJid?.GetBareJid()?.ToString());
                if (!string.IsNullOrEmpty(realJid) && (realJid != currentContactBasicNodeJid))
                {
                    // We are not the concerned person => don't handle it
                    return;
                }

                roomJid = e.Person.GroupJid.GetBareJid().ToString();
                if (e.Unavailable)
                {
                    hasJoined = false;
                    isHandled = true;
                    canRetryJoinBubble = false;
                }
                else
                {
                    // Statuses are applied in order, and a later recognised status overrides an
                    // earlier one. For example, RoomJoined followed by BanKick ends as not joined
                    // with no retry.
                    foreach (var status in e.Statuses)
                    {
                        if (status == MucStatusType.RoomJoined)
                        {
                            // MucStatusType.RoomJoined == we have joined a bubble
                            hasJoined = true;
                            isHandled = true;
                            canRetryJoinBubble = true;
                        }
                        else
                        {
                            switch (status)
                            {
                                case MucStatusType.BanBanned:
                                case MucStatusType.NickConflict:
                                case MucStatusType.BanKick:
                                case MucStatusType.ExitKicked:
                                case MucStatusType.ExitLost:
                                    hasJoined = false;
                                    isHandled = true;
                                    canRetryJoinBubble = false;
                                    break;
                                default:
                                    // Unrecognised statuses are skipped without changing the
                                    // values gathered so far.
                                    continue;
                            }
                        }
                    }
                }

                // The event is raised only when the unavailable flag or a recognised status
                // decided the outcome.
                if (isHandled)
                {
                    var bubble = await application.GetBubbles().GetBubbleByJidInCacheFirstAsync(roomJid);
                    Util.RaiseEvent(() => this.BubbleAffiliationChanged, application, new BubbleAffiliation(bubble, hasJoined, canRetryJoinBubble));
                }
            }
        }

        private void XmppClient_UserInvitation(object sender, UserInvitationEventArgs e)
        {
            Util.Raise(this.UserInvitation, this, e);
        }

        private void XmppClient_ConversationManagement(object sender, ConversationManagementEventArgs e)
        {
            Util.Raise(this.ConversationManagement, this, e);
        }

        /// <summary>
        /// The library's favorite event is re-raised as InvitationManagement.
        /// </summary>
        private void XmppClient_FavoriteManagement(object sender, FavoriteManagementEventArgs e)
        {
            Util.Raise(this.InvitationManagement, this, e);
        }

        /// <summary>
        /// The room events are re-raised under bubble names: RoomManagement as BubbleManagement
        /// here, and RoomInvitation as BubbleInvitation below.
        /// </summary>
        private void XmppClient_RoomManagement(object sender, RoomManagementEventArgs e)
        {
            Util.Raise(this.BubbleManagement, this, e);
        }

        private void XmppClient_RoomInvitation(object sender, RoomInvitationEventArgs e)
        {
            Util.Raise(this.BubbleInvitation, this, e);
        }
        /// <summary>
        /// The library's arguments are dropped; subscribers get a parameterless notification
        /// through the application.
        /// </summary>
        private void XmppClient_PasswordUpdated(object sender, EventArgs e)
        {
            Util.RaiseEvent(() => this.PasswordUpdated, application);
        }

        private void XmppClient_FileManagement(object sender, FileManagementEventArgs e)
        {
            Util.Raise(this.FileManagement, this, e);
        }

        private void XmppClient_ThumbnailManagement(object sender, ThumbnailEventArgs e)
        {
            Util.Raise(this.ThumbnailManagement, this, e);
        }

        private void XmppClient_ChannelManagement(object sender, ChannelManagementEventArgs e)
        {
            Util.Raise(this.ChannelManagement, this, e);
        }

        /// <summary>
        /// The library's ChanneItemManagement event is re-raised as ChannelItemManagement.
        /// </summary>
        private void XmppClient_ChanneItemManagement(object sender, XmlElementEventArgs e)
        {
            Util.Raise(this.ChannelItemManagement, this, e);
        }

        private void XmppClient_GroupManagement(object sender, XmlElementEventArgs e)
        {
            Util.Raise(this.GroupManagement, this, e);
        }

        private void XmppClient_RecordingFile(object sender, XmlElementEventArgs e)
        {
            Util.Raise(this.RecordingFile, this, e);
        }

        private void XmppClient_OpenInvite(object sender, XmlElementEventArgs e)
        {
            Util.Raise(this.OpenInvite, this, e);
        }

        private void XmppClient_SupervisionGroup(object sender, XmlElementEventArgs e)
        {
            Util.Raise(this.SupervisionGroup, this, e);
        }
        private void XmppClient_SynchroProviderStatus(object sender, SynchroProviderStatusEventArgs e)
        {
            Util.Raise(this.SynchroProviderStatus, this, e);
        }

        private void XmppClient_UserSetting(object sender, UserSettingEventArgs e)
        {
            Util.Raise(this.UserSetting, this, e);
        }

        /// <summary>
        /// Records the connection flag. On a connect it arms the first-presence flag used by
        /// SetPresenceLevelAsync. It then raises connected or disconnected with the library's
        /// criticality and reason.
        /// </summary>
        private void XmppClient_ConnectionStatus(object sender, ConnectionStatusEventArgs e)
        {
            isLogged = e.Connected;

            if (isLogged && !needToSendFirstPresenceLevel)
            {
                needToSendFirstPresenceLevel = true;
            }

            Util.RaiseEvent(() => this.ConnectionStatus, application, new ConnectionState(isLogged ? "connected" : "disconnected", e.Criticality, e.Reason));
        }

        /// <summary>
        /// A photo change raises AvatarUpdated, and any other vCard change raises ContactUpdated.
        /// Both receive the bare node@domain JID.
        /// </summary>
        private void XmppClient_VCardChanged(object sender, VCardChangedEventArgs e)
        {
            var jid = string.Format("{0}@{1}", e.Jid.Node, e.Jid.Domain);
            if (e.Type == VCardInfoChanged.PhotoInfo)
            {
                // let's tell the application that avatar is updated. But it would be better to give the new contact (AvatarDomainUser | AvatarRoom|...)
                Util.RaiseEvent(() => this.AvatarUpdated, application, jid);
            }
            else
            {
                Util.RaiseEvent(() => this.ContactUpdated, application, jid);
            }
        }

        /// <summary>
        /// Roster changes drive the invitation events. JIDs starting with tel_ are ignored, and
        /// pending items are only logged. None raises InvitationCancelled, To raises
        /// InvitationApproved, and any other state raises nothing.
        /// </summary>
        private void XmppClient_RosterUpdated(object sender, RosterUpdatedEventArgs e)
        {
            var item = e.Item;
            var jid = string.Format("{0}@{1}", item.Jid.Node, item.Jid.Domain);

            if (jid.StartsWith("tel_"))
            {
                return;
            }
            if (item.Pending)
            {
                log.LogDebug("[XmppClient_RosterUpdated] NOT MANAGED => pending - jid:{jid}", jid);
            }
            else if (item.SubscriptionState == SubscriptionState.None)
            {
                log.LogDebug("[XmppClient_RosterUpdated] InvitationCancelled - jid:{jid}", jid);
                Util.RaiseEvent(() => this.InvitationCancelled, application, jid);
            }
            else if (item.SubscriptionState == SubscriptionState.To)
            {
                log.LogDebug("[XmppClient_RosterUpdated] InvitationApproved - jid:{jid}", jid);
                Util.RaiseEvent(() => this.InvitationApproved, application, jid);
            }
        }

        /// <summary>
        /// Call log results and items are forwarded unchanged, with this class as the sender.
        /// </summary>
        private void XmppClient_CallLogResult(object sender, CallLogResultEventArgs e)
        {
            Util.Raise(CallLogResult, this, e);
        }

        private void XmppClient_CallLogItemRetrieved(object sender, CallLogItemEventArgs e)
        {
            Util.Raise(CallLogItemRetrieved, this, e);
        }

        private void XmppClient_CallLogItemsDeleted(object sender, CallLogItemDeletedEventArgs e)
        {
            Util.Raise(CallLogItemsDeleted, this, e);
        }

        private void XmppClient_CallLogItemAdded(object sender, CallLogItemEventArgs e)
        {
            Util.Raise(CallLogItemAdded, this, e);
        }

        private void XmppClient_CallLogRead(object sender, CallLogReadEventArgs e)
        {
            Util.Raise(CallLogRead, this, e);
        }

        private void XmppClient_CallForwardUpdated(object sender, CallForwardEventArgs e)
        {
            Util.Raise(CallForwardUpdated, this, e);
        }

        private void XmppClient_NomadicUpdated(object sender, NomadicEventArgs e)
        {
            Util.Raise(NomadicUpdated, this, e);
        }
        private void XmppClient_PbxAgentInfoUpdated(object sender, PbxAgentInfoEventArgs e)
        {
            Util.Raise(PbxAgentInfoUpdated, this, e);
        }

        private void XmppClient_VoiceMessagesUpdated(object sender, VoiceMessagesEventArgs e)
        {
            Util.Raise(VoiceMessagesUpdated, this, e);
        }

        private void XmppClient_CallServiceMessageReceived(object sender, XmlElementEventArgs e)
        {
            Util.Raise(CallServiceMessageReceived, this, e);
        }

        private void XmppClient_PBXCallsInProgress(object sender, XmlElementEventArgs e)
        {
            Util.Raise(PBXCallsInProgress, this, e);
        }

        /// <summary>
        /// The hub telephony, conference, ad-hoc command and Jingle events below are passed through
        /// unchanged as raw XML or library arguments.
        /// </summary>
        private void XmppClient_HubTelephonyEvent(object sender, XmlElementEventArgs e)
        {
            Util.Raise(HubTelephonyEvent, this, e);
        }

        private void XmppClient_HubTelephonyRoutingUpdated(object sender, XmlElementEventArgs e)
        {
            Util.Raise(HubTelephonyRoutingUpdated, this, e);
        }

        private void XmppClient_HubTelephonyForwardUpdated(object sender, XmlElementEventArgs e)
        {
            Util.Raise(HubTelephonyForwardUpdated, this, e);
        }

        private void XmppClient_ConferenceUpdated(object sender, XmlElementEventArgs e)
        {
            Util.Raise(ConferenceUpdated, this, e);
        }

        private void XmppClient_AdHocCommandReceived(object sender, XmlElementEventArgs e)
        {
            Util.Raise(AdHocCommandReceived, this, e);
        }

        private void XmppClient_JingleMessageInitiationReceived(object sender, JingleMessageEventArgs e)
        {
            Util.Raise(JingleMessageInitiationReceived, this, e);
        }

        private void XmppClient_JingleIqReceived(object sender, XmlElementEventArgs e)
        {
            Util.Raise(JingleIqReceived, this, e);
        }

        /// <summary>
        /// Stream resume success and failure are reported without arguments, so subscribers learn
        /// only which of the two outcomes happened.
        /// </summary>
        private void XmppClient_StreamManagementResumed(object sender, EventArgs e)
        {
            Util.RaiseEvent(() => this.StreamManagementResumed, application);
        }

        private void XmppClient_StreamManagementFailed(object sender, EventArgs e)
        {
            Util.RaiseEvent(() => this.StreamManagementFailed, application);
        }

        #endregion XMPP events management
    }
}
