using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notification about an invitation
    /// </summary>

    public class InvitationEventArgs : EventArgs
    {
        /// <summary>
        /// Invitation Id
        /// </summary>
        public string InvitationId { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="invitationId">The invitation Id involved in the notification</param>
        public InvitationEventArgs(string invitationId)
        {
            InvitationId = invitationId;
        }
    }
}
