namespace Rainbow.Model
{
    /// <summary>
    /// ConferenceSharingTranfertStatus types
    /// </summary>
    public enum ConferenceSharingTranfertStatus
    {
        /// <summary>
        /// New Desktop Sharing has been requested.
        /// </summary>
        REQUEST,

        /// <summary>
        /// A new Desktop sharing has been refused.
        /// </summary>
        REFUSE,

        /// <summary>
        /// A new Desktop sharing user has accepted hte request.
        /// </summary>
        ACCEPT,
    }
}
