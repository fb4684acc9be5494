namespace Rainbow.Model
{
    /// <summary>
    /// Whether a synchronisation provider (of a type: calendar, directory...) is enabled for the
    /// user.
    /// </summary>
    public class SynchroProviderStatus
    {
        public string Type { get; set; }

        public string Provider { get; set; }

        public bool Enabled { get; set; }

        public SynchroProviderStatus(string type, string provider, bool enabled)
        {
            Type = type;
            Provider = provider;
            Enabled = enabled;
        }

        public override string ToString() => $"Type:[{Type}] - Provider:[{Provider}] - Enabled:[{Enabled}]";
    }
}
