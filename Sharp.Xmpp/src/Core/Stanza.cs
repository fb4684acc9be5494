using System.Xml;

namespace Sharp.Xmpp.Core
{
    /// <summary>
    /// Base of the stanzas (message, iq): a view on the stanza's XML element, in the jabber:client
    /// namespace.
    /// </summary>
    public abstract class Stanza
    {
        public const string ClientNamespace = "jabber:client";

        /// <summary>
        /// The stanza element itself; its children are the payload.
        /// </summary>
        public XmlElement Data { get; }

        public string Id
        {
            get => Attribute("id");
            set => SetAttribute("id", value);
        }

        public Jid From
        {
            get => Attribute("from");
            set => SetAttribute("from", value?.ToString());
        }

        public Jid To
        {
            get => Attribute("to");
            set => SetAttribute("to", value?.ToString());
        }

        protected Stanza(XmlElement data)
        {
            Data = data;
        }

        protected Stanza(string name, Jid to, string @namespace = null)
        {
            Data = Xml.Element(name, @namespace ?? ClientNamespace);
            To = to;
        }

        protected string Attribute(string name)
        {
            return Data.HasAttribute(name) ? Data.GetAttribute(name) : null;
        }

        protected void SetAttribute(string name, string value)
        {
            if (string.IsNullOrEmpty(value))
                Data.RemoveAttribute(name);
            else
                Data.SetAttribute(name, value);
        }

        public override string ToString()
        {
            return Data.OuterXml;
        }
    }
}
