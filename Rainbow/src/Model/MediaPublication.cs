using Rainbow.Private;

namespace Rainbow.Model
{
    /// <summary>
    /// Helper class used to represent a publication inside <see cref="Conference"/>.
    /// </summary>
    [RainbowJsonAvoidParser]
    public class MediaPublication
    {
        /// <summary>
        /// Call identifier of the added publication
        /// </summary>
        public string CallId { get; private set; }

        /// <summary>
        /// <see cref="Peer"/> object added as publication
        /// </summary>
        public Peer Peer { get; private set; }

        /// <summary>
        /// Media details of the added publication.
        /// </summary>
        public int Media { get; private set; }

        /// <summary>
        /// Flag indicating whether this stream shall carry media using multiple SSRC (Synchronization Source)
        /// (<see href="https://tools.ietf.org/html/draft-ietf-mmusic-sdp-simulcast-13">Simulcast is not mentioned in standards</see>).
        /// </summary>
        public bool Simulcast { get; set; }

        /// <summary>
        /// MediaPublication constructor
        /// </summary>
        /// <param name="callId"><see cref="CallId"/> attribute</param>
        /// <param name="peer"><see cref="Peer"/> attribute</param>
        /// <param name="media"><see cref="Media"/> attribute</param>
        /// <param name="simulcast"><see cref="Simulcast"/> attribute</param>
        public MediaPublication(string callId, Peer peer, int media, bool simulcast = false)
        {
            // All values are set once here; CallId, Peer and Media have private setters, so only
            // Simulcast can change later.
            CallId = callId;
            // The object keeps what Peer.FromPeer returns, not the caller's reference.
            Peer = Model.Peer.FromPeer(peer);
            Media = media;
            // Simulcast defaults to false when the caller leaves it out.
            Simulcast = simulcast;
        }

        /// <summary>
        /// Returns a human-readable string representation of the <see cref="MediaPublication"/> object.
        /// </summary>
        /// <returns>A human-readable string representation of the <see cref="MediaPublication"/> object.</returns>
        public override string ToString()
        {
            // Fetched once and used before each field so the log layout matches the other models.
            string LE = Util.LogElementSeparator();
            // Peer is written through its own ToString with no label or separator, so its text
            // appears between CallId and Media.
            return $"{LE}CallId:[{CallId}]" +
                $"{Peer}" +
                $"{LE}Media:[{Media}]" +
                $"{LE}Simulcast:[{Simulcast}]";
        }
    }
}
