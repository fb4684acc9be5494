using System;

namespace Rainbow.Model
{
    /// <summary>
    /// Who or what takes part in an exchange: a user, a bubble (room), a bot or a phone number,
    /// known by its id, jid, display name and phone number. Type is "user", "room", "bot" or
    /// "phone".
    /// </summary>
    public class Peer
    {
        public string Id { get; set; }

        public string Jid { get; set; }

        public string DisplayName { get; set; }

        public string Type { get; set; }

        public string PhoneNumber { get; set; }

        public Peer()
        {
        }

        /// <summary>
        /// A copy of the contact's Peer.
        /// </summary>
        public Peer(Contact contact) : this(contact?.Peer)
        {
        }

        /// <summary>
        /// The bubble as a "room" Peer.
        /// </summary>
        public Peer(Bubble bubble)
        {
            Id = bubble?.Id;
            Jid = bubble?.Jid;
            DisplayName = bubble?.Name;
            Type = "room";
        }

        private Peer(Peer peer)
        {
            Id = peer?.Id;
            Jid = peer?.Jid;
            DisplayName = peer?.DisplayName;
            Type = peer?.Type;
            PhoneNumber = peer?.PhoneNumber;
        }

        /// <summary>
        /// A copy of the peer; null for null.
        /// </summary>
        public static Peer FromPeer(Peer peer) => peer == null ? null : new Peer(peer);

        /// <summary>
        /// A "phone" Peer; null for an empty number.
        /// </summary>
        public static Peer FromPhoneNumber(string phoneNumber) =>
            string.IsNullOrEmpty(phoneNumber) ? null : new Peer { PhoneNumber = phoneNumber, Type = "phone" };

        /// <summary>
        /// A "user" Peer; null for an empty id.
        /// </summary>
        public static Peer FromContactId(string contactId) =>
            string.IsNullOrEmpty(contactId) ? null : new Peer { Id = contactId, Type = "user" };

        /// <summary>
        /// A "user" Peer; null for an empty jid.
        /// </summary>
        public static Peer FromContactJid(string contactJid) =>
            string.IsNullOrEmpty(contactJid) ? null : new Peer { Jid = contactJid, Type = "user" };

        public override string ToString() => ToStringInternal(false, "medium");

        public string ToLogString(string details = "medium") => ToStringInternal(true, details);

        /// <summary>
        /// "small" gives the display name and the type; other details add the ids and the phone
        /// number. For a log, the name and the phone number are masked.
        /// </summary>
        internal string ToStringInternal(bool asLog, string details)
        {
            string separator = Util.LogElementSeparator();
            string result = $"DisplayName:[{Util.ToStringInternal(asLog, DisplayName)}] - Type:[{Type}]";
            if (details == "small")
                return result;
            return result + $"{separator}Id:[{Id}]{separator}Jid:[{Jid}]{separator}PhoneNumber:[{Util.ToPhoneNumberInternal(asLog, PhoneNumber)}]";
        }
    }
}
