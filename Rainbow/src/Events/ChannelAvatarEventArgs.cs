using System;

namespace Rainbow.Events
{
    /// <summary>
    /// event args for the Channel Avatar Event
    /// </summary>
    public class ChannelAvatarEventArgs : EventArgs
    {
        /// <summary>
        /// The id of the channel
        /// </summary>
        public string ChannelId { get; private set; }

        /// <summary>
        /// The status of the operation
        /// </summary>
        public string Status { get; private set; }

        /// <summary>
        /// Build a ChannelAvatarEventArgs object from arguments
        /// </summary>
        /// <param name="channelId">The unique identification number of the channel related to the avatar creation, update or delete</param>
        /// <param name="status">the avatar created, updated, or deleted</param>
        public ChannelAvatarEventArgs(string channelId, string status)
        {
            ChannelId = channelId;
            Status = status;
        }
    }
}
