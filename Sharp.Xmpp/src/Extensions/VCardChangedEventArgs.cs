using System;

namespace Sharp.Xmpp.Extensions
{
    /// <summary>
    /// What changed in a contact's vCard.
    /// </summary>
    public enum VCardInfoChanged
    {
        PhotoInfo,
        Other
    }

    /// <summary>
    /// A contact's vCard changed.
    /// </summary>
    public class VCardChangedEventArgs : EventArgs
    {
        public Jid Jid { get; }
        public VCardInfoChanged Type { get; }

        public VCardChangedEventArgs(Jid jid, VCardInfoChanged type)
        {
            Jid = jid;
            Type = type;
        }
    }
}
