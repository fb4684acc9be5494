/*
 * Immutable event data: the constructor stores a peer's address and its new chat state, which are
 * read-only afterwards.
 */
using System;
using Sharp.Xmpp.Im;

namespace Sharp.Xmpp.Extensions
{
    /// <summary>
    /// A peer's chat state (XEP-0085) changed.
    /// </summary>
    public class ChatStateChangedEventArgs : EventArgs
    {
        public Jid Jid { get; }
        public ChatState ChatState { get; }

        public ChatStateChangedEventArgs(Jid jid, ChatState chatState)
        {
            Jid = jid;
            ChatState = chatState;
        }
    }
}
