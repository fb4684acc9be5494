/*
 * Turns each incoming stanza into one event or, for some IQ requests, into an immediate reply.
 * OnStanza picks the reader by element name, and each reader looks for the payloads it knows by
 * local name and namespace URI. It then raises at most one event per stanza through Raise, which
 * queues the handler behind earlier ones. IQ results and errors go back to RequestAsync through
 * the shared pendingIqs dictionary, keyed by request id. A payload in a namespace that differs
 * even slightly from these constants is not recognized and falls to each reader's default branch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Sharp.Xmpp.Core;
using Sharp.Xmpp.Extensions;
using Sharp.Xmpp.Im;

namespace Sharp.Xmpp.Client
{
    /// <summary>
    /// The events, and the reading of the incoming stanzas that raise them.
    /// </summary>
    public partial class XmppClient
    {
        private const string CapNs = "urn:oasis:names:tc:emergency:cap:1.2";
        private const string ReceiptsNs = "urn:xmpp:receipts";
        private const string ChatStatesNs = "http://jabber.org/protocol/chatstates";
        /// <summary>
        /// Compared by exact string equality, so archive results under another MAM version's
        /// namespace fall through to the Message event.
        /// </summary>
        private const string MamNs = "urn:xmpp:mam:2";
        private const string DelayNs = "urn:xmpp:delay";
        private const string MucNs = "http://jabber.org/protocol/muc";
        private const string MucUserNs = "http://jabber.org/protocol/muc#user";
        private const string RosterNs = "jabber:iq:roster";
        private const string PingNs = "urn:xmpp:ping";
        private const string JingleNs = "urn:xmpp:jingle:1";
        private const string CommandsNs = "http://jabber.org/protocol/commands";

        // Raised from the stanzas that carry them.
        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatus;
        public event EventHandler<StatusEventArgs> StatusChanged;
        public event EventHandler<GroupPresenceEventArgs> GroupPresenceChanged;
        public event EventHandler<GroupErrorEventArgs> GroupMucError;
        public event EventHandler<RosterUpdatedEventArgs> RosterUpdated;
        public event EventHandler<Im.MessageEventArgs> Message;
        public event EventHandler<Im.MessageEventArgs> AlertMessage;
        public event EventHandler<MessageDeliveryReceivedEventArgs> MessageDeliveryReceived;
        public event EventHandler<MessageDeliveryReceivedEventArgs> AlertMessageDeliveryReceived;
        public event EventHandler<ChatStateChangedEventArgs> ChatStateChanged;
        public event EventHandler<XmlElementEventArgs> MessageArchiveResultsRetrieved;
        public event EventHandler<MessageArchiveManagementResultEventArgs> MessageArchiveManagementResult;
        public event EventHandler<JingleMessageEventArgs> JingleMessageInitiationReceived;
        public event EventHandler<XmlElementEventArgs> JingleIqReceived;
        public event EventHandler<XmlElementEventArgs> AdHocCommandReceived;
        public event EventHandler StreamManagementFailed;
        public event EventHandler StreamManagementResumed;

        // Notifications of the platform's services that no stanza this library reads raises.
        public event EventHandler<VCardChangedEventArgs> VCardChanged;
        public event EventHandler<UserInvitationEventArgs> UserInvitation;
        public event EventHandler<ConversationManagementEventArgs> ConversationManagement;
        public event EventHandler<FavoriteManagementEventArgs> FavoriteManagement;
        public event EventHandler<RoomManagementEventArgs> RoomManagement;
        public event EventHandler<RoomInvitationEventArgs> RoomInvitation;
        public event EventHandler PasswordUpdated;
        public event EventHandler<FileManagementEventArgs> FileManagement;
        public event EventHandler<ThumbnailEventArgs> ThumbnailManagement;
        public event EventHandler<ChannelManagementEventArgs> ChannelManagement;
        public event EventHandler<XmlElementEventArgs> ChanneItemManagement;
        public event EventHandler<XmlElementEventArgs> GroupManagement;
        public event EventHandler<XmlElementEventArgs> RecordingFile;
        public event EventHandler<XmlElementEventArgs> OpenInvite;
        public event EventHandler<XmlElementEventArgs> SupervisionGroup;
        public event EventHandler<SynchroProviderStatusEventArgs> SynchroProviderStatus;
        public event EventHandler<UserSettingEventArgs> UserSetting;
        public event EventHandler<JidEventArgs> MessagesAllRead;
        public event EventHandler<JidEventArgs> MessagesAllDeleted;
        public event EventHandler<XmlElementEventArgs> AckMessage;
        public event EventHandler<XmlElementEventArgs> ApplicationMessage;
        public event EventHandler<CallLogItemEventArgs> CallLogItemRetrieved;
        public event EventHandler<CallLogResultEventArgs> CallLogResult;
        public event EventHandler<CallLogReadEventArgs> CallLogRead;
        public event EventHandler<CallLogItemDeletedEventArgs> CallLogItemsDeleted;
        public event EventHandler<CallLogItemEventArgs> CallLogItemAdded;
        public event EventHandler<NomadicEventArgs> NomadicUpdated;
        public event EventHandler<CallForwardEventArgs> CallForwardUpdated;
        public event EventHandler<PbxAgentInfoEventArgs> PbxAgentInfoUpdated;
        public event EventHandler<VoiceMessagesEventArgs> VoiceMessagesUpdated;
        public event EventHandler<XmlElementEventArgs> CallServiceMessageReceived;
        public event EventHandler<XmlElementEventArgs> PBXCallsInProgress;
        public event EventHandler<XmlElementEventArgs> HubTelephonyForwardUpdated;
        public event EventHandler<XmlElementEventArgs> HubTelephonyRoutingUpdated;
        public event EventHandler<XmlElementEventArgs> HubTelephonyEvent;
        public event EventHandler<XmlElementEventArgs> ConferenceUpdated;

        /// <summary>
        /// Called by HandleElementAsync after the stanza has already been counted for stream
        /// management, so elements with other names are counted but raise nothing.
        /// </summary>
        private void OnStanza(XmlElement stanza)
        {
            switch (stanza.LocalName)
            {
                case "iq":
                    OnIq(new Iq(stanza));
                    break;
                case "message":
                    OnMessage(new Im.Message(stanza));
                    break;
                case "presence":
                    OnPresence(stanza);
                    break;
            }
        }

        /// <summary>
        /// Answers complete the pending request; requests are answered here (ping, roster push) or
        /// handed to their event (Jingle, ad-hoc commands: the subscriber answers); any other
        /// request gets service-unavailable.
        /// </summary>
        private void OnIq(Iq iq)
        {
            // When no entry is found for the id (the request timed out, or Disconnected already
            // failed it), the answer is dropped. RequestAsync creates its completion source with
            // asynchronous continuations, so the waiter does not resume on this reading thread.
            if (iq.Type == IqType.Result || iq.Type == IqType.Error)
            {
                if (iq.Id != null && pendingIqs.TryRemove(iq.Id, out var pending))
                    pending.TrySetResult(iq);
                return;
            }
            // With no namespace given this takes the first child element of any kind; an IQ with
            // no child leaves payload null and goes to the default branch.
            var payload = FirstElement(iq.Data);
            switch (payload?.NamespaceURI)
            {
                case PingNs:
                    // The reply reuses the request id and is not awaited, so the reading of the
                    // socket does not wait for the send.
                    _ = SendAsync(new Iq(IqType.Result, iq.Id, iq.From).Data);
                    break;
                // A roster get fails this guard and, matching no later case, is answered with
                // service-unavailable.
                case RosterNs when iq.Type == IqType.Set:
                    // Each item raises its own event. A missing or unknown subscription value
                    // becomes None, and the pending flag is true only when ask is exactly
                    // "subscribe".
                    foreach (XmlNode node in payload.ChildNodes)
                        if (node is XmlElement item && item.LocalName == "item")
                            Raise(RosterUpdated, new RosterUpdatedEventArgs(new RosterItem(item.GetAttribute("jid"),
                                Enum.TryParse(item.GetAttribute("subscription"), true, out SubscriptionState state) ? state : SubscriptionState.None,
                                item.GetAttribute("ask") == "subscribe")));
                    // The result is sent once the events are queued, not once the handlers have
                    // run.
                    _ = SendAsync(new Iq(IqType.Result, iq.Id, iq.From).Data);
                    break;
                case JingleNs:
                    // The whole IQ is passed on and nothing is sent here; the subscriber answers
                    // with the same id, for example through IqResponseAsync.
                    Raise(JingleIqReceived, new XmlElementEventArgs(iq.Data));
                    break;
                case CommandsNs:
                    Raise(AdHocCommandReceived, new XmlElementEventArgs(iq.Data));
                    break;
                default:
                    // The error keeps the request id and goes back to the sender.
                    _ = SendAsync(ErrorIq(iq.Id, "cancel", "service-unavailable", iq.From).Data);
                    break;
            }
        }

        /// <summary>
        /// A CAP alert payload makes an alert message; a receipt goes to the alert event when it
        /// comes in a headline message (alerts are headlines), else to the message one.
        /// </summary>
        private void OnMessage(Im.Message message)
        {
            // The first matching branch wins. A message with both a CAP alert and a receipt raises
            // only AlertMessage, and a chat state that comes with a body raises Message.
            var data = message.Data;
            var receipt = Child(data, "received", ReceiptsNs);
            var chatState = FirstElement(data, ChatStatesNs);
            var jingle = FirstElement(data, JingleMessage.Namespace);
            // Alerts are found by their payload alone; the message type is checked only for
            // receipts.
            if (Child(data, "alert", CapNs) != null)
                Raise(AlertMessage, new Im.MessageEventArgs(message.From, message));
            else if (receipt != null)
                Raise(message.Type == MessageType.Headline ? AlertMessageDeliveryReceived : MessageDeliveryReceived,
                      new MessageDeliveryReceivedEventArgs(receipt.GetAttribute("id"), ReceiptTypeOf(receipt), Timestamp(data)));
            else if (Child(data, "result", MamNs) != null)
                Raise(MessageArchiveResultsRetrieved, new XmlElementEventArgs(data));
            else if (jingle != null)
                Raise(JingleMessageInitiationReceived, new JingleMessageEventArgs(new JingleMessage(message.From, jingle.GetAttribute("id"), jingle.LocalName)));
            else if (chatState != null && message.Body == null)
                Raise(ChatStateChanged, new ChatStateChangedEventArgs(message.From, Enum.Parse<ChatState>(chatState.LocalName, true)));
            else
                Raise(Message, new Im.MessageEventArgs(message.From, message));
        }

        private void OnPresence(XmlElement presence)
        {
            Jid from = presence.GetAttribute("from");
            // GetAttribute gives an empty string when type is absent, which is an available
            // presence; the test below relies on this.
            var type = presence.GetAttribute("type");
            var mucUser = Child(presence, "x", MucUserNs);
            if (from == null)
                return;
            // Any error presence is reported as a room error, whoever sent it.
            if (type == "error")
            {
                var error = Child(presence, "error", Stanza.ClientNamespace);
                // When the error child is missing, every part resolves to null and the type falls
                // back to Cancel; the condition is the first element in the stanzas namespace.
                Raise(GroupMucError, new GroupErrorEventArgs(from, presence.GetAttribute("to"), error?.GetAttribute("by"),
                    Enum.TryParse(error?.GetAttribute("type"), true, out ErrorType errorType) ? errorType : ErrorType.Cancel,
                    FirstElement(error, StanzasNs)?.LocalName));
            }
            else if (mucUser != null)
            {
                // For example, code "110" is kept only if MucStatusType defines the value 110;
                // codes that do not parse or are undefined are dropped.
                var statuses = new List<MucStatusType>();
                foreach (XmlNode node in mucUser.ChildNodes)
                    if (node is XmlElement status && status.LocalName == "status" && int.TryParse(status.GetAttribute("code"), out var code)
                        && Enum.IsDefined(typeof(MucStatusType), code))
                        statuses.Add((MucStatusType)code);
                // Null when the room sends no item; an item without a jid attribute gives an empty
                // string.
                var realJid = Child(mucUser, "item", MucUserNs)?.GetAttribute("jid");
                Raise(GroupPresenceChanged, new GroupPresenceEventArgs(new Occupant(from, realJid), statuses, type == "unavailable"));
            }
            else if (type == "" || type == "unavailable")
            {
                var show = Child(presence, "show", Stanza.ClientNamespace)?.InnerText;
                // Unavailable always means Offline, whatever the show says. Otherwise a show such
                // as "away" becomes its Availability member when one exists, and a missing or
                // unknown show means Online.
                var availability = type == "unavailable" ? Availability.Offline
                    : Enum.TryParse(show, true, out Availability shown) ? shown : Availability.Online;
                Raise(StatusChanged, new StatusEventArgs(from, new Status(availability, Child(presence, "status", Stanza.ClientNamespace)?.InnerText)));
            }
        }

        /// <summary>
        /// Server receipts are reported as ServerReceived whatever their event. Among the others,
        /// only event "read" gives PeerRead; any other or missing event gives PeerReceived.
        /// </summary>
        private static ReceiptType ReceiptTypeOf(XmlElement receipt)
        {
            if (receipt.GetAttribute("entity") == "server")
                return ReceiptType.ServerReceived;
            return receipt.GetAttribute("event") == "read" ? ReceiptType.PeerRead : ReceiptType.PeerReceived;
        }

        /// <summary>
        /// The delay stamp (XEP-0203) of a stanza, or now.
        /// </summary>
        private static DateTime Timestamp(XmlElement stanza)
        {
            var stamp = Child(stanza, "delay", DelayNs)?.GetAttribute("stamp");
            // The stamp is read as UTC when it has no offset and converted to UTC otherwise.
            // Without a delay element, or with a stamp that does not parse, the time of processing
            // is used instead.
            return DateTime.TryParse(stamp, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date)
                ? date : DateTime.UtcNow;
        }

        /// <summary>
        /// The first child element, in the given namespace when one is given.
        /// </summary>
        private static XmlElement FirstElement(XmlElement parent, string ns = null)
        {
            // A null parent is allowed here, unlike in Child, so that OnPresence can pass an error
            // element that may be missing.
            if (parent == null)
                return null;
            // Text and whitespace nodes are skipped; only element children count.
            foreach (XmlNode node in parent.ChildNodes)
                if (node is XmlElement e && (ns == null || e.NamespaceURI == ns))
                    return e;
            return null;
        }
    }
}
