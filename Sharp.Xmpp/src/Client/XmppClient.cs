using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.Extensions.Logging;
using Sharp.Xmpp.Core;
using Sharp.Xmpp.Extensions;
using Sharp.Xmpp.Tls;
using Sharp.Xmpp.Tools;

namespace Sharp.Xmpp.Client
{
    /// <summary>
    /// XMPP client over WebSocket (RFC 7395): SASL PLAIN authentication, resource binding,
    /// session, stream management (XEP-0198) when the server offers it and it is enabled,
    /// presence, messages and IQ requests/responses. Connect returns at once; the outcome comes
    /// through ConnectionStatus. Incoming stanzas raise their events one after the other, away
    /// from the thread that reads the socket.
    /// </summary>
    public partial class XmppClient
    {
        private const string FramingNs = "urn:ietf:params:xml:ns:xmpp-framing";
        private const string StreamsNs = "http://etherx.jabber.org/streams";
        private const string SaslNs = "urn:ietf:params:xml:ns:xmpp-sasl";
        private const string BindNs = "urn:ietf:params:xml:ns:xmpp-bind";
        private const string SessionNs = "urn:ietf:params:xml:ns:xmpp-session";
        private const string SmNs = "urn:xmpp:sm:3";
        private const string StanzasNs = "urn:ietf:params:xml:ns:xmpp-stanzas";
        private const int HandshakeTimeout = 30000;
        private const int DefaultIqTimeout = 60000;

        private readonly ILogger log;
        private readonly string domain;
        private readonly string username;
        private readonly string password;
        private readonly RemoteCertificateValidationCallback validate;

        private readonly ConcurrentDictionary<string, TaskCompletionSource<Iq>> pendingIqs = new ConcurrentDictionary<string, TaskCompletionSource<Iq>>();
        private readonly object eventLock = new object();
        private Task eventQueue = Task.CompletedTask;

        private WebSocketTransport transport;
        private CancellationTokenSource connectionCancellation;
        private volatile bool sessionOpen;
        private volatile bool closing;
        private int disconnectRaised;

        // Stream management: asked for by EnableStreamManagement, active once the server enabled
        // or resumed it on this stream. The counters are those of XEP-0198 (h): the stanzas we
        // handled, and those of ours the server acknowledged.
        private bool streamManagementEnabled;
        private volatile bool streamManagementActive;
        private string resumeId = "";
        private uint stanzasReceived;
        private uint stanzasSentHandled;

        public WebProxy WebProxy { get; set; }

        public bool UseWebSocket { get; set; }

        /// <summary>
        /// The wss:// address of the server's XMPP WebSocket endpoint.
        /// </summary>
        public string WebSocketUri { get; set; }

        /// <summary>
        /// The address, port and tls flag name the plain TCP transport, which this library does
        /// not have: it connects over WebSocketUri only (TLS through its wss scheme). The domain is
        /// the one the stream is opened to. The user name may be a bare jid, whose node part is
        /// then the SASL user name.
        /// </summary>
        public XmppClient(string address, string domain, string username, string password, int port = 5222, bool tls = true,
                          RemoteCertificateValidationCallback validate = null, string loggerPrefix = null)
        {
            log = LogFactory.CreateLogger(loggerPrefix + typeof(XmppClient));
            this.domain = domain;
            this.username = username;
            this.password = password;
            this.validate = validate;
        }

        public void EnableStreamManagement(bool enable)
        {
            streamManagementEnabled = enable;
        }

        /// <summary>
        /// Offers to resume, on the next Connect, the session saved with GetResumeStreamInfo (an
        /// empty id offers nothing).
        /// </summary>
        public void ResumeStreamManagement(string resumeId, uint lastStanzaReceivedHandled, uint lastStanzaSentHandled)
        {
            this.resumeId = resumeId ?? "";
            stanzasReceived = lastStanzaReceivedHandled;
            stanzasSentHandled = lastStanzaSentHandled;
        }

        public void GetResumeStreamInfo(out string resumeId, out uint lastStanzaReceivedHandled, out uint lastStanzaSentHandled)
        {
            resumeId = this.resumeId;
            lastStanzaReceivedHandled = stanzasReceived;
            lastStanzaSentHandled = stanzasSentHandled;
        }

