namespace Rainbow.Model
{
    /// <summary>
    /// Read, Received from Server, Received from Client
    /// </summary>
    public enum ReceiptType
    {
        /// <summary>
        /// Receipt received indicator from Server
        /// </summary>
        ServerReceived,
        /// <summary>
        /// Receipt received indicator from Client
        /// </summary>
        ClientReceived,
        /// <summary>
        /// Receipt received indicator from Read
        /// </summary>
        ClientRead,
        /// <summary>
        /// Receipt received indicator None
        /// </summary>
        None
    }
}
