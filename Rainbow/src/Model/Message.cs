using System;
using System.Collections.Generic;
using System.Xml;
using Rainbow.Enums;

namespace Rainbow.Model
{
    /// <summary>
    /// An instant message of a conversation: who sent it to whom (and in which bubble), its
    /// content and its other forms, its date and receipt state, and what it carries (file,
    /// geolocation, mentions, answered or replaced message). Messages sort by date.
    /// </summary>
    public class Message : IComparable<Message>
    {
        public string Id { get; set; }

        public string FromJid { get; set; }

        public string FromResource { get; set; }

        public string ToJid { get; set; }

        /// <summary>
        /// The jid of the bubble the message was sent in; null or empty for a one-to-one message.
        /// </summary>
        public string InBubbleJid { get; set; }

        public string Lang { get; set; }

        public string Subject { get; set; }

        public string Content { get; set; }

        public List<MessageAlternativeContent> AlternativeContent { get; set; }

        public DateTime Date { get; set; }

        public MessageReceiptType Receipt { get; set; }

        public MessageUrgencyType Urgency { get; set; }

        public SdkMessageStorageMode MessageStorageMode { get; set; }

        public FileAttachment FileAttachment { get; set; }

        public Geolocation Geolocation { get; set; }

        /// <summary>
        /// The jids of the users the message mentions.
        /// </summary>
        public List<string> Mentions { get; set; }

        public ReplyMessage ReplyMessage { get; set; }

        /// <summary>
        /// The id of the message this one replaces (a correction).
        /// </summary>
        public string ReplaceId { get; set; }

        public bool Modified { get; set; }

        public bool Deleted { get; set; }

        public bool IsForwarded { get; set; }

        /// <summary>
        /// The stanza of the message a forwarded message copies.
        /// </summary>
        public XmlElement OriginalXmppMessage { get; set; }

        public int CompareTo(Message other) => other == null ? 1 : Date.CompareTo(other.Date);

        public override string ToString() => $"Id:[{Id}] - FromJid:[{FromJid}] - ToJid:[{ToJid}] - Date:[{Date:u}] - Receipt:[{Receipt}]";
    }
}
