namespace Sharp.Xmpp.Core
{
    /// <summary>
    /// The type attribute of a stanza error (RFC 6120, 8.3.2).
    /// </summary>
    public enum ErrorType
    {
        Auth,
        Cancel,
        Continue,
        Modify,
        Wait
    }
}
