namespace Rainbow.Helpers
{
    using System;
    using System.Runtime.ExceptionServices;

    /// <summary>
    /// Exception helpers.
    /// </summary>
    internal static class ExceptionHelpers
    {
        /// <summary>
        /// Prepares for rethrow.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns>The exception.</returns>
        internal static Exception PrepareForRethrow(Exception exception)
        {
            // Capture keeps the original stack trace, and Throw adds this frame to it instead of
            // resetting it as a plain throw would.
            ExceptionDispatchInfo.Capture(exception).Throw();

            // This line is never reached; the return only lets callers write "throw
            // PrepareForRethrow(ex)".
            return exception;
        }
    }
}
