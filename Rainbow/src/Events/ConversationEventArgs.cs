using Rainbow.Model;
using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies any Conversation update
    /// </summary>

    public class ConversationEventArgs : EventArgs
    {
        /// <summary>
        /// The related Conversation object being updated
        /// </summary>
        public Conversation Conversation { get; private set; }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="conversation">The related Conversation object</param>
        public ConversationEventArgs(Conversation conversation)
        {
            Conversation = conversation;
        }
    }
}
