/*
 * Holds a hybrid user's overflow-forward state: whether it is available, whether it is activated,
 * and the phone number used. The setters are internal, so outside code reads the state, while
 * Clear and the copy constructor reset it or duplicate it. The two formatters share
 * ToStringInternal.
 */
#nullable enable
using Rainbow.Private;

namespace Rainbow.Model
{
    /// <summary>
    /// Describes hybrid user forward overflow status/details
    /// </summary>
    [RainbowJsonAvoidParser]
    public class HybridCallForwardOverflowStatus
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
        /// User phone number to forward calls
        /// </summary>
        public string? PhoneNumber { get; internal set; }

        /// <summary>
        /// Any details value other than "small" produces the full form with the phone number.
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

            // The short form leaves out the phone number entirely, so the asLog flag has no effect
            // on it.
            if (details == "small")
                return $"Available:[{Available}] - Activated:[{Activated}]";

            var separator = Util.LogElementSeparator();
            // The phone number goes through Util.ToPhoneNumberInternal together with asLog, which
            // is the only place where ToLogString's output can differ from ToString's.
            return $"{separator}Available:[{Available}]{separator}Activated:[{Activated}]{separator}PhoneNumber:[{Util.ToPhoneNumberInternal(asLog, PhoneNumber)}]";
        }

        public HybridCallForwardOverflowStatus()
        {
            // Starting from Clear gives a new instance false flags and an empty number rather than
            // a null one.
            Clear();
        }

        public void Clear()
        {
            Available = false;
            Activated = false;
            PhoneNumber = "";
        }

        /// <summary>
        /// Copies all three values into a new instance, so later changes to the copy leave the
        /// source unchanged.
        /// </summary>
        internal HybridCallForwardOverflowStatus(HybridCallForwardOverflowStatus callForwardOverflowStatus)
        {
            Available = callForwardOverflowStatus.Available;
            Activated = callForwardOverflowStatus.Activated;
            PhoneNumber = callForwardOverflowStatus.PhoneNumber;
        }
    }
}
