namespace Sharp.Xmpp.Im
{
    /// <summary>
    /// Status codes of a multi-user chat presence (XEP-0045), valued by their code.
    /// </summary>
    public enum MucStatusType
    {
        RoomJoined = 110,
        BanBanned = 301,
        BanKick = 307,
        ExitKicked = 321,
        ExitLost = 333,
        // Not a status code: the legacy code of the conflict error a join with a taken nickname gets.
        NickConflict = 409
    }
}
