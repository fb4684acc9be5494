namespace Sharp.Xmpp.Extensions
{
    /// <summary>
    /// What a delivery receipt tells: the server stored the message, or the peer's client
    /// received or read it.
    /// </summary>
    public enum ReceiptType
    {
        ServerReceived,
        PeerReceived,
        PeerRead
    }
}
