using System;
using System.Threading.Tasks;
using System.Xml;
using Sharp.Xmpp.Core;
using Sharp.Xmpp.Extensions;
using Sharp.Xmpp.Im;

namespace Sharp.Xmpp.Client
{
    /// <summary>
    /// What the client sends: IQ requests and responses, presence, messages, receipts, chat states,
    /// and the requests of the archive, call-log and telephony services. Each returns whether the
    /// stanza went out (for a request: whether the server answered with a result).
    /// </summary>
    public partial class XmppClient
    {
        private const string DataFormsNs = "jabber:x:data";
        private const string RsmNs = "http://jabber.org/protocol/rsm";
        private const string CallLogNs = "urn:xmpp:calllog:0";
        private const string PbxNs = "urn:xmpp:pbx:0";

        /// <summary>
        /// Sends an IQ request with the payload and returns its id and the answer (a local error
        /// IQ when none came within msDelay). A custom namespace replaces jabber:client for the IQ
        /// element.
        /// </summary>
        public async Task<(string, Iq)> IqRequestAsync(IqType type, string to, string from, XmlElement data, string customNameSpace = null, int msDelay = DefaultIqTimeout)
        {
            var request = new Iq(type, NextId(), to, from, data, customNameSpace);
            return (request.Id, await RequestAsync(request, msDelay));
        }

        public Task<bool> IqResponseAsync(IqType type, string id, string to, string from, XmlElement data, string customNameSpace = null)
        {
            return SendAsync(new Iq(type, id, to, from, data, customNameSpace).Data);
        }

        /// <summary>
        /// Broadcasts our presence; Offline sends an unavailable presence.
        /// </summary>
        public Task<bool> SetStatusAsync(Availability availability, string message = null, sbyte priority = 0, XmlElement element = null)
        {
            var presence = Xml.Element("presence", Stanza.ClientNamespace);
            if (availability == Availability.Offline)
                presence.SetAttribute("type", "unavailable");
            else if (availability != Availability.Online)
                AddText(presence, "show", availability.ToString().ToLowerInvariant());
            if (message != null)
                AddText(presence, "status", message);
            AddText(presence, "priority", priority.ToString());
            if (element != null)
                Xml.Child(presence, element);
            return SendAsync(presence);
        }

        public Task<bool> SendMessageAsync(Im.Message message)
        {
            if (string.IsNullOrEmpty(message.Id))
                message.Id = NextId();
            return SendAsync(message.Data);
        }

        public Task<bool> MarkMessageAsReadAsync(string jid, string messageId, MessageType type)
        {
            return SendReceiptAsync(jid, messageId, type, "read");
        }

        public Task<bool> MarkMessageAsReceiveAsync(string jid, string messageId, MessageType type)
        {
            return SendReceiptAsync(jid, messageId, type, "received");
        }

        /// <summary>
        /// A delivery receipt (XEP-0184) from this client for the message, telling the event.
        /// </summary>
        private Task<bool> SendReceiptAsync(string jid, string messageId, MessageType type, string receiptEvent)
        {
            var receipt = Xml.Element("received", ReceiptsNs);
            receipt.SetAttribute("id", messageId);
            receipt.SetAttribute("event", receiptEvent);
            receipt.SetAttribute("entity", "client");
            return SendPayloadAsync(jid, type, receipt);
        }

        public Task<bool> SetChatStateAsync(string jid, MessageType type, ChatState chatState)
        {
            return SendPayloadAsync(jid, type, Xml.Element(chatState.ToString().ToLowerInvariant(), ChatStatesNs));
        }

        public Task<bool> SendJingleMessageAsync(JingleMessage jingleMessage)
        {
            return SendPayloadAsync(jingleMessage.Peer?.ToString(), MessageType.Normal, jingleMessage.ToElement());
        }

        private Task<bool> SendPayloadAsync(string jid, MessageType type, XmlElement payload)
        {
            var message = new Im.Message(jid, type: type);
            Xml.Child(message.Data, payload);
            return SendMessageAsync(message);
        }

        /// <summary>
        /// Enters a multi-user chat room (XEP-0045) under the nickname.
        /// </summary>
        public Task<bool> JoinRoomAsync(string roomJid, string nickname)
        {
            var presence = Xml.Element("presence", Stanza.ClientNamespace);
            presence.SetAttribute("to", roomJid + "/" + nickname);
            Xml.Child(presence, Xml.Element("x", MucNs));
            return SendAsync(presence);
        }

