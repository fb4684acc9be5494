using Rainbow.Model;
using System;
using CallForwardStatus = Rainbow.Model.HybridCallForwardStatus;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies when the call forwarding status is updated
    /// </summary>

    public class CallForwardStatusEventArgs : EventArgs
    {
        /// <summary>
        /// the new call forwarding object
        /// </summary>
        public CallForwardStatus CallForwardStatus { get; private set; }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="callForwardStatus">the new call forwarding object</param>
        public CallForwardStatusEventArgs(CallForwardStatus callForwardStatus)
        {
            CallForwardStatus = new CallForwardStatus(callForwardStatus);
        }
    }
}
