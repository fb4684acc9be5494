using Rainbow.Model;
using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notification about a member being added or deleted from a channel
    /// </summary>

    public class ChannelMemberEventArgs : EventArgs
    {
        /// <summary>
        /// The Channel member
        /// </summary>
        public ChannelMember Member { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="member">The Channel member involved in the notification</param>
        public ChannelMemberEventArgs(ChannelMember member)
        {
            Member = member;
        }
    }
}
