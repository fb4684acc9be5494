using System;
using Microsoft.Extensions.Logging;
using Rainbow.Events;
using Sharp.Xmpp.Extensions;

namespace Rainbow
{
    /// <summary>
    /// Invitations between users: the changes reported by the event pipe (XMPP or S2S), raised
    /// by action.
    /// </summary>
    public class Invitations
    {
        private readonly ILogger log;

        public event EventHandler<InvitationEventArgs> InvitationReceived;

        public event EventHandler<InvitationEventArgs> InvitationUpdated;

        public event EventHandler<InvitationEventArgs> InvitationDeleted;

        internal Invitations(Application application)
        {
            log = LogFactory.CreateLogger<Invitations>(application.LoggerPrefix);
            application.GetXmpp().UserInvitation += Xmpp_UserInvitation;
        }

        /// <summary>
        /// action "create" is a new invitation, "delete" a removed one; any other an update.
        /// </summary>
        internal void Xmpp_UserInvitation(object sender, UserInvitationEventArgs e)
        {
            log.LogDebug("[UserInvitation] Id:[{Id}] - Action:[{Action}] - Status:[{Status}]", e.Id, e.Action, e.Status);
            var handler = e.Action switch
            {
                "create" => InvitationReceived,
                "delete" => InvitationDeleted,
                _ => InvitationUpdated
            };
            Util.Raise(handler, this, new InvitationEventArgs(e.Id));
        }
    }
}
