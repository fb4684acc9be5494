/*
 * Wraps a message element, either one received (taken as is) or one built from parts. Type, body
 * and subject are read from the element on each access, so they show its current XML.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Sharp.Xmpp.Core;

namespace Sharp.Xmpp.Im
{
    /// <summary>
    /// A message stanza.
    /// </summary>
    public class Message : Stanza
    {
        public MessageType Type
        {
            get => Enum.TryParse(Attribute("type"), true, out MessageType type) ? type : MessageType.Normal;
            // Normal is written by removing the type attribute, and the getter maps a missing or
            // unparsable type back to Normal, so the value round-trips.
            set => SetAttribute("type", value == MessageType.Normal ? null : value.ToString().ToLowerInvariant());
        }

        public string Body => Data["body"]?.InnerText;

        public string Subject => Data["subject"]?.InnerText;

        public Message(XmlElement data) : base(data)
        {
        }

        /// <summary>
        /// Builds a message; the attributes (when given) are set on the message element.
        /// </summary>
        public Message(Jid to, string body = null, string subject = null, string thread = null, MessageType type = MessageType.Normal,
                       string language = null, Dictionary<string, string> attributes = null)
            : base("message", to)
        {
            Type = type;
            if (!string.IsNullOrEmpty(language))
                Data.SetAttribute("xml:lang", language);
            if (attributes != null)
                foreach (var attribute in attributes)
                    Data.SetAttribute(attribute.Key, attribute.Value);
            AddText("subject", subject);
            AddText("body", body);
            AddText("thread", thread);
        }

        private void AddText(string name, string text)
        {
            // A null part adds no child, but an empty string still adds an empty element; children
            // are appended in subject, body, thread order.
            if (text != null)
                Data.AppendChild(Data.OwnerDocument.CreateElement(name, ClientNamespace)).InnerText = text;
        }
    }
}
