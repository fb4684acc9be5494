using Rainbow.Enums;

namespace Rainbow
{
    /// <summary>
    /// What the SDK may do or use, read by its services: the event pipe, XMPP stream management,
    /// upload chunk sizes, HTTP settings and logs.
    /// </summary>
    public class Restrictions
    {
        /// <summary>
        /// How the server events reach the SDK (XMPP by default).
        /// </summary>
        public SdkEventMode EventMode { get; set; } = SdkEventMode.XMPP;

        /// <summary>
        /// Whether XMPP stream management (and so the resume of a lost session) is used.
        /// </summary>
        public bool StreamManagement { get; set; } = true;

        /// <summary>
        /// Set from the current company: its users send the monitoring request with their first
        /// presence.
        /// </summary>
        public bool IsMonitorable { get; internal set; }

        public bool UseHubTelephony { get; set; }

        /// <summary>
        /// Size (bytes) of the parts of an upload; the smaller of this and MaxChunkSizeUpload is
        /// used.
        /// </summary>
        public int ChunkSizeUpload { get; set; } = 1024 * 1024;

        public int MaxChunkSizeUpload { get; internal set; } = 10 * 1024 * 1024;

        public int MaxConnectionsPerServer { get; set; } = 10;

        /// <summary>
        /// Logs every REST request (Debug).
        /// </summary>
        public bool LogRestRequest { get; set; }

        /// <summary>
        /// Logs the REST requests that failed (Error) when LogRestRequest is not set.
        /// </summary>
        public bool LogRestRequestOnError { get; set; } = true;
    }
}
