namespace Sharp.Xmpp.Extensions
{
    /// <summary>
    /// How an archive query ended.
    /// </summary>
    public enum MamResult
    {
        Completed,
        Error
    }
}
