using System;
using System.Xml;

namespace Sharp.Xmpp.Extensions
{
    /// <summary>
    /// A Jingle message initiation (XEP-0353): propose, retract, accept, proceed or reject a
    /// session, by its id.
    /// </summary>
    public class JingleMessage
    {
        public const string Namespace = "urn:xmpp:jingle-message:0";

        /// <summary>
        /// The peer: the addressee of a message we send, the sender of one we receive.
        /// </summary>
        public Jid Peer { get; }
        public string SessionId { get; }
        public string Action { get; }

        public JingleMessage(Jid peer, string sessionId, string action)
        {
            Peer = peer;
            SessionId = sessionId;
            Action = action;
        }

        internal XmlElement ToElement()
        {
            var element = Xml.Element(Action, Namespace);
            element.SetAttribute("id", SessionId);
            return element;
        }
    }

    /// <summary>
    /// A Jingle message initiation was received.
    /// </summary>
    public class JingleMessageEventArgs : EventArgs
    {
        public JingleMessage JingleMessage { get; }

        public JingleMessageEventArgs(JingleMessage jingleMessage)
        {
            JingleMessage = jingleMessage;
        }
    }
}
