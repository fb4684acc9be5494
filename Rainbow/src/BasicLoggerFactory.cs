/*
 * Supplies SDK loggers that all write through one BasicLoggerProvider, and relays every entry that
 * provider raises to the factory's OnLogEntry subscribers. Loggers are cached per category name,
 * so repeated requests for a category return the same instance.
 */
using Microsoft.Extensions.Logging;
using Rainbow.Delegates;
using System;
using System.Collections.Generic;

namespace Rainbow
{
    /// <summary>
    /// Creates logger instance which will collects logs from SDk and then calls LogEntryDelegate binded action with data.
    /// </summary>
    public sealed class BasicLoggerFactory : ILoggerFactory
    {
        private readonly Dictionary<string, ILogger> _basicLoggers;
        private BasicLoggerProvider _basicLoggerProvider;

        /// <summary>
        /// Gets log entries. Event fired when an information is available. If you disabled autoFlush (setting the <see cref="LoggerAppender.AutoFlush"/> property), you need to call <see cref="LoggerAppender.Flush"/> to make sure that the messages are flushed and therefore that <see cref="LoggerAppender.OnLogEntry"/> event decclared will be invoked.
        /// </summary>
        public event LogEntryDelegate OnLogEntry;

        public BasicLoggerFactory()
        {
            _basicLoggerProvider = new BasicLoggerProvider();
            _basicLoggers = new Dictionary<string, ILogger>();

            // Subscribers attach to the factory, and this handler forwards the provider's entries
            // to them; Dispose removes it.
            _basicLoggerProvider.OnLogEntry += BasicLoggerProvider_OnLogEntry;
        }

        private void BasicLoggerProvider_OnLogEntry(DateTime dateTime, string categoryName, LogLevel logLevel, int eventId, string message)
        {
            // With no subscribers, the entry is dropped.
            OnLogEntry?.Invoke(dateTime, categoryName, logLevel, eventId, message);
        }

        public void Dispose()
        {
            // Unsubscribes first, then disposes the provider and empties the logger cache.
            lock (this)
            {
                if (_basicLoggerProvider == null)
                    return;
                _basicLoggerProvider.OnLogEntry -= BasicLoggerProvider_OnLogEntry;
                _basicLoggerProvider.Dispose();
                _basicLoggerProvider = null;
                _basicLoggers.Clear();
            }
        }

        public ILogger CreateLogger(string categoryName)
        {
            lock (this)
            {
                // The lookup and the insertion share the lock, so two threads asking for the same
                // new category get one logger.
                if (!_basicLoggers.TryGetValue(categoryName, out var logger))
                {
                    logger = _basicLoggerProvider.CreateLogger(categoryName);
                    _basicLoggers.Add(categoryName, logger);
                }
                return logger;
            }
        }

        public void AddProvider(ILoggerProvider provider)
        {
            // Only the built-in provider is used; adding a provider always throws.
            throw new NotSupportedException();
        }
    }
}
