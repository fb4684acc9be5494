using System.IO;
using System.Text;
using System.Xml;

namespace Sharp.Xmpp
{
    /// <summary>
    /// Small helpers to build and write the XML elements that make up stanzas.
    /// </summary>
    public static class Xml
    {
        /// <summary>
        /// Creates a new element, in its own document, in the given namespace (none when null).
        /// </summary>
        public static XmlElement Element(string name, string @namespace = null)
        {
            return new XmlDocument().CreateElement(name, @namespace ?? "");
        }

        /// <summary>
        /// Appends a child (imported first when it belongs to another document) and returns the
        /// parent.
        /// </summary>
        public static XmlElement Child(XmlElement e, XmlElement child)
        {
            var node = child.OwnerDocument == e.OwnerDocument ? child : e.OwnerDocument.ImportNode(child, true);
            e.AppendChild(node);
            return e;
        }

        /// <summary>
        /// Sets the text of the element and returns it.
        /// </summary>
        public static XmlElement Text(XmlElement e, string text)
        {
            e.InnerText = text ?? "";
            return e;
        }

        /// <summary>
        /// Writes the element as a string, optionally preceded by the XML declaration.
        /// </summary>
        public static string ToXmlString(XmlElement e, bool xmlDeclaration = false)
        {
            if (!xmlDeclaration)
                return e.OuterXml;
            var builder = new StringBuilder();
            using (var writer = XmlWriter.Create(new StringWriter(builder), new XmlWriterSettings { Encoding = Encoding.UTF8 }))
                e.WriteTo(writer);
            return builder.ToString();
        }

        /// <summary>
        /// Parses one complete XML element (a WebSocket frame) and returns it.
        /// </summary>
        public static XmlElement Parse(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }
    }
}
