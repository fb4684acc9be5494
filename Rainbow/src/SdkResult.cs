/*
 * Wraps the outcome of an SDK call as either data or an SdkError. Each constructor that carries an
 * error builds or copies it through SdkError's factory methods. Success treats a null error and a
 * NoError error alike. For bool results, a success always forces Data to true, so callers of
 * SdkResult<bool> can read Data without checking Result.
 */
using Rainbow.Enums;
using System;

namespace Rainbow
{
    /// <summary>
    /// Container of Rainbow SDK results (Errors or Success).
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SdkResult<T>
    {
        /// <summary>
        /// The data returned if the operation has been successfully done. Null if operation has end on Error. 
        /// </summary>
        public T Data { get; internal set; }

        /// <summary>
        /// The Error Result if the operation has not been successfully done. Null if operation has been well done. 
        /// </summary>
        public SdkError Result { get; internal set; }

        /// <summary>
        /// Tells operation if operation has been successfully done or not
        /// </summary>
        public bool Success => Result == null || Result.Type == SdkErrorType.NoError;

        public SdkResult(T result)
        {
            Data = result;
            Result = null;
            CheckResultForBooleanType();
        }

        public SdkResult(byte[] value)
        {
            // Cast to desired type
            Data = (T)Convert.ChangeType(value, typeof(T));
            Result = null;
        }

        public SdkResult(SdkError sdkError)
        {
            Data = default;
            Result = SdkError.FromSdkError(sdkError);
            CheckResultForBooleanType();
        }

        public SdkResult(Exception exception)
        {
            Data = default;
            // FromException returns null for a null exception, which leaves Result null; the
            // result then counts as a success and, when T is bool, Data becomes true.
            Result = SdkError.FromException(exception);
            CheckResultForBooleanType();
        }

        public SdkResult(SdkInternalError incorrectUseError)
        {
            Data = default;
            Result = SdkError.FromSdkIncorrectUseError(incorrectUseError);
            CheckResultForBooleanType();
        }

        private void CheckResultForBooleanType()
        {
            // Example: new SdkResult<bool>(error with Type NoError) ends with Data true; with Type
            // Exception, Data stays false.
            if (Success && typeof(T) == typeof(bool))
            {
                Data = (T)Convert.ChangeType(true, typeof(T));
            }
        }
    }
}
