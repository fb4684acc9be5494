namespace Sharp.Xmpp.Im
{
    /// <summary>
    /// Chat states (XEP-0085); the name in lower case is the element sent.
    /// </summary>
    public enum ChatState
    {
        Active,
        Composing,
        Paused,
        Inactive,
        Gone
    }
}
