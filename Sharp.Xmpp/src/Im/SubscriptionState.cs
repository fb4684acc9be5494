namespace Sharp.Xmpp.Im
{
    /// <summary>
    /// The subscription of a roster item (RFC 6121, 2.1.2.5).
    /// </summary>
    public enum SubscriptionState
    {
        None,
        To,
        From,
        Both
    }
}
