using Rainbow.Private;

namespace Rainbow.Model
{
    /// <summary>
    /// Helper class used to represent the modified media during a conference.
    /// </summary>
    [RainbowJsonAvoidParser]
    public class MediaService
    {
        /// <summary>
        /// Call identifier of a published service
        /// </summary>
        public string CallId { get; private set; }

        /// <summary>
        /// <see cref="Rainbow.Model.Peer"/> object unpublished or modified media.
        /// </summary>
        public Peer Peer { get; private set; }

        /// <summary>
        /// Media details of a published service
        /// </summary>
        public int Media { get; private set; }

        /// <summary>
        /// MediaService constructor
        /// </summary>
        /// <param name="callId"><see cref="CallId"/> attribute</param>
        /// <param name="peer"><see cref="Peer"/> attribute</param>
        /// <param name="media"><see cref="Media"/> attribute</param>
        public MediaService(string callId, Peer peer, int media)
        {
            // Values are fixed here; every property has a private setter.
            CallId = callId;
            // Stores what Peer.FromPeer returns rather than the reference passed in.
            Peer = Model.Peer.FromPeer(peer);
            Media = media;
        }

        /// <summary>
        /// Returns a human-readable string representation of the <see cref="MediaService"/> object.
        /// </summary>
        /// <returns>A human-readable string representation of the <see cref="MediaService"/> object.</returns>
        public override string ToString()
        {
            // Fetched once and used before each labelled field.
            string LE = Util.LogElementSeparator();
            // Peer goes through its own ToString without a label, in the same layout as
            // MediaPublication.
            return $"{LE}CallId:[{CallId}]" +
                $"{Peer}" +
                $"{LE}Media:[{Media}]";
        }
    }
}
