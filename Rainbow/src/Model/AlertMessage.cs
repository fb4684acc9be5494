using System;

using Rainbow.Enums;
using Rainbow.Private;

namespace Rainbow.Model
{
    /// <summary>
    /// This class defines the model object to store an Alert message sent or received. Alert message is automatically sent when a user is pushed, so for a developer, this is useful to get details of the push , for a supervision (MONIT0) application, you can subscribe to all pushed alert messages for a supervised account ({@link AlertsApi})."
    /// if you have the component "Supervision Admin" (also known as MONIT0) with infinite time licenses.
    /// </summary>
    [RainbowJsonAvoidParser]
	public class AlertMessage
    {
        #region Public properties

        /// <summary>
        /// The id of the alert.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// the jid of the recipient of the alert message. it's always alert.domainname
        /// </summary>
        public string ToJid { get; set; }

        /// <summary>
        /// the jid of the sender of the alert message
        /// </summary>
        public string FromJid { get; set; }

        /// <summary>
        /// the resource of the sender of the alert message 
        /// </summary>
        public string FromResource { get; set; }

        /// <summary>
        /// Identifier of the alert (CAP format)
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Sender jid of the alert
        /// </summary>
        public string Sender { get; set; }

        /// <summary>
        /// date of the alert
        /// </summary>
        public DateTime Sent { get; set; }

        /// <summary>
        /// alert state. "Actual": This is an alert that should be acted upon. "Exercise": This is an alert that is part of an exercise and should not be treated as real.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// the nature of the alert the alert "Alert": Used to give information about potential incidents or events that may require a course of action for the recipient (the browser even displays this type with a highlight) "ACK": Sent to notify the recipient that the source message has been acknowledged by the sender "Error": the sender has received an alert or an ACK message from the message recipient but the content of the alert or ACK message does not conform to the CAP specification.
        /// </summary>
        public string MsgType { get; set; }

        /// <summary>
        /// only used for acknowledgement. Empty for an alert.
        /// </summary>
        public string References { get; set; }

        /// <summary>
        /// Restriction of visibility (ie only useful on a medium like email, etc..). For the rainbow transport, always "Public" 
        /// </summary>
        public string Scope { get; set; }

        /// <summary>
        /// Contains alert elements
        /// </summary>
        public AlertMessageInfo Info { get; set; }
        #endregion Public properties
	}

    /// <summary>
    /// This class defines the model object to store an Alert Info message sent or received. .
    /// </summary>
    [RainbowJsonAvoidParser]
	public class AlertMessageInfo
    {
        #region Public properties

        /// <summary>
        /// category of the subject event of the alert
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// The event of the alert. This is a free text. A dedicated library call will do substitute the text if the event is an error_code
        /// </summary>
        public string Event { get; set; }

        /// <summary>
        /// Urgency of the alert, as text taken from the received alert.
        /// </summary>
        public string Urgency { get; set; }

        /// <summary>
        /// Certainty of the alert, as text taken from the received alert.
        /// </summary>
        public string Certainty { get; set; }

        /// <summary>
        /// expiring date of the alert
        /// </summary>
        public DateTime Expires { get; set; }

        /// <summary>
        /// User name (display name) of the sender
        /// </summary>
        public string SenderName { get; set; }

        /// <summary>
        /// Headline of the alert
        /// </summary>
        public string Headline { get; set; }

        /// <summary>
        /// Description of the alert, if mimetype is omitted, then mimetype = “text/plain”, other value: application/base64, application/httprequest
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Mime type of the Desciption
        /// </summary>
        public string DescriptionMimeType { get; set; }

        /// <summary>
        /// instruction sent to the alert receiver
        /// </summary>
        public string Instruction { get; set; }

        /// <summary>
        /// contact info of the alert sender
        /// </summary>
        public string Contact { get; set; }
        #endregion Public properties
	}
}
