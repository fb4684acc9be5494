namespace Rainbow.Model
{
    /// <summary>
    /// How far a transfer is: bytes moved so far and the share done (0 to 1).
    /// </summary>
    public class TransferProgress
    {
        public long SizeTransferred { get; set; }

        public float Progress { get; set; }
    }
}
