/*
 * Holds the nomadic status of a user's line as five flat values and renders them as text. A new
 * object starts from Clear(), so Available, Activated and ComputerMode are false, PhoneNumber is
 * an empty string and MakeCallInitiatorIsMain is true. The internal copy constructor duplicates
 * another instance field by field. The three text methods all go through ToStringInternal and
 * differ only in the asLog flag and the detail level they pass.
 */
using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// This object contains the status of a nomadic user.
    /// </summary>
    [RainbowJsonAvoidParser]
    public class HybridNomadicStatus
    {
        /// <summary>
        /// Checks if the line is Active
        /// </summary>
        public bool Available { get; internal set; }

        /// <summary>
        /// Checks if the line is used by the native softphone. Current nomadic trunk
        /// </summary>
        public bool Activated { get; internal set; }

        /// <summary>
        /// Checks if the computer mode has been activated. Deprecated
        /// </summary>
        public bool ComputerMode { get; internal set; }

        /// <summary>
        /// Number to call by the Current nomadic trunk
        /// </summary>
        public string PhoneNumber { get; internal set; }

        /// <summary>
        /// Specifies the device that starts the call: Main device or the group device. `true` if the main device initiates the call. `false` if the group device initiates the call 
        /// </summary>
        public bool MakeCallInitiatorIsMain { get; internal set; }

        /// <summary>
        /// Used to present this object in strings
        /// </summary>
        /// <param name="details">contains 'small', 'medium' or 'detailed'</param>
        public string ToString(string details = "medium")
        {
            return ToStringInternal(false, details);
        }

        /// <summary>
        /// Used to present this object in strings
        /// </summary>
        public override string ToString()
        {
            return ToStringInternal(false, "medium");
        }

        /// <summary>
        /// Used to present this object in strings
        /// </summary>
        /// <param name="details">contains 'small', 'medium' or 'detailed'</param>
        public string ToLogString(string details = "medium")
        {
            return ToStringInternal(true, details);
        }

        /// <summary>
        /// Only the exact, case-sensitive string "small" gets compact output: fields joined by " -
        /// " with nothing before the first, e.g. "Available:[False] - Activated:[False] -
        /// ComputerMode:[False] - PhoneNumber:[...] - MakeCallInitiatorIsMain:[True]". Any other
        /// value, including "medium", "detailed" or null, puts Util.LogElementSeparator() before
        /// every field, the first one included.
        /// </summary>
        internal string ToStringInternal(bool asLog, string details)
        {
            string separator, separator2;
            if (details == "small")
            {
                separator = " - ";
                separator2 = "";
            }
            else
            {
                separator = separator2 = Util.LogElementSeparator();
            }
            // The phone number is the only field passed through a helper, and that helper receives
            // asLog, so it decides how the number appears in log output versus display output; the
            // booleans print as True or False.
            return $"{separator2}Available:[{Available}]" +
                   $"{separator}Activated:[{Activated}]" +
                   $"{separator}ComputerMode:[{ComputerMode}]" +
                   $"{separator}PhoneNumber:[{Util.ToPhoneNumberInternal(asLog, PhoneNumber)}]" +
                   $"{separator}MakeCallInitiatorIsMain:[{MakeCallInitiatorIsMain}]";
        }

        /// <summary>
        /// Builds an empty HybridNomadicStatus object
        /// </summary>
        public HybridNomadicStatus()
        {
            Clear();
        }

        /// <summary>
        /// Clear the HybridNomadicStatus object
        /// </summary>
        public void Clear()
        {
            Available = false;
            Activated = false;
            ComputerMode = false;
            PhoneNumber = "";
            // The main device initiates calls by default; this is the only field that Clear sets
            // to true.
            MakeCallInitiatorIsMain = true;
        }

        /// <summary>
        /// Copy HybridNomadicStatus object
        /// </summary>
        /// <param name="nomadicStatus"></param>
        internal HybridNomadicStatus(HybridNomadicStatus nomadicStatus)
        {
            // Requires a non-null source, because a null argument throws NullReferenceException on
            // the first read. Clear is not called here because every field is assigned.
            Available = nomadicStatus.Available;
            Activated = nomadicStatus.Activated;
            ComputerMode = nomadicStatus.ComputerMode;
            PhoneNumber = nomadicStatus.PhoneNumber;
            MakeCallInitiatorIsMain = nomadicStatus.MakeCallInitiatorIsMain;
        }

    }
}
