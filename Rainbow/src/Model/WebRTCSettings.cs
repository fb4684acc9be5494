using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// This class represents the WebRTC settings
    /// </summary>
    public class WebRTCSettings
    {
        /// <summary>
        /// Parse JSON from JSON formatted string to build a new WebRTCSettings object.
        /// </summary>
        /// <param name="jsonString">JSON to parse, as a string</param>
        /// <param name="nodeName">If provided, specify the specific node to analyse</param>
        /// <returns>A new WebRTCSettings object build based on given JSON, as a string, or <see langword="null" /> if parsing failed.</returns>
        public static WebRTCSettings FromJson(string jsonString, string nodeName = null)
        {
            // A string that does not parse to a JSON object gives null.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Parse JSON from <see cref="JSONNode"/> to build a new WebRTCSettings object.
        /// </summary>
        /// <param name="jsonNode">JSON to parse, as a <see cref="JSONNode"/></param>
        /// <param name="nodeName">If provided, specify the specific node to analyse</param>
        /// <returns>A new WebRTCSettings object build based on given JSON, as a <see cref="JSONNode"/>, or <see langword="null" /> if parsing failed.</returns>
        public static WebRTCSettings FromJson(JSONNode jsonNode, string nodeName = null)
        {
            // A null or non-object node gives null rather than an object with no settings.
            if (jsonNode == null || !jsonNode.IsObject)
            {
                return null;
            }
            // Only one wrapping node is unwrapped; the recursive call passes no node name.
            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                return FromJson(jsonNode[nodeName]);
            }

            // Each sub-setting is optional. A section that is missing or fails to parse leaves its
            // property null, while the other sections still load.
            try
            {
                // Built first and filled step by step, so the order of the sections below does not
                // matter.
                var webRTCSettings = new WebRTCSettings();
                // The JSON keys audioExt, videoExt and sharingExt differ in case from the names on
                // the attributes below, so reading and writing need not share one key.
                AudioWebRTCSettings audio = AudioWebRTCSettings.FromJson(jsonNode["audioExt"]);
                if (audio != null)
                {
                    webRTCSettings.Audio = audio;
                }
                VideoWebRTCSettings video = VideoWebRTCSettings.FromJson(jsonNode["videoExt"]);
                if (video != null)
                {
                    webRTCSettings.Video = video;
                }
                SharingWebRTCSettings share = SharingWebRTCSettings.FromJson(jsonNode["sharingExt"]);
                if (share != null)
                {
                    webRTCSettings.Sharing = share;
                }
                NegotiationWebRTCSettings negotiation = NegotiationWebRTCSettings.FromJson(jsonNode["negotiation"]);
                if (negotiation != null)
                {
                    webRTCSettings.Negotiation = negotiation;
                }
                QosWebRTCSettings qos = QosWebRTCSettings.FromJson(jsonNode["qos"]);
                if (qos != null)
                {
                    webRTCSettings.Qos = qos;
                }
                IceWebRTCSettings ice = IceWebRTCSettings.FromJson(jsonNode["ice"]);
                if (ice != null)
                {
                    webRTCSettings.Ice = ice;
                }
                // Id and Type default to empty strings and are internal, so only code inside this
                // library can read them.
                webRTCSettings.Id = UtilJson.AsString(jsonNode, "id", "");
                webRTCSettings.Type = UtilJson.AsString(jsonNode, "type", "");

                // Returned even if every section is missing, as long as the node was a JSON
                // object.
                return webRTCSettings;
            }
            catch
            {
                // Nothing to do
            }
            // Reached only if something above threw; none of the partly filled settings are kept.
            return null;
        }

        #region Accessors

        /// <summary>
        /// Audio WebRTC settings
        /// </summary>
        [RainbowJsonSpecificName("AudioExt")]
        public AudioWebRTCSettings Audio { get; set; }

        /// <summary>
        /// Video WebRTC settings
        /// </summary>
        [RainbowJsonSpecificName("VideoExt")]
        public VideoWebRTCSettings Video { get; set; }

        /// <summary>
        /// Video Sharing WebRTC settings
        /// </summary>
        [RainbowJsonSpecificName("SharingExt")]
        public SharingWebRTCSettings Sharing { get; set; }

        /// <summary>
        /// Negotiation WebRTC settings
        /// </summary>
        public NegotiationWebRTCSettings Negotiation { get; set; }

        /// <summary>
        /// Quality Of Service WebRTC settings
        /// </summary>
        public QosWebRTCSettings Qos { get; set; }

        /// <summary>
        /// Ice WebRTC settings
        /// </summary>
        public IceWebRTCSettings Ice { get; set; }

        /// <summary>
        /// Internal, filled only from the id key in FromJson.
        /// </summary>
        internal string Id { get; set; }

        /// <summary>
        /// Internal, filled only from the type key in FromJson.
        /// </summary>
        internal string Type { get; set; }

        #endregion Accessors
    }
}
