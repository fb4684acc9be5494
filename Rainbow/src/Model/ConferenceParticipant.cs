using Rainbow.Private;
using Rainbow.SimpleJSON;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Rainbow.Model
{
    /// <summary>
    /// This class contains the Conference details.
    /// </summary>
    [RainbowJsonAvoidParser]
    public class ConferenceParticipant
    {
        /// <summary>
        /// Provide the Participant Peer Information.
        /// </summary>
        public Peer Peer { get; set; }

        /// <summary>
        /// Is participant currently muted.
        /// </summary>
        public bool Muted { get; set; }

        /// <summary>
        /// Participant privilege.
        /// </summary>
        public string Privilege { get; set; }

        /// <summary>
        /// Is participant currently on hold.
        /// </summary>
        public bool Hold { get; set; }

        /// <summary>
        /// Internal Constructor
        /// </summary>
        internal ConferenceParticipant() { }

        /// <summary>
        /// Create a ConferenceParticipant with a phone number
        /// </summary>
        /// <param name="phoneNumber">Phone number</param>
        /// <returns>A new instance of a ConferenceParticipant with a phone number</returns>
        public static ConferenceParticipant FromPhoneNumber(string phoneNumber)
        {
            // Null or empty input gives null, not a participant with an empty Peer. The same rule
            // holds for the other factory methods.
            if (string.IsNullOrEmpty(phoneNumber))
                return null;
            return new ConferenceParticipant
            {
                Peer = Peer.FromPhoneNumber(phoneNumber)
            };
        }

        /// <summary>
        /// Create a ConferenceParticipant with a peer
        /// </summary>
        /// <param name="peer">peer</param>
        /// <returns>A new instance of a ConferenceParticipant with a peer</returns>
        public static ConferenceParticipant FromPeer(Peer peer)
        {
            if (peer is null)
                return null;
            // Peer.FromPeer builds the Peer held here, so later changes to the caller's Peer do
            // not reach it through this reference.
            return new ConferenceParticipant
            {
                Peer = Peer.FromPeer(peer)
            };
        }

        /// <summary>
        /// Create a ConferenceParticipant with a contact id
        /// </summary>
        /// <param name="contactId">Contact id</param>
        /// <returns>A new instance of a ConferenceParticipant with a contact id</returns>
        public static ConferenceParticipant FromContactId(string contactId)
        {
            if (string.IsNullOrEmpty(contactId))
                return null;
            return new ConferenceParticipant
            {
                Peer = Peer.FromContactId(contactId)
            };
        }

        /// <summary>
        /// Create a ConferenceParticipant with a contact jid
        /// </summary>
        /// <param name="contactJid">Contact jid</param>
        /// <returns>A new instance of a ConferenceParticipant with a contact jid</returns>
        public static ConferenceParticipant FromContactJid(string contactJid)
        {
            if (string.IsNullOrEmpty(contactJid))
                return null;
            return new ConferenceParticipant
            {
                Peer = Peer.FromContactJid(contactJid)
            };
        }

        /// <summary>
        /// Check if two objects are equals
        /// </summary>
        /// <param name="participant"></param>
        /// <returns></returns>
        internal bool IsEqual(ConferenceParticipant participant)
        {
            // Only a null argument is guarded. A null Peer on either side throws
            // NullReferenceException.
            if (participant is null)
                return false;

            // Peer identity is compared by Id, Jid and PhoneNumber only. DisplayName and other
            // Peer fields do not affect equality.
            return Peer.Id == participant.Peer.Id &&
                Peer.Jid == participant.Peer.Jid &&
                Muted == participant.Muted &&
                Privilege == participant.Privilege &&
                Peer.PhoneNumber == participant.Peer.PhoneNumber &&
                Hold == participant.Hold;
        }

        /// <summary>
        /// Display object
        /// </summary>
        public override string ToString()
        {
            string EOL = Util.LogElementSeparator();

            // Peer is formatted through its own ToString, which is then followed by this
            // participant's fields.
            return $"{this.Peer}" + EOL + $"Muted:[{Muted}]" + EOL + $"Privilege:[{Privilege}]" + EOL + $"Hold:[{Hold}]";
        }

    }
}
