/*
 * Describes SDK-side errors, built either from a fixed table of message templates or from a server
 * JSON error body. FromInternalError looks up an SdkInternalErrorEnum in the table, fills its
 * numbered placeholders from the caller's strings and always sets ErrorCode 1000. FromJson reads
 * errorCode, errorDetailsCode, errorMsg, errorDetails and errorDetailsData, and rejects bodies
 * without a non-zero errorCode. SdkError stores the result as IncorrectUseError and embeds its
 * ToString in its own log output.
 */
using Rainbow.Enums;
using Rainbow.SimpleJSON;
using System;
using System.Collections.Generic;

namespace Rainbow
{
    /// <summary>
    /// Represent an Rainbow SDK error returned by SDK (SdkErrorType.IncorrectUse) because SDK is not used correctly
    /// <br></br>For example, this error occurs when you send a file with an invalid MIME-Type).
    /// </summary>
    public class SdkInternalError
    {
        /// <summary>
        /// Each entry pairs an enum value with a message template and a details string, which is
        /// empty in every entry. The placeholders {0}, {1} and {2} are numbered by position in the
        /// names array passed to FromInternalError.
        /// </summary>
        public static readonly List<(SdkInternalErrorEnum, string, string)> SdkIncorrectUseErrorLists = new List<(SdkInternalErrorEnum, string, string)>
        {
            (SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT,
             "JSON Parsing error - Cannot parse Json string to \"{0}\" object - Method:\"{1}\" - Details:\"{2}\"",
             ""),
            (SdkInternalErrorEnum.PARSING_OBJECT_TO_JSON,
             "JSON Parsing error - Cannot parse \"{0}\" object to Json string - Method:\"{1}\"",
             ""),
            (SdkInternalErrorEnum.NOT_CONNECTED_OR_NOT_INITIALIZED,
             "REST Request error - SDK is not connected/initialized - Uri:\"{0}\"",
             ""),
            (SdkInternalErrorEnum.INVALID_URI,
             "REST Request error - Cannot use the specified uri - Uri:\"{0}\"",
             ""),
            (SdkInternalErrorEnum.CONTENT_WITHOUT_CONTENT_TYPE,
             "REST Request error - Content has been specified without a content-type - Uri:\"{0}\"",
             ""),
            (SdkInternalErrorEnum.TIMEOUT,
             "REST Request error - Timeout occurs - Method:\"{0}\"",
             ""),
            (SdkInternalErrorEnum.OPERATION_NOT_SUPPORTED,
             "Operation not supported yet - Info:\"{0}\" - Method:\"{1}\"",
             ""),
            (SdkInternalErrorEnum.OPERATION_FAILED,
             "Operation failed - Info:\"{0}\" - Method:\"{1}\"",
             ""),
            (SdkInternalErrorEnum.IMAGE_FORMAT_NOT_SUPPORTED,
             "Image format not supported - Format(s) Supported:\"{0}\" - Method:\"{1}\"",
             ""),
            (SdkInternalErrorEnum.INVALID_PARAMETER,
             "Invalid parameter - Parameter:\"{0}\" - Method:\"{1}\"",
             ""),
            (SdkInternalErrorEnum.RESTRICTION_NOT_ALLOWED,
             "Restriction not set to use this method - Restriction:\"{0}\" - Method:\"{1}\"",
             ""),
            (SdkInternalErrorEnum.CAPABILITY_NOT_ALLOWED,
             "Capability not allowed to use this method - Capability:\"{0}\" - Method:\"{1}\"",
             ""),
            (SdkInternalErrorEnum.FEATURE_NOT_ALLOWED,
             "Feature not allowed to use this method - Feature:\"{0}\" - Method:\"{1}\"",
             ""),
            (SdkInternalErrorEnum.OPERATION_NOT_ALLOWED,
             "Operation not allowed - Info:\"{0}\" - Method:\"{1}\"",
             ""),
            (SdkInternalErrorEnum.EVENT_MODE_NOT_USED,
             "Event mode must be used (XMPP or S2S) - Method:\"{0}\"",
             ""),
            (SdkInternalErrorEnum.EVENT_MODE_XMPP_NOT_USED,
             "Event mode must be set to XMPP - Method:\"{0}\"",
             ""),
            (SdkInternalErrorEnum.QUERY_ALREADY_IN_PROGRESS,
             "Query already in progress - Method:\"{0}\"",
             ""),
            (SdkInternalErrorEnum.SERVICE_NOT_AVAILABLE,
             "Service not available - Service:\"{0}\" - Method:\"{1}\"",
             ""),
            (SdkInternalErrorEnum.NOT_ALLOWED_WHEN_CONNECTED,
             "Not allowed when connected - Method:\"{0}\"",
             ""),
            (SdkInternalErrorEnum.BUBBLE_UNKNOWN,
             "Bubble unknown - Bubble Id/Jid:\"{0}\" - Method:\"{1}\"",
             ""),
            (SdkInternalErrorEnum.CONTACT_UNKNOWN,
             "Contact unknown - Contact Id/Jid:\"{0}\" - Method:\"{1}\"",
             ""),
            (SdkInternalErrorEnum.BOT_UNKNOWN,
             "Bot unknown - Bot Id/Jid:\"{0}\" - Method:\"{1}\"",
             ""),
            (SdkInternalErrorEnum.VOICE_MESSAGE_UNKNOWN,
             "Voice message unknown - Voice message Id:\"{0}\" - Method:\"{1}\"",
             ""),
            (SdkInternalErrorEnum.MESSAGE_UNKNOWN,
             "Message unknown - Message Id:\"{0}\" - Method:\"{1}\"",
             ""),
            (SdkInternalErrorEnum.INVALID_CONTENT_TYPE,
             "Content type returned is invalid - Received:\"{0}\" - Expected:\"{1}\"",
             ""),
            (SdkInternalErrorEnum.CONVERSATION_UNKNOWN,
             "Conversation unknown - Conversation Id/Jid:\"{0}\" - Method:\"{1}\"",
             ""),
            (SdkInternalErrorEnum.CONVERSATION_BY_CONTACT_NOT_FOUND,
             "Conversation not found using Contact - Contact Id/Jid:\"{0}\" - Method:\"{1}\"",
             ""),
            (SdkInternalErrorEnum.CONVERSATION_BY_BUBBLE_NOT_FOUND,
             "Conversation not found using Bubble - Bubble Id/Jid:\"{0}\" - Method:\"{1}\"",
             ""),
            (SdkInternalErrorEnum.CONVERSATION_BY_BOT_NOT_FOUND,
             "Conversation not found using Bot - Bot Id/Jid:\"{0}\" - Method:\"{1}\"",
             ""),
            (SdkInternalErrorEnum.BUBBLE_OWNER,
             "Not allowed since you are bubble's owner - Bubble Id/Jid:\"{0}\" - Method:\"{1}\"",
             ""),
            (SdkInternalErrorEnum.LOGIN_PROCESS_TOKEN_EXPIRED,
             "Login process - Token used for authentication has expired",
             ""),
            (SdkInternalErrorEnum.LOGIN_PROCESS_INVALID_CREDENTIALS,
             "Login process - Invalid credentials provided",
             ""),
            (SdkInternalErrorEnum.LOGIN_PROCESS_MAX_ATTEMPTS_REACHED,
             "Login process - Maximum number of attempts reached",
             ""),
            (SdkInternalErrorEnum.LOGIN_PROCESS_DISCONNECTED_BY_SERVER,
             "Login process - Disconnected by the server - Reason[\"{0}\"] - Criticality[\"{1}\"]",
             ""),
            (SdkInternalErrorEnum.LOGIN_PROCESS_DELAY_EXPIRED,
             "Login process - Delay expired - Details[\"{0}\"]",
             ""),
        };

