using NLog;
using System;

namespace Rainbow
{
    /// <summary>
    /// NLog loggers of the SDK's Jingle (SDP) code: one per class, and the shared "WEBRTC" one.
    /// </summary>
    public static class LogConfigurator
    {
        public static Logger GetLogger(Type type)
        {
            return LogManager.GetLogger(type.FullName);
        }

        public static Logger GetWebRTCLogger(Type type)
        {
            return LogManager.GetLogger("WEBRTC");
        }
    }
}
