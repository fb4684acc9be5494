/*
 * Describes the outcome of a REST request or an SDK check and formats it for logs.
 * FromHttpResponseMessage classifies a response as NoError, IncorrectUse or Exception from its
 * status code, content type and body, then records the request and response details. The other
 * factories wrap an SdkInternalError or an exception, or copy an existing error. ToString turns
 * those fields into one log block, split by Util.LogElementSeparator, whose layout depends on Type
 * and on whether Resource is set.
 */
using Rainbow.Enums;
using System;
using System.Collections.Generic;

namespace Rainbow
{
    /// <summary>
    /// Represent an Rainbow SDK Error result
    /// </summary>
    public class SdkError
    {
        /// <summary>
        /// Time between the request is sent and the response is received (in millisecond). No available on UWP and WebGl
        /// </summary>
        public long ResponseElapsedTime;

        /// <summary>
        /// Raw content of HTTP response
        /// </summary>
        public string ResponseContent;

        /// <summary>
        /// Raw content Type of HTTP response
        /// </summary>
        public string ResponseContentType;

        /// <summary>
        /// Http Status code of HTTP response
        /// </summary>
        public int HttpStatusCode;

        /// <summary>
        /// Reason of this result.
        /// </summary>
        public SdkErrorType Type;

        /// <summary>
        /// Specific Exception (only contains when a .Net Exception has been cached during SDK work).
        /// </summary>
        public Exception ExceptionError;

        /// <summary>
        /// Tells when it's possible to retry a REST Request (only available for "HTTP 429 - Too Many Request" response).
        /// </summary>
        public double RetryAfter;

        /// <summary>
        /// Specific SDK Incorrect use Error.
        /// </summary>
        public SdkInternalError IncorrectUseError;

        public bool Success => Type == SdkErrorType.NoError;

        /// <summary>
        /// Builds an error whose Type is NoError, which SdkResult treats as a success.
        /// </summary>
        internal static SdkError NoError()
        {
            return new SdkError(SdkErrorType.NoError)
            {
            };
        }

        internal static SdkError FromSdkIncorrectUseError(SdkInternalError incorrectUseError)
        {
            return new SdkError(SdkErrorType.IncorrectUse)
            {
                IncorrectUseError = incorrectUseError
            };
        }

        internal static SdkError FromException(Exception exception)
        {
            if (exception == null)
            {
                return null;
            }

            return new SdkError(SdkErrorType.Exception)
            {
                ExceptionError = exception
            };
        }

        /// <summary>
        /// Copies another error field by field and returns null for a null source.
        /// IncorrectUseError gets a new SdkInternalError, but its ErrorDetailsData dictionary is
        /// still shared with the source.
        /// </summary>
        internal static SdkError FromSdkError(SdkError sdkError)
        {
            if (sdkError == null)
            {
                return null;
            }

            SdkError error = new SdkError(sdkError.Type)
            {
                ResponseElapsedTime = sdkError.ResponseElapsedTime,
                ResponseStatus = sdkError.ResponseStatus,
                ResponseContent = sdkError.ResponseContent,
                ResponseContentType = sdkError.ResponseContentType,
                HttpStatusCode = sdkError.HttpStatusCode,
                RetryAfter = sdkError.RetryAfter,
                ExceptionError = sdkError.ExceptionError,
                Resource = sdkError.Resource,
                Method = sdkError.Method,
                RequestBody = sdkError.RequestBody,
                RequestId = sdkError.RequestId,
                CorrelationId = sdkError.CorrelationId
            };

            if (sdkError.IncorrectUseError != null)
            {
                error.IncorrectUseError = new SdkInternalError(sdkError.IncorrectUseError);
            }

            if (sdkError.ExceptionError != null)
            {
                error.ExceptionError = sdkError.ExceptionError;
            }
            return error;
        }

        /// <summary>
        /// Classifies an HTTP exchange. It is NoError only when both the status code and the
        /// content type pass the accepted lists. Otherwise, an error JSON body with a non-zero
        /// errorCode gives IncorrectUse, a rejected content type gives INVALID_CONTENT_TYPE, and
        /// anything else gives Exception, even when exception is null. Every branch then receives
        /// the same request and response details.
        /// </summary>
        internal static SdkError FromHttpResponseMessage(
            int httpStatusCode, string uri, string method, string requestContent,
            string responseContent, string responseContentType, double retryAfter, string responseStatus,
            List<string> responseAcceptContentTypes, List<int> responseAcceptHttpStatusCode,
            Exception exception, long elapsedTime, string rainbowCorrelationId, string rainbowRequestId)
        {
            // Check http status code
            bool isValidHttpStatusCode = Util.IsValidHttpStatusCode(httpStatusCode, responseAcceptHttpStatusCode);

            SdkError error;

            bool isValidContentType = Util.IsValidContentType(responseAcceptContentTypes, responseContentType);
            
            if (isValidHttpStatusCode && isValidContentType)
            {
                error = new SdkError(SdkErrorType.NoError);
            }
            else
            {
                // Try to parse InternalError
                SdkInternalError internalError = SdkInternalError.FromJson(responseContent);

                if (internalError != null)
                {
                    error = FromSdkIncorrectUseError(internalError);
                }
                else if (!isValidContentType)
                {
                    // The message names the received type and all accepted types, for example
                    // Received:"text/html" - Expected:"application/json, text/plain".
                    error = FromSdkIncorrectUseError(SdkInternalError.FromInternalError(
                        SdkInternalErrorEnum.INVALID_CONTENT_TYPE,
                        new string[] { responseContentType, string.Join(", ", responseAcceptContentTypes) }
                    ));
                }
                else
                {
                    error = new SdkError(SdkErrorType.Exception);
                }
            }

            error.ResponseElapsedTime = elapsedTime;
            error.ResponseStatus = responseStatus;
            error.ResponseContent = responseContent;
            
            // A null or blank content type is stored as an empty string, so later tests see one
            // form.
            if (string.IsNullOrWhiteSpace(responseContentType))
            {
                responseContentType = "";
            }
            error.ResponseContentType = responseContentType;

            error.HttpStatusCode = httpStatusCode;
            error.RetryAfter = retryAfter;
            error.ExceptionError = exception;                

            error.Resource = uri;
            error.Method = method;
            error.RequestBody = requestContent;
            error.RequestId = rainbowRequestId;
            error.CorrelationId = rainbowCorrelationId;

            return error;
        }

