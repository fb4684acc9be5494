namespace Sharp.Xmpp.Core
{
    /// <summary>
    /// The type attribute of an IQ stanza.
    /// </summary>
    public enum IqType
    {
        Get,
        Set,
        Result,
        Error
    }
}
