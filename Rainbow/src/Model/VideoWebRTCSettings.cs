using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// This class represents all the simulcast WebRTC settings that can be dynamically changed (per device)
    /// </summary>
    /// <see href="https://hal.inria.fr/hal-01591370/document"/>
    /// <seealso href="https://webrtc.github.io/samples/src/content/peerconnection/audio/"/>
    public class VideoWebRTCSettings
    {
        /// <summary>
        /// Parse JSON from JSON formatted string to build a new VideoWebRTCSettings object.
        /// </summary>
        /// <param name="jsonString">JSON to parse, as a string</param>
        /// <param name="nodeName">If provided, specify the specific node to analyse</param>
        /// <returns>A new VideoWebRTCSettings object build based on given JSON, as a string, or <see langword="null" /> if parsing failed.</returns>
        public static VideoWebRTCSettings FromJson(string jsonString, string nodeName = null)
        {
            // A string that does not parse to a JSON object gives null.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Parse JSON from <see cref="JSONNode"/> to build a new VideoWebRTCSettings object.
        /// </summary>
        /// <param name="jsonNode">JSON to parse, as a <see cref="JSONNode"/></param>
        /// <param name="nodeName">If provided, specify the specific node to analyse</param>
        /// <returns>A new VideoWebRTCSettings object build based on given JSON, as a <see cref="JSONNode"/>, or <see langword="null" /> if parsing failed.</returns>
        public static VideoWebRTCSettings FromJson(JSONNode jsonNode, string nodeName = null)
        {
            // A missing or non-object node gives null, not default settings.
            if (jsonNode == null || !jsonNode.IsObject)
            {
                return null;
            }
            // Only one wrapping level is unwrapped, because the recursive call passes no node
            // name.
            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                return FromJson(jsonNode[nodeName]);
            }

            // A failure in any step, including the nested simulcast parse, makes the whole result
            // null.
            try
            {
                var videoWebRTCSettings = new VideoWebRTCSettings();
                // The JSON key is simulcastProfileBandwidth, the same name given by the attribute
                // on SimulcastBandwidth.
                SimulcastWebRTCSettings simulcastBandwidth = SimulcastWebRTCSettings.FromJson(jsonNode["simulcastProfileBandwidth"]);
                // SimulcastBandwidth is set only when the nested node parses. Otherwise it stays
                // null, so readers must check it.
                if (simulcastBandwidth != null)
                {
                    videoWebRTCSettings.SimulcastBandwidth = simulcastBandwidth;
                }
                // A missing flag reads as false, which turns simulcast off.
                videoWebRTCSettings.EnableSimulcast = UtilJson.AsBoolean(jsonNode, "enableSimulcast", false);
                // A missing bandwidth reads as 0. Both bandwidth values are stored as they come,
                // with no range check.
                videoWebRTCSettings.MaxBandwidth = UtilJson.AsInt(jsonNode, "maxBandwidth", 0);
                videoWebRTCSettings.CellularBandwidth = UtilJson.AsInt(jsonNode, "cellularBandwidth", 0);

                // Reached only if all the reads above completed without throwing.
                return videoWebRTCSettings;
            }
            catch
            {
                // Nothing to do
            }
            return null;
        }

        #region Accessors

        /// <summary>
        /// Flag used to configure and enable or disable the use of bandwidth profiles on profiled and non profiled conferences in both video and sharing
        /// <para><see langword="true"/> This flag set the WebRTC bandwidth profile as define in <see cref="SimulcastWebRTCSettings"/>.</para>
        /// <para>If <see langword="false"/> the client default bandwidth profile web assets values will be used.</para>
        /// </summary>
        [RainbowJsonSpecificName("simulcastProfileBandwidth")]
        public SimulcastWebRTCSettings SimulcastBandwidth { get; set; }

        /// <summary>
        /// Enable the user to send simulcast video streams.
        /// </summary>
        public bool EnableSimulcast { get; set; }

        /// <summary>
        /// Maximum bandwidth used for video in wifi connections
        /// </summary>
        public int MaxBandwidth { get; set; }

        /// <summary>
        /// Maximum bandwidth used for video in cellular connections
        /// </summary>
        public int CellularBandwidth { get; set; }

        #endregion Accessors
    }
}
