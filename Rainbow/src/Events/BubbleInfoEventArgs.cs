using System;

namespace Rainbow.Events
{
    /// <summary>
    /// event args for the Bubble Info Event
    /// </summary>
    public class BubbleInfoEventArgs : EventArgs
    {
        /// <summary>
        /// The id of the bubble
        /// </summary>
        public string BubbleId { get; private set; }

        /// <summary>
        /// The account id of the bubble
        /// </summary>
        public string BubbleJid { get; private set; }

        /// <summary>
        /// The updated name of the bubble
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The updated topic of the bubble
        /// </summary>
        public string Topic { get; private set; }

        /// <summary>
        /// Build a BubbleInfoEventArgs object from arguments
        /// </summary>
        /// <param name="bubbleId">The unique identification number of the bubble related to the info update</param>
        /// <param name="bubbleJid">The account id of the bubble related to the info update</param>
        /// <param name="name">the new bubble name</param>
        /// <param name="topic">the new bubble topic</param>
        public BubbleInfoEventArgs(string bubbleId, string bubbleJid, string name, string topic)
        {
            BubbleId = bubbleId;
            BubbleJid = bubbleJid;
            Name = name;
            Topic = topic;
        }
    }
}
