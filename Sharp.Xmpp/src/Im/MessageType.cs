namespace Sharp.Xmpp.Im
{
    /// <summary>
    /// The type attribute of a message stanza (RFC 6121, 5.2.2).
    /// </summary>
    public enum MessageType
    {
        Normal,
        Chat,
        Groupchat,
        Headline,
        Error
    }
}
