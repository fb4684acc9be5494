using Rainbow.Model;
using System;
using NomadicStatus = Rainbow.Model.HybridNomadicStatus;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies when the nomadic status is updated
    /// </summary>
    public class NomadicStatusEventArgs : EventArgs
    {
        /// <summary>
        /// the new status
        /// </summary>
        public NomadicStatus NomadicStatus { get; private set; }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nomadicStatus">the new nomadic status</param>
        public NomadicStatusEventArgs(NomadicStatus nomadicStatus)
        {
            NomadicStatus = new NomadicStatus(nomadicStatus);
        }
    }
}
