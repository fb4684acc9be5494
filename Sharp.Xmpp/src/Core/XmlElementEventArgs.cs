using System;
using System.Xml;

namespace Sharp.Xmpp.Core
{
    /// <summary>
    /// Carries the XML element of a received stanza or payload.
    /// </summary>
    public class XmlElementEventArgs : EventArgs
    {
        public XmlElement XmlElement { get; }

        public XmlElementEventArgs(XmlElement element)
        {
            XmlElement = element;
        }
    }
}
