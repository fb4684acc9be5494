using System;
using System.Xml;

namespace Sharp.Xmpp.Core
{
    /// <summary>
    /// An IQ stanza (request or response).
    /// </summary>
    public class Iq : Stanza
    {
        public IqType Type
        {
            get => Enum.TryParse(Attribute("type"), true, out IqType type) ? type : IqType.Error;
            set => SetAttribute("type", value.ToString().ToLowerInvariant());
        }

        public Iq(XmlElement data) : base(data)
        {
        }

        /// <summary>
        /// Builds an IQ of the given type around the payload (null for none).
        /// </summary>
        public Iq(IqType type, string id, Jid to = null, Jid from = null, XmlElement payload = null, string @namespace = null)
            : base("iq", to, @namespace)
        {
            Type = type;
            Id = id;
            From = from;
            if (payload != null)
                Xml.Child(Data, payload);
        }
    }
}
