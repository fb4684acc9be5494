using System;

namespace Sharp.Xmpp.Extensions
{
    /// <summary>
    /// A synchronisation provider (calendar...) was enabled or disabled.
    /// </summary>
    public class SynchroProviderStatusEventArgs : EventArgs
    {
        public string Type { get; }
        public string Provider { get; }
        public bool Enabled { get; }

        public SynchroProviderStatusEventArgs(string type, string provider, bool enabled)
        {
            Type = type;
            Provider = provider;
            Enabled = enabled;
        }
    }
}
