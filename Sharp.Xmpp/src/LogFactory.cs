using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Sharp.Xmpp
{
    /// <summary>
    /// Holder of the ILoggerFactory the library creates its loggers with. It writes nothing until
    /// the SDK sets a factory; loggers created before Set keep the previous one.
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
            return CreateLogger(typeof(T).ToString());
        }
    }
}
