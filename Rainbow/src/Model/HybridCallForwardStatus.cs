/*
 * Holds a hybrid user's call-forward state: whether it is available and activated, the voicemail
 * flag, the phone number and the forward type. The setters are internal. Clear defines the reset
 * state, which the parameterless constructor also uses, and the copy constructor duplicates every
 * field. Both formatters go through ToStringInternal.
 */
#nullable enable
using Rainbow.Private;

namespace Rainbow.Model
{
    /// <summary>
    /// Describes hybrid user forward status/details
    /// </summary>
    [RainbowJsonAvoidParser]
    public class HybridCallForwardStatus
    {
        /// <summary>
        /// Define is the forward is available
        /// </summary>
        public bool Available { get; internal set; }
        /// <summary>
        /// Define if the forward is activated
        /// </summary>
        public bool Activated { get; internal set; }
        /// <summary>
        /// Define is the voicemail forward is activated
        /// </summary>
        public bool VoiceMail { get; internal set; }
        /// <summary>
        /// User phone number to forward calls
        /// </summary>
        public string? PhoneNumber { get; internal set; }
        /// <summary>
        /// Type of forward
        /// </summary>
        public string? ForwardType { get; internal set; }

        /// <summary>
        /// Any details value other than "small" gives the five-field form.
        /// </summary>
        public string ToString(string details = "medium")
        {
            return ToStringInternal(false, details);
        }

        public override string ToString()
        {
            return ToStringInternal(false, "medium");
        }

        public string ToLogString(string details = "medium")
        {

            return ToStringInternal(true, details);
        }

        internal string ToStringInternal(bool asLog, string details)
        {

            // The short form shows only the two flags and leaves out VoiceMail, PhoneNumber and
            // ForwardType.
            if (details == "small")
                return $"Available:[{Available}] - Activated:[{Activated}]";

            var separator = Util.LogElementSeparator();
            // As in the overflow class, only the phone number is passed through asLog-aware
            // formatting.
            return $"{separator}Available:[{Available}]{separator}Activated:[{Activated}]{separator}VoiceMail:[{VoiceMail}]{separator}PhoneNumber:[{Util.ToPhoneNumberInternal(asLog, PhoneNumber)}]{separator}ForwardType:[{ForwardType}]";
        }

        public HybridCallForwardStatus()
        {
            Clear();
        }

        /// <summary>
        /// The reset state has all flags false, an empty number and ForwardType "no_forward" rather
        /// than an empty string.
        /// </summary>
        public void Clear()
        {
            Available = false;
            Activated = false;
            VoiceMail = false;
            PhoneNumber = "";
            ForwardType = "no_forward";
        }

        /// <summary>
        /// Copies all five fields, so the new instance starts with the same state as its source.
        /// </summary>
        internal HybridCallForwardStatus(HybridCallForwardStatus callForwardStatus)
        {
            Available = callForwardStatus.Available;
            Activated = callForwardStatus.Activated;
            VoiceMail = callForwardStatus.VoiceMail;
            PhoneNumber = callForwardStatus.PhoneNumber;
            ForwardType = callForwardStatus.ForwardType;
        }
    }
}