        public int ErrorCode { get; set; }

        public int ErrorDetailsCode { get; set; }

        public string ErrorMsg { get; set; }

        public string ErrorDetails { get; set; }

        public Dictionary<string, object> ErrorDetailsData { get; set; }

        public SdkInternalError()
        {
        }

        /// <summary>
        /// Copies the fields of another error, but ErrorDetailsData is the same dictionary, not a
        /// copy. A null argument leaves every field at its default.
        /// </summary>
        public SdkInternalError(SdkInternalError sdkIncorrectUseError)
        {
            if (sdkIncorrectUseError != null)
            {
                ErrorCode = sdkIncorrectUseError.ErrorCode;
                ErrorDetails = sdkIncorrectUseError.ErrorDetails;
                ErrorDetailsCode = sdkIncorrectUseError.ErrorDetailsCode;
                ErrorDetailsData = sdkIncorrectUseError.ErrorDetailsData;
                ErrorMsg = sdkIncorrectUseError.ErrorMsg;
            }
        }

        /// <summary>
        /// Writes the four main fields as separate elements. Only when ErrorDetailsData has entries
        /// does it add one tab-indented line per key, in the form key: [value].
        /// </summary>
        public override string ToString()
        {
            string logElementSeparator = Util.LogElementSeparator();
            string str = "";
            if (ErrorDetailsData?.Count > 0)
            {
                str = logElementSeparator + "ErrorDetailsData:";
                foreach (string key in ErrorDetailsData.Keys)
                {
                    object value = ErrorDetailsData[key];
                    str += Util.AddTabOnEachLogLine($"{logElementSeparator}{key}: [{value}]");
                }
            }

            return $"{logElementSeparator}ErrorCode:[{ErrorCode}]{logElementSeparator}ErrorDetailsCode:[{ErrorDetailsCode}]{logElementSeparator}ErrorMsg:[{ErrorMsg}]{logElementSeparator}ErrorDetails:[{ErrorDetails}]{str}";
        }

