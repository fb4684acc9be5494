using Rainbow.Model;
using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notification about Sdk error state. The object contains the information about the error which happens on the SDK.
    /// </summary>
    public class SdkErrorEventArgs : EventArgs
    {
        /// <summary>
        /// The object which contains the information about the error which happens on the SDK.
        /// </summary>
        public SdkError SdkError { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sdkError">sdkError The object which contains the information about the error which happens on the SDK.</param>
        public SdkErrorEventArgs(SdkError sdkError)
        {
            this.SdkError = sdkError;
        }
    }
}
