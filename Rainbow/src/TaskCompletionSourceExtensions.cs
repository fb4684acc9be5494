using System.Threading.Tasks;

namespace Rainbow
{
    public static class TaskCompletionSourceExtensions
    {
        /// <summary>
        /// A TaskCompletionSource whose awaiting code goes on on another thread than the one that
        /// sets the result.
        /// </summary>
        public static TaskCompletionSource<T> CreateAsyncTaskSource<T>()
        {
            return new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }
}
