using System.Collections.Generic;

using Rainbow.Enums;
using Rainbow.Private;

namespace Rainbow.Model
{
    /// <summary>
    /// Model object for an XMPP ad-hoc command sent or received. It is internal, so it stays out of
    /// the public model; the JSON parser skips it, as with the other message models.
    /// </summary>
    [RainbowJsonAvoidParser]
    public class AdHocCommand
    {
        #region Public properties

        /// <summary>
        /// Id of the Command.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// the type of the Command.
        /// </summary>
        public MessageType Type { get; set; }

        /// <summary>
        /// the jid of the recipient of the Command message.
        /// </summary>
        public string ToJid { get; set; }

        /// <summary>
        /// the target resource of this message for a room message. For a user, it is null or empty.
        /// </summary>
        public string ToResource { get; set; }

        /// <summary>
        /// the jid of the sender of the command message.
        /// </summary>
        public string FromJid { get; set; }

        /// <summary>
        /// the resource of the sender of the message for a room or null for a user message.
        /// </summary>
        public string FromResource { get; set; }

        /// <summary>
        /// Subtype of Command, command, result, error.
        /// </summary>
        public string Node { get; set; }

        /// <summary>
        /// SessionId.
        /// </summary>
        public string Session { get; set; }

        /// <summary>
        /// List of attributes.
        /// </summary>
        public Dictionary<string, string> Attributes { get; set; }

        /// <summary>
        /// in case of potential OoO this attribute contains the raw XML element. Not populated when sending messages, only set when receiving messages.
        /// </summary>
        public System.Xml.XmlElement XmlContent { get; set; }
        #endregion Public properties
    }
}