        /// <summary>
        /// These initializers run for every constructed error; factories that set no request
        /// details leave ResponseStatus as "None" and the others empty.
        /// </summary>
        public string ResponseStatus = "None";
        public string Resource = "";
        public string Method = "";
        public string RequestBody = "";
        public string CorrelationId = "";
        public string RequestId = "";

        internal SdkError(SdkErrorType type)
        {
            Type = type;
        }

        /// <summary>
        /// Builds a log block that starts with the status bracket and the request ids. When
        /// Resource is set, it also adds the method, resource, body, MIME type, delay and response
        /// content.
        /// </summary>
        public override string ToString()
        {
            string logElementSeparator = Util.LogElementSeparator();
            string str;

            string responseContent = "";
            // Only these three types set responseContent; any other type leaves it empty.
            switch (Type)
            {
                case SdkErrorType.NoError:
                    {
                        // No error to display
                        responseContent = ResponseContent;
                        break;
                    }
                case SdkErrorType.Exception:
                    {
                        // Display Exception msg
                        responseContent = logElementSeparator + "Exception:" + Util.CR + Util.SerializeException(ExceptionError);
                        if (ExceptionError == null)
                        {
                            responseContent = logElementSeparator + ResponseContent;
                        }
                        break;
                    }
                case SdkErrorType.IncorrectUse:
                    {
                        // Display Incorrect SDK returned error
                        responseContent = IncorrectUseError.ToString();
                        break;
                    }
            }

            string consoleElapsedText;
            // The response status is shown only when it is not "Completed"; the closing bracket is
            // added after the RetryAfter test.
            if (ResponseStatus != "Completed")
            {
                consoleElapsedText = $"[{HttpStatusCode} {Util.HttpStatusCodeToString(HttpStatusCode)} [{ResponseStatus}]";
            }
            else
            {
                consoleElapsedText = $"[{HttpStatusCode} {Util.HttpStatusCodeToString(HttpStatusCode)}";
            }

            string idsToTracked = $"CorrelationId:[{CorrelationId}] - RequestId:[{RequestId}]";

            // Example: HttpStatusCode 429, ResponseStatus "Completed" and RetryAfter 30 give "[429
            // <Util.HttpStatusCodeToString text> RetryAfter:30s]"; with ResponseStatus "None" and
            // RetryAfter 0 the result is "[429 <text> [None]]".
            if (RetryAfter != 0)
            {
                consoleElapsedText += $" RetryAfter:{RetryAfter}s]";
            }
            else
            {
                consoleElapsedText += "]";
            }

            // Without a Resource, the method, body, MIME type and delay are left out, and
            // responseContent is written without the "Response Content:" label.
            if (string.IsNullOrEmpty(Resource))
            {
                str = $"{logElementSeparator}{consoleElapsedText}{logElementSeparator}{idsToTracked}{responseContent}";
            }
            else
            {
                string responseMimeType;
                if(string.IsNullOrWhiteSpace(ResponseContentType))
                {
                    responseMimeType = "";
                }
                else
                {
                    responseMimeType = logElementSeparator + "Response MimeType:[" + ResponseContentType + "]";
                    // For an HTML body only its length is logged, so a 5000-character page becomes
                    // "HTML page returned - Length:[5000]". This runs before the "Response
                    // Content:" prefix is added.
                    if (ResponseContentType == "text/html" && !string.IsNullOrWhiteSpace(ResponseContent)
                        && (Type == SdkErrorType.NoError || (Type == SdkErrorType.Exception && ExceptionError == null)))
                    {
                        // HTML page returned, reduce log
                        responseContent = $"HTML page returned - Length:[{ResponseContent.Length}]";
                    }
                }

                // The delay joins the MIME element when there is one and otherwise starts its own
                // element; a zero or negative time is left out.
                if (ResponseElapsedTime > 0)
                {
                    if (responseMimeType == "")
                    {
                        responseMimeType = $"{logElementSeparator}Response Delay:[{ResponseElapsedTime}ms]";
                    }
                    else
                    {
                        responseMimeType += $" - Delay:[{ResponseElapsedTime}ms]";
                    }
                }

                string reqBody;
                if (string.IsNullOrEmpty(RequestBody))
                {
                    reqBody = "";
                }
                else
                {
                    reqBody = logElementSeparator + "Body Sent:[" + RequestBody + "]";
                }

                if (string.IsNullOrEmpty(responseContent))
                {
                    responseContent = "";
                }
                else
                {
                    responseContent = logElementSeparator + "Response Content:" + responseContent;
                }

                str = $"{logElementSeparator}{consoleElapsedText} {Method} {Resource} {reqBody}{logElementSeparator}{idsToTracked}{responseMimeType}{responseContent}";
            }

            return str;
        }
    }
}
