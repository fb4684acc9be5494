using System;
using System.Threading;
using System.Threading.Tasks;

namespace Sharp.Xmpp
{
    /// <summary>
    /// Runs an asynchronous call synchronously. The call is started on the thread pool, away from
    /// the caller's synchronization context, so waiting on it cannot deadlock a UI thread.
    /// </summary>
    public static class AsyncHelper
    {
        public static TResult RunSync<TResult>(Func<Task<TResult>> func)
        {
            return Task.Run(func, CancellationToken.None).GetAwaiter().GetResult();
        }

        public static void RunSync(Func<Task> func)
        {
            Task.Run(func, CancellationToken.None).GetAwaiter().GetResult();
        }
    }
}
