/*
 * Rainbow's alert service, bound to one Application. At construction it subscribes to the XMPP
 * alert messages; each message is parsed into an AlertMessage, and AlertMessageReceived is raised
 * only when the message carries a CAP alert element. Received and read marks go out as XMPP
 * message markers of the Headline type. An answer is built as a new CAP message and sent back to
 * the JID the alert came from.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.Extensions.Logging;
using Rainbow.Enums;
using Rainbow.Events;
using Rainbow.Model;

namespace Rainbow
{
    /// <summary>
    /// The alert service: turns the CAP 1.2 alerts received through XMPP into AlertMessage, marks
    /// them as received or read, and sends the acknowledgement that carries an answer.
    /// </summary>
    public class Alerts
    {
        /// <summary>
        /// Every element is looked up and created in this namespace, so an element with the same
        /// name in another namespace counts as absent.
        /// </summary>
        private const string CAP_NAMESPACE = "urn:oasis:names:tc:emergency:cap:1.2";
        private const string CONVERSATION_TYPE = "Headline";

        private readonly ILogger log;
        private readonly Application application;

        public event EventHandler<AlertMessageEventArgs> AlertMessageReceived;

        internal Alerts(Application application)
        {
            log = LogFactory.CreateLogger<Alerts>(application.LoggerPrefix);
            this.application = application;
            // The subscription is made once, here, and is never removed.
            application.GetXmpp().AlertMessageReceived += Xmpp_AlertMessageReceived;
        }

        private void Xmpp_AlertMessageReceived(object sender, Sharp.Xmpp.Im.MessageEventArgs e)
        {
            AlertMessage alertMessage = FromXmppMessage(e.Message);
            if (alertMessage == null)
            {
                log.LogWarning("[AlertMessageReceived] No CAP alert in message:[{Id}]", e.Message.Id);
                return;
            }
            Util.Raise(AlertMessageReceived, this, new AlertMessageEventArgs(alertMessage));
        }

        /// <summary>
        /// The alert of a message whose payload is a CAP 1.2 alert; null when it has none.
        /// </summary>
        internal static AlertMessage FromXmppMessage(Sharp.Xmpp.Im.Message message)
        {
            XmlElement alert = message.Data["alert", CAP_NAMESPACE];
            if (alert == null)
                return null;
            // The XmlElement indexer returns the first matching child, so only the first info
            // element is read; an alert without one gets a null Info.
            XmlElement info = alert["info", CAP_NAMESPACE];
            return new AlertMessage
            {
                Id = message.Id,
                FromJid = message.From?.GetBareJid().ToString(),
                FromResource = message.From?.Resource,
                ToJid = message.To?.GetBareJid().ToString(),
                Identifier = Text(alert, "identifier"),
                Sender = Text(alert, "sender"),
                Sent = Date(alert, "sent"),
                Status = Text(alert, "status"),
                MsgType = Text(alert, "msgType"),
                Scope = Text(alert, "scope"),
                References = Text(alert, "references"),
                Info = info == null ? null : new AlertMessageInfo
                {
                    Category = Text(info, "category"),
                    Event = Text(info, "event"),
                    Urgency = Text(info, "urgency"),
                    Certainty = Text(info, "certainty"),
                    Expires = Date(info, "expires"),
                    SenderName = Text(info, "senderName"),
                    Headline = Text(info, "headline"),
                    Description = Text(info, "description"),
                    DescriptionMimeType = info["description", CAP_NAMESPACE]?.GetAttribute("mimeType") is { Length: > 0 } mimeType ? mimeType : "text/plain",
                    Instruction = Text(info, "instruction"),
                    Contact = Text(info, "contact"),
                }
            };
        }

        private static string Text(XmlElement parent, string name)
        {
            // A missing element gives null, not an empty string.
            return parent[name, CAP_NAMESPACE]?.InnerText;
        }

        private static DateTime Date(XmlElement parent, string name)
        {
            // A value with an offset is converted to UTC and one without an offset is taken as
            // UTC; a missing or unparsable value gives DateTime.MinValue, which NorsalorCore reads
            // as no expiry.
            return DateTime.TryParse(Text(parent, name), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime date) ? date : DateTime.MinValue;
        }

        public async Task<SdkResult<bool>> MarkAlertMessageAsReceivedAsync(AlertMessage alertMessage)
        {
            return await application.GetXmpp().MarkMessageAsReceivedAsync(alertMessage.FromJid, alertMessage.Id, CONVERSATION_TYPE);
        }

        public async Task<SdkResult<bool>> MarkAlertMessageAsReadAsync(AlertMessage alertMessage)
        {
            return await application.GetXmpp().MarkMessageAsReadAsync(alertMessage.FromJid, alertMessage.Id, CONVERSATION_TYPE);
        }

        /// <summary>
        /// Sends to the alert's sender a CAP acknowledgement (msgType Ack) whose references name
        /// the alert ("sender,identifier,sent") and whose note carries the answer.
        /// </summary>
        public async Task<SdkResult<bool>> SendAlertMessageAnswerAsync(AlertMessage alertMessage, string answerId)
        {
            // When there is no current contact, ownJid is null and the sender element is written
            // empty.
            string ownJid = application.GetContacts().GetCurrentContact()?.Peer?.Jid;
            // The answer goes to the JID of the alert's sender as a headline, with a newly
            // generated message id.
            var message = new Sharp.Xmpp.Im.Message(alertMessage.FromJid, type: Sharp.Xmpp.Im.MessageType.Headline)
            {
                Id = Util.GetGUID()
            };
            XmlElement alert = (XmlElement)message.Data.AppendChild(message.Data.OwnerDocument.CreateElement("alert", CAP_NAMESPACE));
            // Elements are appended in call order, and a null value is written as an empty string.
            void Add(string name, string value) => alert.AppendChild(alert.OwnerDocument.CreateElement(name, CAP_NAMESPACE)).InnerText = value ?? "";
            Add("identifier", Util.GetGUID());
            Add("sender", ownJid);
            Add("sent", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture));
            // Status and scope are copied from the alert, with Actual and Public used when the
            // alert had none.
            Add("status", alertMessage.Status ?? "Actual");
            Add("msgType", "Ack");
            Add("scope", alertMessage.Scope ?? "Public");
            // The note carries the answer id, or one of CLOSED, URL_USED or EXPIRED.
            Add("note", answerId);
            Add("references", $"{alertMessage.Sender},{alertMessage.Identifier},{alertMessage.Sent.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture)}");

            // A failed send returns an OPERATION_FAILED result instead of throwing.
            if (await application.GetXmpp().SendXmppMessageAsync(message))
                return new SdkResult<bool>(true);
            return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, "cannot send the alert answer", "SendAlertMessageAnswerAsync"));
        }
    }
}