        /// <summary>
        /// Opens the connection in the background and raises ConnectionStatus with its outcome.
        /// </summary>
        public void Connect(string resource = null)
        {
            closing = false;
            disconnectRaised = 0;
            connectionCancellation = new CancellationTokenSource();
            var token = connectionCancellation.Token;
            Task.Run(() => ConnectAsync(resource, token));
        }

        /// <summary>
        /// A normal closure ends the stream (and the stream management session); otherwise the
        /// socket is dropped, so that the server keeps the session for a resume.
        /// </summary>
        public void Close(bool normalClosure = true)
        {
            closing = true;
            var current = transport;
            if (current != null && normalClosure && sessionOpen)
            {
                try
                {
                    AsyncHelper.RunSync(async () =>
                    {
                        await current.SendAsync(Xml.Element("close", FramingNs).OuterXml);
                        await current.CloseOutputAsync();
                    });
                }
                catch (Exception ex)
                {
                    log.LogDebug("[Close] {Message}", ex.Message);
                }
            }
            connectionCancellation?.Cancel();
            current?.Dispose();
            Disconnected("", "Closed by the client");
        }

        private async Task ConnectAsync(string resource, CancellationToken token)
        {
            try
            {
                if (!UseWebSocket || string.IsNullOrEmpty(WebSocketUri))
                    throw new InvalidOperationException("Only the WebSocket transport is available: set UseWebSocket and WebSocketUri");
                transport = new WebSocketTransport(WebProxy, validate);
                log.LogDebug("[Connect] {Uri}", WebSocketUri);
                await transport.ConnectAsync(new Uri(WebSocketUri), token);

                var features = await OpenStreamAsync(token);
                var failure = await AuthenticateAsync(features, token);
                if (failure != null)
                {
                    transport.Dispose();
                    Disconnected("fatal", failure);
                    return;
                }
                features = await OpenStreamAsync(token);
                await StartSessionAsync(features, resource, token);

                sessionOpen = true;
                Raise(ConnectionStatus, new ConnectionStatusEventArgs(true));
                _ = Task.Run(() => ReceiveLoopAsync(transport, token));
            }
            catch (Exception ex)
            {
                if (!closing)
                {
                    log.LogWarning("[Connect] failed: {Message}", ex.Message);
                    transport?.Dispose();
                    Disconnected("error", ex.Message);
                }
            }
        }

        private async Task<XmlElement> OpenStreamAsync(CancellationToken token)
        {
            var open = Xml.Element("open", FramingNs);
            open.SetAttribute("to", domain);
            open.SetAttribute("version", "1.0");
            await transport.SendAsync(open.OuterXml);
            await ExpectAsync("open", token);
            return await ExpectAsync("features", token);
        }

        /// <summary>
        /// SASL PLAIN; returns null on success, else the condition the server gave.
        /// </summary>
        private async Task<string> AuthenticateAsync(XmlElement features, CancellationToken token)
        {
            var offered = false;
            foreach (XmlNode mechanism in Child(features, "mechanisms", SaslNs)?.ChildNodes ?? features.ChildNodes)
                offered |= mechanism.LocalName == "mechanism" && mechanism.InnerText == SaslPlain.Mechanism;
            if (!offered)
                throw new InvalidOperationException("The server offers no PLAIN authentication");
            var node = new Jid(username).Node ?? username;
            var auth = Xml.Text(Xml.Element("auth", SaslNs), SaslPlain.InitialResponse(node, password));
            auth.SetAttribute("mechanism", SaslPlain.Mechanism);
            await transport.SendAsync(auth.OuterXml);
            var answer = await ReadAsync(token);
            if (answer.LocalName == "success")
                return null;
            return (answer.FirstChild as XmlElement)?.LocalName ?? "not-authorized";
        }

