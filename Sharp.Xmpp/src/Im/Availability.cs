namespace Sharp.Xmpp.Im
{
    /// <summary>
    /// The availability a presence tells: offline (unavailable) or one of the show values.
    /// </summary>
    public enum Availability
    {
        Offline,
        Online,
        Away,
        Chat,
        Dnd,
        Xa
    }
}
