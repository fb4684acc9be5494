namespace Sharp.Xmpp.Extensions
{
    /// <summary>
    /// Urgency of a message; anything but None goes out as a header whose value is the name in
    /// lower case.
    /// </summary>
    public enum Urgency
    {
        None,
        Low,
        Middle,
        High
    }
}