        /// <summary>
        /// Resumes the previous stream when offered and possible; otherwise binds the resource,
        /// opens the session and enables stream management when both sides want it.
        /// </summary>
        private async Task StartSessionAsync(XmlElement features, string resource, CancellationToken token)
        {
            var smOffered = streamManagementEnabled && Child(features, "sm", SmNs) != null;
            if (smOffered && resumeId != "")
            {
                var resume = Xml.Element("resume", SmNs);
                resume.SetAttribute("previd", resumeId);
                resume.SetAttribute("h", stanzasReceived.ToString());
                await transport.SendAsync(resume.OuterXml);
                var answer = await ReadAsync(token);
                if (answer.LocalName == "resumed")
                {
                    stanzasSentHandled = uint.Parse(answer.GetAttribute("h"));
                    streamManagementActive = true;
                    Raise(StreamManagementResumed);
                    return;
                }
                resumeId = "";
                Raise(StreamManagementFailed);
            }

            var bind = Xml.Element("bind", BindNs);
            if (!string.IsNullOrEmpty(resource))
                Xml.Child(bind, Xml.Text(Xml.Element("resource", BindNs), resource));
            await HandshakeIqAsync(bind, token);
            var session = Child(features, "session", SessionNs);
            if (session != null && Child(session, "optional", SessionNs) == null)
                await HandshakeIqAsync(Xml.Element("session", SessionNs), token);

            if (smOffered)
            {
                var enable = Xml.Element("enable", SmNs);
                enable.SetAttribute("resume", "true");
                await transport.SendAsync(enable.OuterXml);
                var answer = await ReadAsync(token);
                if (answer.LocalName == "enabled")
                {
                    resumeId = answer.GetAttribute("id");
                    stanzasReceived = stanzasSentHandled = 0;
                    streamManagementActive = true;
                }
                else
                    Raise(StreamManagementFailed);
            }
        }

        private async Task HandshakeIqAsync(XmlElement payload, CancellationToken token)
        {
            var iq = new Iq(IqType.Set, NextId(), payload: payload);
            await transport.SendAsync(iq.Data.OuterXml);
            var answer = new Iq(await ExpectAsync("iq", token));
            if (answer.Type != IqType.Result)
                throw new InvalidOperationException($"The server refused {payload.LocalName}: {answer.Data.OuterXml}");
        }

        private async Task<XmlElement> ExpectAsync(string localName, CancellationToken token)
        {
            var element = await ReadAsync(token);
            if (element.LocalName != localName)
                throw new InvalidOperationException($"Expected <{localName}>, received {element.OuterXml}");
            return element;
        }

        /// <summary>
        /// Reads one element during the handshake; a stream error or a closed socket throws.
        /// </summary>
        private async Task<XmlElement> ReadAsync(CancellationToken token)
        {
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
            timeout.CancelAfter(HandshakeTimeout);
            var frame = await transport.ReceiveAsync(timeout.Token);
            if (frame == null)
                throw new InvalidOperationException("Connection closed by the server " + transport.CloseDescription);
            var element = Xml.Parse(frame);
            if (element.LocalName == "error" && element.NamespaceURI == StreamsNs)
                throw new InvalidOperationException("Stream error: " + StreamErrorCondition(element));
            return element;
        }

        private async Task ReceiveLoopAsync(WebSocketTransport current, CancellationToken token)
        {
            string reason;
            try
            {
                while (true)
                {
                    var frame = await current.ReceiveAsync(token);
                    if (frame == null)
                    {
                        reason = "Connection closed by the server " + current.CloseDescription;
                        break;
                    }
                    var element = Xml.Parse(frame);
                    if (element.LocalName == "close" && element.NamespaceURI == FramingNs)
                    {
                        reason = "Stream closed by the server";
                        break;
                    }
                    if (element.LocalName == "error" && element.NamespaceURI == StreamsNs)
                    {
                        reason = "Stream error: " + StreamErrorCondition(element);
                        break;
                    }
                    await HandleElementAsync(element);
                }
            }
            catch (Exception ex)
            {
                reason = ex.Message;
            }
            current.Dispose();
            if (!closing)
            {
                log.LogWarning("[ReceiveLoop] connection lost: {Reason}", reason);
                Disconnected("error", reason);
            }
        }

