namespace Sharp.Xmpp.Im
{
    /// <summary>
    /// An occupant of a multi-user chat room.
    /// </summary>
    public class Occupant
    {
        /// <summary>
        /// room@service/nickname
        /// </summary>
        public Jid GroupJid { get; }

        /// <summary>
        /// The occupant's own address, when the room exposes it.
        /// </summary>
        public Jid RealJid { get; }

        public Occupant(Jid groupJid, Jid realJid)
        {
            GroupJid = groupJid;
            RealJid = realJid;
        }
    }
}
