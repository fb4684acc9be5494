using System.Threading;

namespace Rainbow
{
    /// <summary>
    /// A counter of signals still awaited; Signal counts one down, never below zero.
    /// </summary>
    public class AsyncCountdownEvent
    {
        private int count;

        public AsyncCountdownEvent(int count)
        {
            this.count = count;
        }

        public int CurrentCount => Volatile.Read(ref count);

        public void Signal()
        {
            int current;
            do
            {
                current = Volatile.Read(ref count);
                if (current == 0)
                    return;
            }
            while (Interlocked.CompareExchange(ref count, current - 1, current) != current);
        }
    }
}
