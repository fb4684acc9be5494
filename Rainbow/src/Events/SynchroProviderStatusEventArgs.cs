using Rainbow.Model;
using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies when the current synchronisation state has changed
    /// </summary>
    public class SynchroProviderStatusEventArgs : EventArgs
    {
        /// <summary>
        /// the new synchro state
        /// </summary>
        public SynchroProviderStatus SynchroProviderStatus { get; private set; }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="type">the synchronisation type</param>
        /// <param name="provider">the provider</param>
        /// <param name="enabled">true if the synchronisation is enabled</param>
        public SynchroProviderStatusEventArgs(string type, string provider, bool enabled)
        {
            SynchroProviderStatus = new SynchroProviderStatus(type, provider, enabled);
        }
    }
}
