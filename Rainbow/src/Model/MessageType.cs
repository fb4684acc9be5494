namespace Rainbow.Model
{
    /// <summary>
    /// stanza type - set,get, result, error
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// stanza type set
        /// </summary>
        Set,
        /// <summary>
        /// stanza type get
        /// </summary>
        Get,
        /// <summary>
        /// stanza type result
        /// </summary>
        Result,
        /// <summary>
        /// stanza type error
        /// </summary>
        Error
    }
}
