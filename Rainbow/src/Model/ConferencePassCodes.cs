using Rainbow.Private;

namespace Rainbow.Model
{
    /// <summary>
    /// This class contains conference passcodes.
    /// </summary>
    [RainbowJsonAvoidParser]
    public class ConferencePassCodes
    {
        /// <summary>
        ///  Provide the passcode for moderator
        /// </summary>
        public string ModeratorPassCode { get; set; }

        /// <summary>
        ///  Provide the passcode for participant
        /// </summary>
        public string ParticipantPassCode { get; set; }

        /// <summary>
        /// Display object
        /// </summary>
        public override string ToString()
        {
            string EOL = Util.LogElementSeparator();
            // Both passcodes are written in plain text, so the string reveals them wherever it is
            // logged.
            return $"{EOL}ModeratorPassCode:[{ModeratorPassCode}]{EOL}ParticipantPassCode:[{ParticipantPassCode}]";
        }
    }
}
