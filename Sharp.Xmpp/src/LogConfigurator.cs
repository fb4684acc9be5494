/*
 * Keeps a process-wide repository name and uses NLog to install an XML logging configuration and
 * hand out named loggers. Configure reports success only when the loaded configuration has a
 * target named after the current repository name, so SetRepositoryName must run before Configure
 * for another name to be matched.
 */
using NLog;
using NLog.Config;
using System;

namespace Sharp.Xmpp
{
    public static class LogConfigurator
    {
        private static string repositoryName = "Sharp.Ws.Xmpp";

        public static void SetRepositoryName(string name)
        {
            repositoryName = name;
        }

        public static string GetRepositoryName()
        {
            return repositoryName;
        }

        /* Configure log for Sharp.Xmpp */
        public static bool Configure(string xmlString)
        {
            try
            {
                var cfg = XmlLoggingConfiguration.CreateFromXmlString(xmlString);
                // An initialized configuration is installed globally even if no target matches
                // below and false is returned.
                if (true == cfg.InitializeSucceeded)
                {
                    LogManager.Configuration = cfg;

                    var list = LogManager.Configuration.ConfiguredNamedTargets;
                    if (list != null && list.Count > 0)
                        foreach (var t in list)
                            if (t.Name == repositoryName)
                                return true;
                }
            }
            catch
            {
            }
            // Reached after any exception, a failed initialization or no matching target, so
            // callers get false instead of an exception.
            return false;
        }

        /* Create logger for Sharp.Xmpp */
        public static Logger GetLogger(Type className, string loggerName = null)
        {
            // className is unused; a null or empty loggerName falls back to the logger named "*".
            var instance = string.IsNullOrEmpty(loggerName) ? LogManager.GetLogger("*") : LogManager.GetLogger(loggerName);

            return instance;
        }

        /* Create the logger shared by the WebRTC code */
        public static Logger GetWebRTCLogger(Type className)
        {
            // Every caller gets the same "WEBRTC" logger, whatever className is.
            return LogManager.GetLogger("WEBRTC");
        }
    }
}