        private async Task HandleElementAsync(XmlElement element)
        {
            if (element.NamespaceURI == SmNs)
            {
                if (element.LocalName == "r")
                {
                    var ack = Xml.Element("a", SmNs);
                    ack.SetAttribute("h", stanzasReceived.ToString());
                    await transport.SendAsync(ack.OuterXml);
                }
                else if (element.LocalName == "a")
                    stanzasSentHandled = uint.Parse(element.GetAttribute("h"));
                return;
            }
            if (streamManagementActive)
                stanzasReceived++;
            try
            {
                OnStanza(element);
            }
            catch (Exception ex)
            {
                log.LogError("[HandleElement] {Stanza}: {Exception}", element.OuterXml, ex);
            }
        }

        /// <summary>
        /// Ends the connection once: pending IQ requests get an error, ConnectionStatus tells why.
        /// </summary>
        private void Disconnected(string criticality, string reason)
        {
            if (Interlocked.Exchange(ref disconnectRaised, 1) == 1)
                return;
            sessionOpen = false;
            streamManagementActive = false;
            foreach (var id in pendingIqs.Keys)
                if (pendingIqs.TryRemove(id, out var pending))
                    pending.TrySetResult(ErrorIq(id, "cancel", "remote-server-not-found"));
            Raise(ConnectionStatus, new ConnectionStatusEventArgs(false, criticality, reason));
        }

        /// <summary>
        /// Sends a stanza; under stream management an ack is asked for after it.
        /// </summary>
        private async Task<bool> SendAsync(XmlElement stanza)
        {
            var current = transport;
            if (!sessionOpen || current == null)
                return false;
            try
            {
                await current.SendAsync(stanza.OuterXml);
                if (streamManagementActive)
                    await current.SendAsync(Xml.Element("r", SmNs).OuterXml);
                return true;
            }
            catch (Exception ex)
            {
                log.LogWarning("[Send] {Message}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends an IQ request and waits for its answer; a negative delay waits without limit.
        /// When nothing comes in time, or the request could not be sent, a local error IQ is
        /// returned.
        /// </summary>
        private async Task<Iq> RequestAsync(Iq request, int msDelay = DefaultIqTimeout)
        {
            var answer = new TaskCompletionSource<Iq>(TaskCreationOptions.RunContinuationsAsynchronously);
            pendingIqs[request.Id] = answer;
            if (!await SendAsync(request.Data))
            {
                pendingIqs.TryRemove(request.Id, out _);
                return ErrorIq(request.Id, "cancel", "service-unavailable");
            }
            if (msDelay >= 0 && await Task.WhenAny(answer.Task, Task.Delay(msDelay)) != answer.Task)
            {
                pendingIqs.TryRemove(request.Id, out _);
                return ErrorIq(request.Id, "wait", "remote-server-timeout");
            }
            return await answer.Task;
        }

        private static Iq ErrorIq(string id, string type, string condition, Jid to = null)
        {
            var error = Xml.Element("error", Stanza.ClientNamespace);
            error.SetAttribute("type", type);
            Xml.Child(error, Xml.Element(condition, StanzasNs));
            return new Iq(IqType.Error, id, to, payload: error);
        }

        private static string NextId()
        {
            return Guid.NewGuid().ToString("N");
        }

        private static XmlElement Child(XmlElement parent, string localName, string ns)
        {
            foreach (XmlNode node in parent.ChildNodes)
                if (node is XmlElement e && e.LocalName == localName && e.NamespaceURI == ns)
                    return e;
            return null;
        }

        private static string StreamErrorCondition(XmlElement error)
        {
            return (error.FirstChild as XmlElement)?.LocalName ?? "undefined-condition";
        }

        private void Raise<T>(EventHandler<T> handler, T args)
        {
            if (handler != null)
                Enqueue(() => handler(this, args));
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
                Enqueue(() => handler(this, EventArgs.Empty));
        }

        /// <summary>
        /// Events run one after the other on the thread pool, so a handler that waits for an IQ
        /// answer does not stop the reading of the socket.
        /// </summary>
        private void Enqueue(Action action)
        {
            lock (eventLock)
                eventQueue = eventQueue.ContinueWith(_ =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        log.LogError("[Event] handler failed: {Exception}", ex);
                    }
                }, TaskScheduler.Default);
        }
    }
}
