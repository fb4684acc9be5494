/*
 * Runs asynchronous calls synchronously by passing each function straight to
 * Sharp.Xmpp.AsyncHelper.RunSync, so both the result-returning form and the void form behave as
 * that helper does.
 */
using Sharp.Xmpp;
using System;
using System.Threading.Tasks;

namespace Rainbow
{
    public static class AsyncHelper
    {
        /// <summary>
        /// Call Func Task Method in Synchronous mode with result
        /// </summary>
        public static TResult RunSync<TResult>(Func<Task<TResult>> func)
        {
            return Sharp.Xmpp.AsyncHelper.RunSync<TResult>(func);
        }

        /// <summary>
        /// Call Func Task Method in Synchronous mode without result
        /// </summary>
        public static void RunSync(Func<Task> func)
        {
            Sharp.Xmpp.AsyncHelper.RunSync(func);
        }
    }
}