        /// <summary>
        /// Wraps a single name in a one-element array. When the name is omitted the array holds
        /// null, and string.Replace with null removes {0}, so FromInternalError(TIMEOUT) ends with
        /// Method:"".
        /// </summary>
        public static SdkInternalError FromInternalError(SdkInternalErrorEnum sdkInternalError, string elementNameFromMsg = null)
        {
            return FromInternalError(sdkInternalError, new string[] { elementNameFromMsg });
        }

        /// <summary>
        /// Fills an error from the table entry for sdkInternalError and substitutes its
        /// placeholders by position.
        /// </summary>
        public static SdkInternalError FromInternalError(SdkInternalErrorEnum sdkInternalError, params string[] elementNamesForMsg)
        {
            (SdkInternalErrorEnum SdkError, string ErrorMsg, string ErrorDetails) element =
                SdkIncorrectUseErrorLists.Find(x => x.Item1 == sdkInternalError);

            SdkInternalError internalError;
            // Find returns a default tuple when no entry matches. When the found enum equals
            // INDETERMINATE, the message and details are just the numeric value of the requested
            // enum, and no formatting is done.
            if (element.SdkError == SdkInternalErrorEnum.INDETERMINATE)
            {
                int detailCode = (int)sdkInternalError;
                internalError = new SdkInternalError
                {
                    ErrorCode = 1000,
                    ErrorDetailsCode = detailCode,
                    ErrorMsg = detailCode.ToString(),
                    ErrorDetails = detailCode.ToString()
                };
            }
            else
            {
                internalError = new SdkInternalError
                {
                    ErrorCode = 1000,
                    ErrorDetailsCode = (int)element.SdkError,
                    ErrorMsg = element.ErrorMsg,
                    ErrorDetails = element.ErrorDetails
                };

                // Format if required
                if (elementNamesForMsg != null)
                {
                    // Name i replaces every {i} in the template. Extra names are ignored, and
                    // placeholders without a name stay as written. Example: INVALID_PARAMETER with
                    // ["id", "GetContact"] gives Invalid parameter - Parameter:"id" -
                    // Method:"GetContact".
                    for (int iName = 0; iName < elementNamesForMsg.Length; iName++)
                    {
                        if (internalError.ErrorMsg.Contains("{" + iName + "}"))
                        {
                            internalError.ErrorMsg =
                                internalError.ErrorMsg.Replace("{" + iName + "}", elementNamesForMsg[iName]);
                        }
                    }
                }
            }

            return internalError;
        }

        /// <summary>
        /// Parses a server error body. It returns null for non-object JSON, for a missing or zero
        /// errorCode, or when any exception is thrown during parsing, so null means the body is not
        /// an SDK error.
        /// </summary>
        internal static SdkInternalError FromJson(string json)
        {
            SdkInternalError internalError = null;

            try
            {
                var jsonNode = JSON.Parse(json);
                if (jsonNode == null || !jsonNode.IsObject)
                {
                    return null;
                }

                // Missing integers default to 0 and a missing errorMsg to an empty string.
                // errorDetails comes from the node's ToString rather than UtilJson, and is null
                // when absent.
                internalError = new SdkInternalError
                {
                    ErrorCode = UtilJson.AsInt(jsonNode, "errorCode", 0),
                    ErrorDetailsCode = UtilJson.AsInt(jsonNode, "errorDetailsCode", 0),
                    ErrorMsg = UtilJson.AsString(jsonNode, "errorMsg", ""),
                    ErrorDetails = jsonNode["errorDetails"]?.ToString(),
                    ErrorDetailsData = UtilJson.AsDictionaryOfStringAndObject(jsonNode, "errorDetailsData")
                };

                if (internalError.ErrorCode == 0)
                {
                    return null;
                }
            }
            catch
            {
            }

            return internalError;
        }
    }
}
