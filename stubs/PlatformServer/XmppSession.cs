// Stand-in of the platform server (DESIGN.md section 5): one XMPP client connection over
// WebSocket (RFC 7395): SASL PLAIN against the users of the data file, resource binding, stream
// management (XEP-0198) when the client enables it. The stanzas go to the hub, which routes them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.AspNetCore.Http;
using Sharp.Xmpp.Tls;

namespace Norsalor.Stubs.PlatformServer
{
    internal sealed class XmppSession
    {
        internal const string FramingNs = "urn:ietf:params:xml:ns:xmpp-framing";
        internal const string StanzasNs = "urn:ietf:params:xml:ns:xmpp-stanzas";
        private const string StreamsNs = "http://etherx.jabber.org/streams";
        private const string SaslNs = "urn:ietf:params:xml:ns:xmpp-sasl";
        private const string BindNs = "urn:ietf:params:xml:ns:xmpp-bind";
        private const string SessionNs = "urn:ietf:params:xml:ns:xmpp-session";
        private const string SmNs = "urn:xmpp:sm:3";

        private readonly XmppHub hub;
        private readonly HttpContext context;
        private readonly WebSocket socket;
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);

        // Stream management: the stanzas received from the client (h), those sent to it, and the
        // sent ones it has not acknowledged yet (resent on a resume).
        private readonly object smLock = new object();
        private bool smEnabled;
        private uint received;
        private uint sent;
        private List<(uint Number, string Stanza)> unacknowledged = new List<(uint, string)>();

        public UserEntry User { get; private set; }

        /// <summary>
        /// The full jid, once bound (or resumed).
        /// </summary>
        public string Jid { get; private set; }

        public string SmId { get; private set; }

        public bool Attached { get; private set; } = true;

        public bool Resumable => smEnabled && SmId != null;

        public XmppSession(XmppHub hub, HttpContext context, WebSocket socket)
        {
            this.hub = hub;
            this.context = context;
            this.socket = socket;
        }

        public async Task RunAsync()
        {
            var closedByClient = false;
            try
            {
                while (!closedByClient)
                {
                    var frame = await WebSocketTransport.ReceiveTextAsync(socket, context.RequestAborted);
                    if (frame == null)
                        break;
                    var document = new XmlDocument();
                    document.LoadXml(frame);
                    closedByClient = !await HandleAsync(document.DocumentElement);
                }
            }
            catch (Exception ex) when (ex is WebSocketException || ex is IOException || ex is OperationCanceledException)
            {
                // The connection was lost or cut.
            }
            Attached = false;
            hub.Ended(this, closedByClient);
        }

        /// <summary>
        /// Handles one element; false ends the connection.
        /// </summary>
        private async Task<bool> HandleAsync(XmlElement element)
        {
            switch (element.LocalName)
            {
                case "open":
                    await SendFrameAsync($"<open xmlns='{FramingNs}' from='{element.GetAttribute("to")}' id='{Guid.NewGuid():N}' version='1.0' xml:lang='en'/>");
                    await SendFrameAsync(User == null
                        ? $"<stream:features xmlns:stream='{StreamsNs}'><mechanisms xmlns='{SaslNs}'><mechanism>PLAIN</mechanism></mechanisms></stream:features>"
                        : $"<stream:features xmlns:stream='{StreamsNs}'><bind xmlns='{BindNs}'/><session xmlns='{SessionNs}'/><sm xmlns='{SmNs}'/></stream:features>");
                    return true;
                case "auth":
                    User = element.GetAttribute("mechanism") == "PLAIN" ? hub.Authenticate(element.InnerText) : null;
                    await SendFrameAsync(User != null ? $"<success xmlns='{SaslNs}'/>" : $"<failure xmlns='{SaslNs}'><not-authorized/></failure>");
                    return true;
                case "close":
                    await SendFrameAsync($"<close xmlns='{FramingNs}'/>");
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    return false;
                case "enable" when Jid != null:
                    smEnabled = true;
                    SmId = Guid.NewGuid().ToString("N");
                    await SendFrameAsync($"<enabled xmlns='{SmNs}' id='{SmId}' resume='true'/>");
                    return true;
                case "resume" when User != null && Jid == null:
                    await ResumeAsync(element.GetAttribute("previd"), uint.Parse(element.GetAttribute("h")));
                    return true;
                case "r":
                    await SendFrameAsync($"<a xmlns='{SmNs}' h='{received}'/>");
                    return true;
                case "a":
                    Acknowledged(uint.Parse(element.GetAttribute("h")));
                    return true;
                case "iq":
                case "message":
                case "presence":
                    if (User == null)
                    {
                        await SendFrameAsync($"<stream:error xmlns:stream='{StreamsNs}'><not-authorized xmlns='urn:ietf:params:xml:ns:xmpp-streams'/></stream:error>");
                        return false;
                    }
                    if (smEnabled)
                        received++;
                    if (Jid == null)
                        await BindAsync(element);
                    else
                        await hub.RouteAsync(this, element);
                    return true;
                default:
                    return true;
            }
        }

