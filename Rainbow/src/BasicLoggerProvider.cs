/*
 * Logger provider whose loggers hand every entry (time, category, level, event id, formatted
 * message with its exception) to the OnLogEntry subscribers. Used by BasicLoggerFactory.
 */
using Microsoft.Extensions.Logging;
using Rainbow.Delegates;
using System;

namespace Rainbow
{
    public sealed class BasicLoggerProvider : ILoggerProvider
    {
        public event LogEntryDelegate OnLogEntry;

        public ILogger CreateLogger(string categoryName)
        {
            return new BasicLogger(this, categoryName);
        }

        public void Dispose()
        {
            // Clearing the subscribers leaves loggers created earlier usable, but their entries go
            // nowhere, because Log invokes OnLogEntry only when it is non-null.
            OnLogEntry = null;
        }

        private sealed class BasicLogger : ILogger
        {
            private readonly BasicLoggerProvider provider;
            private readonly string categoryName;

            public BasicLogger(BasicLoggerProvider provider, string categoryName)
            {
                this.provider = provider;
                this.categoryName = categoryName;
            }

            public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

            /// <summary>
            /// Every level except None counts as enabled, so any filtering by level is left to the
            /// subscribers.
            /// </summary>
            public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                if (!IsEnabled(logLevel))
                    return;
                string message = formatter(state, exception);
                // The serialized exception is appended after Util.CR, even if the formatter's text
                // already included it.
                if (exception != null)
                    message += Util.CR + Util.SerializeException(exception);
                // The provider's event is read on each call, so subscribers added after the logger
                // was created still get entries. Each entry is stamped with local time.
                provider.OnLogEntry?.Invoke(DateTime.Now, categoryName, logLevel, eventId.Id, message);
            }
        }
    }
}