        /// <summary>
        /// Queries the archive (XEP-0313) of the conversation with the jid (of the room itself for
        /// a room), one page of at most maxNumber messages before / after the given archive ids.
        /// The messages raise MessageArchiveResultsRetrieved, the end of the query
        /// MessageArchiveManagementResult. useBulk changes nothing in the query.
        /// </summary>
        public async Task<bool> RequestArchivedMessagesAsync(string jid, string queryId, int maxNumber, bool isRoom, string before = null, string after = null, bool useBulk = false)
        {
            var query = Xml.Child(ArchiveElement("query", queryId, isRoom ? null : jid), ResultSet(maxNumber, before, after));

            var answer = await RequestAsync(new Iq(IqType.Set, NextId(), isRoom ? jid : null, payload: query));
            var fin = Child(answer.Data, "fin", MamNs);
            var rsm = fin == null ? null : Child(fin, "set", RsmNs);
            int.TryParse(Text(rsm, "count"), out var count);
            Raise(MessageArchiveManagementResult, new MessageArchiveManagementResultEventArgs(queryId,
                answer.Type == IqType.Result ? MamResult.Completed : MamResult.Error, count, Text(rsm, "first"), Text(rsm, "last"),
                fin?.GetAttribute("complete") == "true"));
            return answer.Type == IqType.Result;
        }

        /// <summary>
        /// Asks the archive at toJid to delete the conversation with "with"; the callback gets the
        /// answer, whenever it comes.
        /// </summary>
        public void DeleteAllArchivedMessages(string with, string queryId, string toJid, Action<string, Iq> callback)
        {
            var request = new Iq(IqType.Set, NextId(), toJid, payload: ArchiveElement("delete", queryId, with));
            Task.Run(async () => callback?.Invoke(request.Id, await RequestAsync(request, -1)));
        }

        /// <summary>
        /// An archive element with its query id and the data form that names the conversation.
        /// </summary>
        private static XmlElement ArchiveElement(string name, string queryId, string with)
        {
            var element = Xml.Element(name, MamNs);
            element.SetAttribute("queryid", queryId);
            var form = Xml.Element("x", DataFormsNs);
            form.SetAttribute("type", "submit");
            AddField(form, "FORM_TYPE", MamNs).SetAttribute("type", "hidden");
            if (!string.IsNullOrEmpty(with))
                AddField(form, "with", with);
            return Xml.Child(element, form);
        }

        private static XmlElement AddField(XmlElement form, string name, string value)
        {
            var field = (XmlElement)form.AppendChild(form.OwnerDocument.CreateElement("field", DataFormsNs));
            field.SetAttribute("var", name);
            AddText(field, "value", value);
            return field;
        }

        public Task<bool> RequestCallLogsAsync(string queryId, int maxNumber, string before = null, string after = null)
        {
            var query = ServiceElement("query", CallLogNs, "queryid", queryId);
            return ServiceRequestAsync(IqType.Set, null, Xml.Child(query, ResultSet(maxNumber, before, after)));
        }

        /// <summary>
        /// A result set page (XEP-0059): at most max items, before / after the given ids.
        /// </summary>
        private static XmlElement ResultSet(int max, string before, string after)
        {
            var set = Xml.Element("set", RsmNs);
            AddText(set, "max", max.ToString());
            if (before != null)
                AddText(set, "before", before);
            if (after != null)
                AddText(set, "after", after);
            return set;
        }

        public Task<bool> DeleteCallLogAsync(string callId)
        {
            return ServiceRequestAsync(IqType.Set, null, ServiceElement("delete", CallLogNs, "callid", callId));
        }

        public Task<bool> DeleteCallsLogForContactAsync(string jid)
        {
            return ServiceRequestAsync(IqType.Set, null, ServiceElement("delete", CallLogNs, "peer", jid));
        }

        public Task<bool> DeleteAllCallsLogAsync()
        {
            return ServiceRequestAsync(IqType.Set, null, ServiceElement("delete", CallLogNs));
        }

        public Task<bool> MarkCallLogAsReadAsync(string callId)
        {
            return ServiceRequestAsync(IqType.Set, null, ServiceElement("read", CallLogNs, "callid", callId));
        }

        public Task<bool> AskPbxAgentInfoAsync(string to)
        {
            return ServiceRequestAsync(IqType.Get, to, ServiceElement("agentinfo", PbxNs));
        }

        public Task<bool> AskVoiceMessagesNumberAsync(string to)
        {
            return ServiceRequestAsync(IqType.Get, to, ServiceElement("voicemessages", PbxNs));
        }

        public Task<bool> AskPBXCallsInProgressAsync(string to, bool onSecondary)
        {
            return ServiceRequestAsync(IqType.Get, to, ServiceElement("callsinprogress", PbxNs, "secondary", onSecondary ? "true" : "false"));
        }

        private async Task<bool> ServiceRequestAsync(IqType type, string to, XmlElement payload)
        {
            return (await RequestAsync(new Iq(type, NextId(), to, payload: payload))).Type == IqType.Result;
        }

        private static XmlElement ServiceElement(string name, string ns, string attribute = null, string value = null)
        {
            var element = Xml.Element(name, ns);
            if (attribute != null)
                element.SetAttribute(attribute, value);
            return element;
        }

        private static void AddText(XmlElement parent, string name, string text)
        {
            Xml.Child(parent, Xml.Text(Xml.Element(name, parent.NamespaceURI), text));
        }

        private static string Text(XmlElement parent, string name)
        {
            return parent == null ? null : Child(parent, name, parent.NamespaceURI)?.InnerText;
        }
    }
}
