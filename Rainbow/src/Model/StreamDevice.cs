using Rainbow.Events;
using Rainbow.Private;
using System;

namespace Rainbow.Model
{
    /// <summary>
    /// an Audio/Video device on a Rainbow connected application
    /// </summary>
    [RainbowJsonAvoidParserAttribute]
    public class StreamDevice
    {
        public enum KindType
        {
            /// <summary>
            /// Unknown Device
            /// </summary>
            Unknown,

            /// <summary>
            /// Audio Input Device
            /// </summary>
            AudioInput,

            /// <summary>
            /// Video Input Device
            /// </summary>
            VideoInput,

            /// <summary>
            /// Audio Output Device
            /// </summary>
            AudioOutput
        }

        public static KindType KindTypeFromString(string kind)
        {
            kind = kind.ToLower();
            switch (kind)
            {
                case "audioinput":
                    return KindType.AudioInput;

                case "videoinput":
                    return KindType.VideoInput;

                case "audiooutput":
                    return KindType.AudioOutput;

                default:
                    return KindType.Unknown;
            }
        }

        public static string StringFromKindType(KindType kind)
        {
            return kind.ToString("g").ToLower();
        }

        public string DeviceId { get; set; }

        public KindType Kind { get; set; }

        public string Label { get; set; }

        public string GroupId { get; set; }

        /// <summary>
        /// Build a new StreamDevice Object
        /// </summary>
        /// <param name="deviceId">The device id</param>
        /// <param name="kind">The device type</param>
        /// <param name="label">The device label</param>
        /// <param name="groupId">The device groupid</param>
        public StreamDevice(string deviceId, KindType kind, string label, string groupId)
        {
            DeviceId = deviceId;
            Kind = kind;
            Label = label;
            GroupId = groupId;
        }

        public override string ToString()
        {
            return $"Kind:[{Kind}] - Label:[{Label}] - DeviceId:[{DeviceId}] - GroupId:[{GroupId}]";
        }
    }
}
