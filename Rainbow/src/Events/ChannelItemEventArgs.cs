using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies every updates about channels items
    /// </summary>

    public class ChannelItemEventArgs : EventArgs
    {
        /// <summary>
        /// The id of the related channel
        /// </summary>
        public string ChannelId { get; private set; }

        /// <summary>
        /// The related id channel item object being messae received or acknowledgment received
        /// </summary>
        public string ItemId { get; private set; }

        /// <summary>
        /// channel item action - publish or acknowledgment
        /// </summary>
        public string Action { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="channelId">The id of the related channel</param>
        /// <param name="itemId">The related id channel item object being message received or acknowledgment received</param>
        /// <param name="action">channel item action - publish or acknowledgment</param>
        public ChannelItemEventArgs(string channelId, string itemId, string action)
        {
            ChannelId = channelId;
            ItemId = itemId;
            Action = action;
        }
    }
}
