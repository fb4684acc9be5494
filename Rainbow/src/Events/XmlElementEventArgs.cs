using System;
using System.Xml;

namespace Rainbow.Events
{
    /// <summary>
    /// Notification about Xml Element
    /// </summary>

    public class XmlElementEventArgs : EventArgs
    {
        /// <summary>
        /// The Xml Element
        /// </summary>
        public XmlElement Value { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">The Xml Element</param>
        public XmlElementEventArgs(XmlElement value)
        {
            Value = value;
        }
    }
}
