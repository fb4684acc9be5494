using System;
using Rainbow.Enums;
using Rainbow.Private;

namespace Rainbow.Model
{
    /// <summary>Represents a 3rd party call log in the system</summary>
    [RainbowJsonAvoidParser]
    public class CallLog
    {
        // Internals
        internal string contactInvolved;

        /// <summary>Get/Set the Call log id</summary>
        public string Id { get; set; }

        /// <summary>Get/Set the Call id</summary>
        public string CallId { get; set; }

        /// <summary>Get/Set the call type. See also <see cref="CallType"/></summary>
        public CallType Type { get; set; }

        /// <summary>Get/Set the state of the call. See also <see cref="CallLogState"/></summary>
        public CallLogState State { get; set; }

        /// <summary> Gets/Sets the contact involved </summary>
        public Contact Contact { get; set; }

        /// <summary>Get/Set the phone number of the cse call</summary>
        public string PhoneNumber { get; set; }

        /// <summary>Get/Set the call direction. True if the call was outgoing, false if it was incoming </summary>
        public bool Outgoing { get; set; }

        /// <summary>Get/Set the duration of the call in seconds</summary>
        public int Duration { get; set; }

        /// <summary> Get/Set Get/Set the read flag. </summary>
        public bool Read { get; set; }

        /// <summary>Get/Set the timestamp of the call log </summary>
        public DateTime TimeStamp { get; set; }
    }
}
