using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Sharp.Xmpp
{
    /// <summary>
    /// Holds the ILoggerFactory of the XMPP library (set by the SDK); its loggers write nothing
    /// until a factory is set.
    /// </summary>
    public static class LogFactory
    {
        private static ILoggerFactory factory = NullLoggerFactory.Instance;

        public static void Set(ILoggerFactory loggerFactory)
        {
            factory = loggerFactory ?? NullLoggerFactory.Instance;
        }

        public static ILogger CreateLogger(string categoryName)
        {
            return factory.CreateLogger(categoryName);
        }

        public static ILogger CreateLogger<T>()
        {
            return factory.CreateLogger(typeof(T).ToString());
        }
    }
}
