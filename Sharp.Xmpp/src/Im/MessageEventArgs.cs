using System;

namespace Sharp.Xmpp.Im
{
    /// <summary>
    /// A received message and the address it came from.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public Jid Jid { get; }
        public Message Message { get; }

        public MessageEventArgs(Jid jid, Message message)
        {
            Jid = jid;
            Message = message;
        }
    }
}