        private async Task BindAsync(XmlElement iq)
        {
            var bind = iq["bind", BindNs];
            if (iq.LocalName != "iq" || bind == null)
            {
                await SendFrameAsync(XmppHub.ErrorIq(iq, "", "cancel", "not-authorized"));
                return;
            }
            var resource = bind["resource", BindNs]?.InnerText;
            Jid = User.JidIm + "/" + (string.IsNullOrEmpty(resource) ? Guid.NewGuid().ToString("N") : resource);
            hub.Add(this);
            await SendFrameAsync($"<iq xmlns='jabber:client' type='result' id='{iq.GetAttribute("id")}'><bind xmlns='{BindNs}'><jid>{Jid}</jid></bind></iq>");
        }

        /// <summary>
        /// Takes over the stream management session the client left, and sends again what it did
        /// not acknowledge.
        /// </summary>
        private async Task ResumeAsync(string previousId, uint handled)
        {
            var previous = hub.TakeResumable(previousId, User);
            if (previous == null)
            {
                await SendFrameAsync($"<failed xmlns='{SmNs}'><item-not-found xmlns='{StanzasNs}'/></failed>");
                return;
            }
            previous.Acknowledged(handled);
            lock (previous.smLock)
            {
                Jid = previous.Jid;
                SmId = previous.SmId;
                smEnabled = true;
                received = previous.received;
                sent = previous.sent;
                unacknowledged = previous.unacknowledged;
            }
            hub.Add(this);
            await SendFrameAsync($"<resumed xmlns='{SmNs}' previd='{SmId}' h='{received}'/>");
            foreach (var (_, stanza) in unacknowledged.ToList())
                await SendFrameAsync(stanza);
        }

        private void Acknowledged(uint handled)
        {
            lock (smLock)
                unacknowledged.RemoveAll(s => s.Number <= handled);
        }

        /// <summary>
        /// Sends a stanza to the client, or keeps it for the resume while the client is away.
        /// </summary>
        public async Task SendStanzaAsync(string stanza)
        {
            lock (smLock)
                if (smEnabled)
                    unacknowledged.Add((++sent, stanza));
            if (Attached)
                await SendFrameAsync(stanza);
        }

        public async Task SendFrameAsync(string frame)
        {
            await sendLock.WaitAsync();
            try
            {
                await socket.SendAsync(Encoding.UTF8.GetBytes(frame), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception ex) when (ex is WebSocketException || ex is IOException || ex is ObjectDisposedException)
            {
                // The connection is gone; the reading side ends the session.
            }
            finally
            {
                sendLock.Release();
            }
        }

        /// <summary>
        /// Drops the connection at once, as a network failure would.
        /// </summary>
        public void Cut()
        {
            context.Abort();
        }

        public async Task CloseWithErrorAsync(string condition)
        {
            await SendFrameAsync($"<stream:error xmlns:stream='{StreamsNs}'><{condition} xmlns='urn:ietf:params:xml:ns:xmpp-streams'/></stream:error>");
            Cut();
        }
    }
}
