using Rainbow.Enums;
using Rainbow.Private;

namespace Rainbow.Model
{
    /// <summary>
    /// This class defines the model object to store an Ack message sent or received. Ack message is automatically sent lorsque {@link Message} or {@link {@link Bubble} message is received if it can be acknowledged, so for a developer, this is a useful to get details of the message (delivered or read ?), for a supervision (MONIT0) application, you can subscribe to all messages received for a supervised account ({@link SupervisionAPI}).
    /// if you have the component "Supervision Admin" (also known as MONIT0) with infinite time licenses.
    /// </summary>
    [RainbowJsonAvoidParser]
	public class AckMessage
    {
        #region Public properties

        /// <summary>
        /// If the type of the AckMessage is "message", this is the id of the message acknowledged (it is the imId attribute of the message).
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// the type of the AckMessage. "message" for AckMessage dedicated to Message sent to a user or a room message sent from a user. (MessageType.MESSAGE) "messageChat" for message from a conversation. (MessageType.MESSAGE_CHAT) 
        /// </summary>
        public MessageType Type { get; set; }

        /// <summary>
        /// the jid of the recipient of the ack message. it can be a user ({@link Contact}) or a room ({@link Room})
        /// </summary>
        public string ToJid { get; set; }

        /// <summary>
        /// the target resource of the Ack message for a room message. For a user, it is null or empty.
        /// </summary>
        public string ToResource { get; set; }

        /// <summary>
        /// the jid of the sender of the ack message
        /// </summary>
        public string FromJid { get; set; }

        /// <summary>
        /// the resource of the sender of the ack message for a room or null for a user message.
        /// </summary>
        public string FromResource { get; set; }

        /// <summary>
        /// Subtype of Ack, normal, received, read .<br> A "received" ackmessage will indicate that the corresponding message has been received by the other participant device.<br> A "read" ackmessage will indicate that the corresponding message has been read by the other participant.
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// mime type of the message <br> "text/plain": Classical XMPP message. <br> "text/markdown": Markdown Message. <br> "application/sharing-card": Sharing Card Message. <br> "application/rainbow-deleted": Message marked as deleted. <br> "application/rainbow-tag":  Message marked as tagged/not tagged. <br> "application/forward": Forwarded Message. <br> "application/deleted": Message deleted. <br> "application/updated": Message content updated. <br> "application/replacement": the body of the message is replaced by the body of the message related throw "references" header <br> "application/fallback": used for compatibility with other xmpp clients, notify if we are facing an empty message or not <br> "application/voicemessage": Voice message, "application/calllog": Call Log data 
        /// </summary>
        public string MimeType { get; set; }

        /// <summary>
        /// The message content for text message. Currently type is only text message, Rainbow client wants to display the OoO message but also the sub alternative html content sent via XML. To do support this, we now check in the message if potential OoO. If it's the case, we keep the Raw XML element to the new attribute XmlContent
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// in case of potential OoO this attribute contains the Raw XML element in order to keep the subalternative part which contains the body. This is needed to keep the UI consistency on multiple end points when OoO message is sent
        /// </summary>
        public System.Xml.XmlElement XmlContent { get; set; }
        #endregion Public properties
	}
}
