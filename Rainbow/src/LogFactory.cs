/*
 * Keeps one shared ILoggerFactory behind a lazily created singleton and hands out category loggers
 * from it. Until Set is called the factory is NullLoggerFactory, so loggers discard output; Set
 * also passes the factory to Sharp.Xmpp so both use the same one.
 */
using Microsoft.Extensions.Logging;

namespace Rainbow
{
    public class LogFactory
    {
        public static LogFactory Instance
        {
            get
            {
                if (_appLog == null)
                {
                    _appLog = new LogFactory();
                }
                return _appLog;
            }
        }

        public static ILogger CreateWebRTCLogger(string prefix=null)
        {
            return CreateLogger("WEBRTC", prefix);
        }
        public static ILogger CreateS2SLogger()
        {
            return CreateLogger("S2S");
        }

        public static ILogger CreateLogger(string categoryName, string prefix =null)
        {
            // The prefix is joined with no separator, so prefix "A1" with "WEBRTC" gives category
            // "A1WEBRTC".
            if (string.IsNullOrEmpty(prefix))
                return Instance._factory.CreateLogger(categoryName);
            else
                return Instance._factory.CreateLogger(prefix + categoryName);

        }

        public static ILogger CreateLogger<T>(string prefix = null)
        {
            // The category is the type's full name, namespace included.
            return CreateLogger(typeof(T).ToString(), prefix);
        }

        public static void Set(ILoggerFactory factory)
        {
            // Loggers already created keep the factory they came from, so this should run before
            // loggers are made.
            Instance._factory = factory;
            Sharp.Xmpp.LogFactory.Set(factory);
        }

        public static ILoggerFactory Get()
        {
            return Instance._factory;
        }

        private ILoggerFactory _factory = Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory.Instance;

        private LogFactory()
        {
        }

        private static LogFactory _appLog=null;

    }
}
