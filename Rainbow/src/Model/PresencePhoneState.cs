using Rainbow.Events;
using Rainbow.Private;

namespace Rainbow.Model
{
    // Define the state of the telephony service
    [RainbowJsonAvoidParserAttribute]
    public class PresencePhoneState
    {
        public PresencePhoneState()
        {
        }

        /// <summary>
        /// The call has ended (hang up
        /// </summary>
        public static readonly string EVT_CONNECTION_CLEARED = "EVT_CONNECTION_CLEARED";

        /// <summary>
        /// The user has no phone
        /// </summary>
        public static readonly string NOT_AVAILABLE = "NOT_AVAILABLE";

        /// <summary>
        /// The Call is beginning - The user can hear his interlocutor but the interlocutor is still silence
        /// </summary>
        public static readonly string EVT_SERVICE_INITIATED = "EVT_SERVICE_INITIATED";

        /// <summary>
        /// The call is established - user and interlocutor can talk - the RTP flux is available on the media port
        /// </summary>
        public static readonly string EVT_ESTABLISHED = "EVT_ESTABLISHED";
    }
}
