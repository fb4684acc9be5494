using Rainbow.Events;
using Rainbow.Private;

namespace Rainbow.Model
{
    /// <summary>
    /// Presence details that can be aded to all or some presence levels when the SDK user makes an App.DemandPresence() to tell what are the current eventual media sessions (background task) that he is involed in or his own tasks 
    /// </summary>
    [RainbowJsonAvoidParserAttribute]
    public class PresenceDetails
    {
        public PresenceDetails()
        {
        }

        /// <summary>
        /// Inactive (nothing in background) presence detail
        /// </summary>
        public static readonly string Inactive       = "inactive";

        /// <summary>
        /// Audio call background (on going) presence detail
        /// </summary>
        public static readonly string Audio          = "audio";

        /// <summary>
        /// Video call background (on going) presence detail
        /// </summary>
        public static readonly string Video          = "video";

        /// <summary>
        /// Sharing background (on going) presence detail
        /// </summary>
        public static readonly string Sharing        = "sharing";
        
        /// <summary>
        /// Presentation background (on going) presence detail
        /// </summary>
        public static readonly string Presentation   = "presentation";

        /// <summary>
        /// In a telephony meeting background (on going) presence detail
        /// </summary>
        public static readonly string Phone          = "phone";

        /// <summary>
        /// In an appointment background (on going) presence detail
        /// </summary>
        public static readonly string Appointment    = "appointment";

        /// <summary>
        /// Out of office background (on going) presence detail
        /// </summary>
        public static readonly string OutOfOffice    = "out_of_office";

        /// <summary>
        /// Busy on Outlook background (on going) presence detail
        /// </summary>
        public static readonly string Busy           = "busy";

        /// <summary>
        /// On a Teams meeting presence detail
        /// </summary>
        public static readonly string Teams          = "Teams";
    }
}
