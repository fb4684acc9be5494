/*
 * Immutable event data about an invitation: the constructor stores four strings (id, action, type,
 * status) as given, without checking them, and none can change afterwards.
 */
using System;

namespace Sharp.Xmpp.Extensions
{
    /// <summary>
    /// An invitation between users was created or changed.
    /// </summary>
    public class UserInvitationEventArgs : EventArgs
    {
        public string Id { get; }
        public string Action { get; }
        public string Type { get; }
        public string Status { get; }

        public UserInvitationEventArgs(string id, string action, string type, string status)
        {
            Id = id;
            Action = action;
            Type = type;
            Status = status;
        }
    }
}
