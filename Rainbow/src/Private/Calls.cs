using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Rainbow.Model;

namespace Rainbow.Private
{
    /// <summary>
    /// The calls in progress known by the telephony service, by id.
    /// </summary>
    internal class Calls
    {
        private readonly ILogger log;
        private readonly Dictionary<string, Call> callsById = new Dictionary<string, Call>();

        internal Calls(Application application)
        {
            log = LogFactory.CreateLogger<Calls>(application.LoggerPrefix);
        }

        /// <summary>
        /// Forgets every call (the event pipe was lost: their updates may have been missed).
        /// </summary>
        internal void Reset()
        {
            lock (callsById)
                callsById.Clear();
            log.LogDebug("[Reset]");
        }
    }
}
