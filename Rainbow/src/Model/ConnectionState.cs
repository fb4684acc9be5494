using Rainbow.Private;

namespace Rainbow.Model
{
    /// <summary>
    /// Used to provide details to the ILogin.connectionStateChanged event (connection status, reason code, ...)
    /// </summary>
    [RainbowJsonAvoidParser]
    public class ConnectionState
    {
        /// <summary>
        /// Contains the 'connection status'  (See Core.INIT, Core.CONNECTED, Core.DISCONNECTED...).
        /// </summary>
        public string Status { get; internal set; }

        /// <summary>
        /// Contains the reason of the connection status.
        /// </summary>
        public string Reason { get; private set; }

        /// <summary>
        /// Contains the criticality level of the state (See CONNECTED_CRITICAL_4, CONNECTED_CRITICAL_2...).
        /// </summary>
        public string Criticality { get; private set; }

        /// <summary>
        /// Contains the number of milliseconds to wait before retrying (transmitted to us from the Rainbow server).
        /// </summary>
        public long RetryAfter { get; private set; }

        /// <summary>
        /// Provide an SDK Error (like from Websocket) if any occurs.
        /// </summary>
        public SdkError SdkError { get; private set; }

        /// <summary>
        /// Constructor of a ConnectionState
        /// </summary>
        /// <param name="state">Connection state</param>
        /// <param name="criticality">State Criticality</param>
        /// <param name="reason">Reason</param>
        /// <param name="retryAfter">Nb millisecond to retry</param>
        /// <param name="sdkError">SdkError (optionnal)</param>
        public ConnectionState(string state, string criticality, string reason = "", long retryAfter = 0, SdkError sdkError = null)
        {
            // Status has an internal setter, so code in this assembly can change it after
            // construction. The other fields are fixed once set here.
            Status = state;
            Criticality = criticality;
            Reason = reason;
            RetryAfter = retryAfter;
            SdkError = sdkError;
        }

        /// <summary>
        /// Provide a displayable string.
        /// </summary>
        /// <param name="details">The presentation type.</param>
        /// <returns>
        /// The displayable string.
        /// </returns>
        public string ToString(string details = "medium") => ToStringInternal(false, details);

        /// <summary>
        /// Provide a displayable string.
        /// </summary>
        /// <returns>
        /// The displayable string.
        /// </returns>
        public override string ToString() => ToStringInternal(false, "medium");

        /// <summary>
        /// Provide a displayable string adapted to logs for language security.
        /// Use this method instead of ToString() to display this object through logs.
        /// </summary>
        /// <param name="details">The presentation type.</param>
        /// <returns>
        /// The displayable string securized for language.
        /// </returns>
        public string ToLogString(string details = "medium") => ToStringInternal(true, details);

        #region Internal
        /// <summary>
        /// (For internal usage) Provide a displayable string.
        /// </summary>
        /// <param name="asLog">Indicates if we its for log.</param>
        /// <param name="details">The presentation type.</param>
        /// <returns>
        /// The displayable string.
        /// </returns>
        internal string ToStringInternal(bool asLog, string details)
        {
            // "small" gives a one-line form joined by " - ". Any other value gives the multi-line
            // form with a leading separator.
            string EOL;
            string PropName;

            // Pares d'arguments possibles: 
            if (details == "small")
            {
                EOL = " - "; // Séparateur standard
                PropName = "";
            }
            else
            {
                EOL = Util.LogElementSeparator();
                PropName = EOL;
            }

            // asLog is not used here, so the log and display forms are the same.
            string txt = PropName + $"State:[{Status}]" + EOL + $"Criticality:[{Criticality}]";
            // RetryAfter is printed only when non-zero, so 0 and an absent value look the same.
            if (RetryAfter != 0)
                txt += EOL + $"RetryAfter:[{RetryAfter}]";
            // Reason is omitted when null or empty. The constructor default of "" therefore prints
            // nothing.
            if (!string.IsNullOrEmpty(Reason))
                txt += EOL + $"Reason:[{Reason}]";
            // The error text is indented line by line so that a multi-line SdkError stays readable
            // within the log block.
            if (SdkError != null)
                txt += EOL + $"SdkError:[{Util.AddTabOnEachLogLine(SdkError.ToString())}]";

            return txt;
        }
        #endregion

    }
}
