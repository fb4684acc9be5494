using Rainbow.Model;
using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies any Call update for any telephony call
    /// </summary>

    public class CallEventArgs : EventArgs
    {
        /// <summary>
        /// The related Call object being updated
        /// </summary>
        public Call Call { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="call">The related Call object</param>
        public CallEventArgs(Call call)
        {
            Call = Call.FromCall(call); // use a copy of the call
        }
    }
}
