using System;
using Rainbow.Enums;
using Rainbow.Events;
using Rainbow.Private;

namespace Rainbow.Model
{
    /// <summary>
    /// It is used to store information for a call participant
    /// </summary>
    [RainbowJsonAvoidParser]
    public class CallParticipant
    {
        /// <summary>
        /// Internal constructor: outside code must build instances through the From* factories.
        /// </summary>
        internal CallParticipant()
        {
        }

        /// <summary>
        /// It stores a peer. It is a structure that you can get from a Contact, a Bubble or by giving a jid in argument
        /// </summary>
        public Peer Peer { get; set; }

        /// <summary>
        /// It can be used to set a custom firstName to this participant
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// It can be used to set a custom lastName to this participant
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// It builds an instance of the CallParticipant. optinally set a firstName and a lastName that is used instead of the phoneNumber when the call participant has no associated Rainbow user
        /// </summary>
        /// <param name="peer">The peer that can be build thanks to the constructor.</param>
        /// <param name="firstName">Optional, use it when the call participant is using a phonenumber .</param>
        /// <param name="lastName">Optional, use it when the call participant is using a phonenumber .</param>
        /// <returns>call participant object</returns>
        public static CallParticipant FromPeer(Peer peer, string firstName = null, string lastName = null)
        {
            if (peer == null) return null;
            // The peer is passed through Peer.FromPeer rather than stored as given, so later
            // writes to Peer.PhoneNumber act on that result rather than on the caller's peer
            // reference.
            return new CallParticipant { Peer = Peer.FromPeer(peer), FirstName = firstName, LastName = lastName };
        }

        /// <summary>
        /// It builds an instance of the CallParticipant thank to a phonenumber.
        /// </summary>
        /// <param name="phoneNumber">The customer phone number will be used as a peer for the call participant.</param>
        /// <returns>call participant object</returns>
        public static CallParticipant FromPhoneNumber(string phoneNumber)
        {
            // Blank or whitespace-only numbers give null, not a participant with an empty peer.
            if (string.IsNullOrWhiteSpace(phoneNumber)) return null;
            return new CallParticipant { Peer = Peer.FromPhoneNumber(phoneNumber) };
        }

        /// <summary>
        /// It builds an instance of the CallParticipant thank to a jid.
        /// </summary>
        /// <param name="jid">The jid of the contact will be used as a peer for the call participant.</param>
        /// <returns>call participant object</returns>
        public static CallParticipant FromJid(string jid)
        {
            // Unlike the other factories there is no null or blank check here, so the jid goes
            // straight to Peer.FromContactJid.
            return new CallParticipant { Peer = Peer.FromContactJid(jid) };
        }

        /// <summary>
        /// It builds an instance of the CallParticipant thank to a contact.
        /// </summary>
        /// <param name="contact">The customer contact that is used have to retreive peer and the firstname/lastname to this call participant. </param>
        /// <param name="phoneNumber">A phonenumber that will have to be dialed in order to call the conractact.</param>
        /// <returns>call participant object</returns>
        public static CallParticipant FromContact(Contact contact, string phoneNumber = null)
        {
            CallParticipant result = null;
            if (contact != null)
            {
                // FromPeer returns null when contact.Peer is null, which the next line would
                // dereference.
                result = CallParticipant.FromPeer(contact.Peer, contact.FirstName, contact.LastName);
                // A non-blank phoneNumber overrides the peer's number so the call dials that
                // number while keeping the contact's identity and names.
                if (!string.IsNullOrWhiteSpace(phoneNumber))
                    result.Peer.PhoneNumber = phoneNumber;
            }
            else
            {
                // With no contact and no usable number the method returns null.
                if (!string.IsNullOrWhiteSpace(phoneNumber))
                    result = CallParticipant.FromPhoneNumber(phoneNumber);
            }
            return result;
        }

        /// <summary>  Gets the information in a string format.  </summary>
        /// <param name="details">The details</param>
        /// <returns>the String corresponding to the call Log</returns>
        public string ToString(string details = "medium")
        {
            return ToStringInternal(false, details);
        }

        /// <summary>
        ///  Gets the information in a string format
        /// </summary>
        /// <returns>The string representing the object </returns>
        public override string ToString()
        {
            return ToStringInternal(false, "medium");
        }

        /// <summary>
        ///  Gets the information on a string format
        /// </summary>
        /// <param name="details">The detaillog params</param>
        /// <returns>the String corresponding to the call Log</returns>
        public string ToLogString(string details = "medium")
        {
            return ToStringInternal(true, details);
        }

        internal string ToStringInternal(bool asLog, string details)
        {
            // Peer must be set; a participant built with a null Peer throws here.
            string result = Peer.ToStringInternal(asLog, details);
            // FirstName and LastName are appended only when details is not "small", and only when
            // non-empty.
            if (details != "small")
            {
                string separator = Util.LogElementSeparator();
                if (!string.IsNullOrEmpty(this.FirstName))
                    result += separator + "FirstName:[" + Util.ToStringInternal(asLog, this.FirstName) + "]";
                if (!string.IsNullOrEmpty(this.LastName))
                    result += separator + "LastName:[" + Util.ToStringInternal(asLog, this.LastName) + "]";
            }
            return result;
        }
    }
}
