// Stand-in of the platform server (DESIGN.md section 5): the XMPP sessions of the connected users,
// the routing of stanzas between them, the answers to the IQs sent to the server, and the record of
// what each user's clients sent.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace Norsalor.Stubs.PlatformServer
{
    public sealed class XmppHub
    {
        // IQ payloads the server answers with an empty result; any other request gets
        // service-unavailable.
        private static readonly string[] AnsweredNamespaces = { "urn:xmpp:ping", "urn:ietf:params:xml:ns:xmpp-session", "urn:xmpp:monitoring:0" };
        private static readonly TimeSpan ResumeDelay = TimeSpan.FromMinutes(5);

        private readonly PlatformData data;
        private readonly object gate = new object();
        // Bound sessions: connected, or cut and waiting for a resume.
        private readonly List<XmppSession> sessions = new List<XmppSession>();
        private readonly ConcurrentDictionary<string, ConcurrentQueue<string>> sent = new ConcurrentDictionary<string, ConcurrentQueue<string>>();

        public XmppHub(PlatformData data)
        {
            this.data = data;
        }

        /// <summary>
        /// SASL PLAIN: the user name is the node of a user's jid_im (or the whole bare jid), the
        /// password its jid_password.
        /// </summary>
        internal UserEntry Authenticate(string initialResponse)
        {
            string[] parts;
            try
            {
                parts = Encoding.UTF8.GetString(Convert.FromBase64String(initialResponse)).Split('\0');
            }
            catch (FormatException)
            {
                return null;
            }
            if (parts.Length != 3)
                return null;
            var node = parts[1].Split('@')[0];
            return data.Users.FirstOrDefault(u => string.Equals(u.JidIm?.Split('@')[0], node, StringComparison.OrdinalIgnoreCase)
                                                  && u.JidPassword == parts[2]);
        }

        /// <summary>
        /// A new binding of a full jid replaces the session that had it.
        /// </summary>
        internal void Add(XmppSession session)
        {
            XmppSession replaced;
            lock (gate)
            {
                replaced = sessions.FirstOrDefault(s => s.Jid == session.Jid);
                sessions.Remove(replaced);
                sessions.Add(session);
            }
            if (replaced != null && replaced.Attached)
                _ = replaced.CloseWithErrorAsync("conflict");
        }

        /// <summary>
        /// A session whose connection ended stays resumable for a while when it had stream
        /// management and was not closed by its client.
        /// </summary>
        internal void Ended(XmppSession session, bool closedByClient)
        {
            if (closedByClient || !session.Resumable)
            {
                lock (gate)
                    sessions.Remove(session);
                return;
            }
            Task.Delay(ResumeDelay).ContinueWith(_ =>
            {
                lock (gate)
                    if (!session.Attached)
                        sessions.Remove(session);
            });
        }

        internal XmppSession TakeResumable(string smId, UserEntry user)
        {
            XmppSession previous;
            lock (gate)
            {
                previous = sessions.FirstOrDefault(s => s.SmId == smId && s.User == user);
                sessions.Remove(previous);
            }
            if (previous != null && previous.Attached)
                previous.Cut();
            return previous;
        }

        private List<XmppSession> SessionsOf(UserEntry user)
        {
            lock (gate)
                return sessions.Where(s => s.User == user).ToList();
        }

        /// <summary>
        /// Routes a stanza from a client: it is stamped with the sender's full jid and recorded;
        /// IQ requests to the server (or a bare jid) are answered here, the rest goes to the
        /// addressee's sessions (a presence without addressee to the sender's own sessions).
        /// Stanzas for unknown or absent users are dropped.
        /// </summary>
        internal async Task RouteAsync(XmppSession from, XmlElement stanza)
        {
            stanza.SetAttribute("from", from.Jid);
            sent.GetOrAdd(from.User.Id, _ => new ConcurrentQueue<string>()).Enqueue(stanza.OuterXml);

            var to = stanza.GetAttribute("to");
            var bareTo = to.Split('/')[0];
            var addressee = data.Users.FirstOrDefault(u => string.Equals(u.JidIm, bareTo, StringComparison.OrdinalIgnoreCase));
            var type = stanza.GetAttribute("type");
            if (stanza.LocalName == "iq" && (type == "get" || type == "set") && (addressee == null || to == bareTo))
            {
                await from.SendFrameAsync(AnswerIq(stanza, string.IsNullOrEmpty(to) ? from.Jid.Split('@', '/')[1] : to));
                return;
            }

            var targets = stanza.LocalName == "presence" && to == "" ? SessionsOf(from.User) : addressee == null ? new List<XmppSession>() : SessionsOf(addressee);
            if (to != bareTo && targets.Any(s => s.Jid == to))
                targets = targets.Where(s => s.Jid == to).ToList();
            else if (stanza.LocalName == "iq" && to != bareTo)
            {
                if (type == "get" || type == "set")
                    await from.SendFrameAsync(ErrorIq(stanza, to, "cancel", "service-unavailable"));
                return;
            }
            foreach (var target in targets)
                await target.SendStanzaAsync(stanza.OuterXml);
        }

        private static string AnswerIq(XmlElement iq, string from)
        {
            var payload = iq.ChildNodes.OfType<XmlElement>().FirstOrDefault();
            if (payload != null && AnsweredNamespaces.Contains(payload.NamespaceURI))
                return $"<iq xmlns='jabber:client' type='result' id='{iq.GetAttribute("id")}' from='{from}' to='{iq.GetAttribute("from")}'/>";
            return ErrorIq(iq, from, "cancel", "service-unavailable");
        }

        internal static string ErrorIq(XmlElement iq, string from, string type, string condition)
        {
            var fromAttribute = string.IsNullOrEmpty(from) ? "" : $" from='{from}'";
            return $"<iq xmlns='jabber:client' type='error' id='{iq.GetAttribute("id")}'{fromAttribute} to='{iq.GetAttribute("from")}'>"
                 + $"<error type='{type}'><{condition} xmlns='{XmppSession.StanzasNs}'/></error></iq>";
        }

        /// <summary>
        /// Sends a raw stanza (jabber:client is its default namespace) to every session of the
        /// user; returns how many.
        /// </summary>
        public async Task<int> PushAsync(UserEntry user, string stanza)
        {
            var namespaces = new XmlNamespaceManager(new NameTable());
            namespaces.AddNamespace("", "jabber:client");
            var document = new XmlDocument();
            using (var reader = XmlReader.Create(new StringReader(stanza), null, new XmlParserContext(null, namespaces, null, XmlSpace.None)))
                document.Load(reader);
            var targets = SessionsOf(user);
            foreach (var target in targets)
                await target.SendStanzaAsync(document.DocumentElement.OuterXml);
            return targets.Count;
        }

        /// <summary>
        /// The stanzas the user's clients sent, oldest first.
        /// </summary>
        public IReadOnlyList<string> SentBy(UserEntry user)
        {
            return sent.TryGetValue(user.Id, out var stanzas) ? stanzas.ToList() : new List<string>();
        }

        /// <summary>
        /// Drops the connections of the user's sessions; returns how many.
        /// </summary>
        public int Cut(UserEntry user)
        {
            var attached = SessionsOf(user).Where(s => s.Attached).ToList();
            attached.ForEach(s => s.Cut());
            return attached.Count;
        }
    }
}
