using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notification about Rainbow server connection state update
    /// </summary>
    public class ConnectionStateEventArgs : EventArgs
    {
        /// <summary>
        /// Values are:
        ///   Connected    : successfully connected to server
        ///   Connecting   : trying to connect to server
        ///   Disconnected : disconnected from server
        ///   Error        : an error is troubling the connection
        /// </summary>
        public Model.ConnectionState ConnectionState { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="state">The connection state that is updated</param>
        /// <param name="criticality">the criticality of the error</param>
        /// <param name="reason">The error message related to the error state</param>
        /// <param name="retryAfter">the delay to retry a request</param>
        /// <param name="sdkError">The object which contains the server feedback on the http request result if available.</param>
        public ConnectionStateEventArgs(string state, string criticality, string reason = "", long retryAfter = 0, SdkError sdkError = null)
        {
            ConnectionState = new Model.ConnectionState(state, criticality, reason, retryAfter, sdkError);
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="state">The connection state that is updated</param>
        public ConnectionStateEventArgs(Model.ConnectionState state)
        {
            ConnectionState = state;
        }

        /// <summary>
        /// The informations as a string
        /// </summary>
        /// <returns>The informations as a string</returns>
        public override string ToString()
        {
            return ConnectionState != null ? ConnectionState.ToString() : "";
        }
    }
}
