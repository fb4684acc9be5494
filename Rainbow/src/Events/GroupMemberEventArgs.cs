using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notification about a member being added or deleted from a group
    /// </summary>

    public class GroupMemberEventArgs : EventArgs
    {
        /// <summary>
        /// Group Id
        /// </summary>
        public string GroupId { get; private set; }

        /// <summary>
        /// User Id
        /// </summary>
        public string UserId { get; private set; }

        /// <summary>
        /// Action provided (add, delete)
        /// </summary>
        public string Action { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="groupId">The Group Id</param>
        /// <param name="userId">The User</param>
        /// <param name="action">The action provided</param>
        public GroupMemberEventArgs(string groupId, string userId, string action)
        {
            GroupId = groupId;
            UserId = userId;
            Action = action;
        }
    }
}
