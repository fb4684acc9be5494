/*
 * Builds error objects that describe misuse of the SDK or bad input, either from a fixed table of
 * internal error codes or from JSON text. FromInternalError looks up the code in the static table,
 * copies its message template and details text, and fills the numbered placeholders with
 * caller-supplied names by position. FromJson reads the same five fields from a JSON object and
 * rejects any result whose error code is zero. The copy constructor and ToString let an error be
 * duplicated and logged as a single line.
 */
using Rainbow.SimpleJSON;
using System;
using System.Collections.Generic;

namespace Rainbow
{
    /// <summary>
    /// List of errors that can be returned by the SDK when we couldn't access the BFO due to incorrect use or input data.
    /// Using the property <c>ErrorMsg</c> that will be filled accordingly to the ErrorDetailsCode that include the text returned by BFO (nice to display it to the end user).
    /// And using the property <c>ErrorDetails</c> that include details about the errors (to be able to see them in log).
    /// </summary>
    public class SdkIncorrectUseError  
    {
        /// <summary>
        /// Each entry pairs an internal code with a message template whose {0} and {1} placeholders
        /// FromInternalError fills by position, plus a details text that is empty in every entry;
        /// for a code absent from this table, List.Find yields the default tuple, whose strings are
        /// null.
        /// </summary>
        public static readonly List<(SdkInternalError internalCode, string errorMsg, string errorDetails)> SdkIncorrectUseErrorLists =
            new List<(SdkInternalError, string, string)>
            {
                    (SdkInternalError.PARSING_JSON_TO_OBJECT, "JSON Parsing error - Cannot parse Json string to \"{0}\" object - Method:\"{1}\"", ""),
                    (SdkInternalError.PARSING_OBJECT_TO_JSON, "JSON Parsing error - Cannot parse \"{0}\" object to Json string - Method:\"{1}\"", ""),
                    (SdkInternalError.NOT_CONNECTED_OR_NOT_INITIALIZED, "REST Request error - SDK is not connected/initialized - Uri:\"{0}\"", ""),
                    (SdkInternalError.INVALID_URI, "REST Request error - Cannot use the specified uri - Uri:\"{0}\"", ""),
                    (SdkInternalError.CONTENT_WITHOUT_CONTENT_TYPE, "REST Request error - Content has been specified without a content-type - Uri:\"{0}\"", ""),
                    (SdkInternalError.TIMEOUT, "REST Request error - Timeout occurs - Method:\"{0}\"", ""),
                    (SdkInternalError.OPERATION_FAILED, "Operation failed - Info:\"{0}\" - Method:\"{1}\"", ""),
                    (SdkInternalError.IMAGE_FORMAT_NOT_SUPPORTED, "Image format not supported - Format(s) Supported:\"{0}\" - Method:\"{1}\"", ""),
                    (SdkInternalError.INVALID_PARAMETER, "Invalid parameter - Parameter:\"{0}\" - Method:\"{1}\"", ""),
                    (SdkInternalError.RESTRICTION_NOT_ALLOWED, "Restriction not set to use this method - Restriction:\"{0}\" - Method:\"{1}\"", ""),
                    (SdkInternalError.CAPABILITY_NOT_ALLOWED, "Capability not allowed to use this method - Capability:\"{0}\" - Method:\"{1}\"", ""),
                    (SdkInternalError.FEATURE_NOT_ALLOWED, "Feature not allowed to use this method - Feature:\"{0}\" - Method:\"{1}\"", ""),
                    (SdkInternalError.OPERATION_NOT_ALLOWED, "Operation not allowed - Info:\"{0}\" - Method:\"{1}\"", ""),
                    (SdkInternalError.EVENT_MODE_NOT_USED, "Event mode must be used (XMPP or S2S) - Method:\"{0}\"", ""),
                    (SdkInternalError.EVENT_MODE_XMPP_NOT_USED, "Event mode must be set to XMPP - Method:\"{0}\"", ""),
                    (SdkInternalError.QUERY_ALREADY_IN_PROGRESS, "Query already in progress - Method:\"{0}\"", ""),
                    (SdkInternalError.SERVICE_NOT_AVAILABLE, "Service not available - Service:\"{0}\" - Method:\"{1}\"", ""),
                    (SdkInternalError.NOT_ALLOWED_WHEN_CONNECTED, "Not allowed when connected - Method:\"{0}\"", ""),
                    (SdkInternalError.BUBBLE_UNKNOWN, "Bubble unknown - Bubble Id/Jid:\"{0}\" - Method:\"{1}\"", ""),
                    (SdkInternalError.CONTACT_UNKNOWN, "Contact unknown - Contact Id/Jid:\"{0}\" - Method:\"{1}\"", ""),
                    (SdkInternalError.BOT_UNKNOWN, "Bot unknown - Bot Id/Jid:\"{0}\" - Method:\"{1}\"", ""),
                    (SdkInternalError.VOICE_MESSAGE_UNKNOWN, "Voice message unknown - Voice message Id:\"{0}\" - Method:\"{1}\"", ""),
                    (SdkInternalError.MESSAGE_UNKNOWN, "Message unknown- Message Id:\"{0}\" - Method:\"{1}\"", ""),
                    (SdkInternalError.CONVERSATION_UNKNOWN, "Conversation unknown - Conversation Id/Jid:\"{0}\" - Method:\"{1}\"", ""),
                    (SdkInternalError.CONVERSATION_BY_CONTACT_NOT_FOUND, "Conversation not found using Contact - Contact Id/Jid:\"{0}\" - Method:\"{1}\"", ""),
                    (SdkInternalError.CONVERSATION_BY_BUBBLE_NOT_FOUND, "Conversation not found using Bubble - Bubble Id/Jid:\"{0}\" - Method:\"{1}\"", ""),
                    (SdkInternalError.CONVERSATION_BY_BOT_NOT_FOUND, "Conversation not found using Bot - Bot Id/Jid:\"{0}\" - Method:\"{1}\"", ""),
                    (SdkInternalError.BUBBLE_OWNER, "Not allowed since you are bubble's owner - Bubble Id/Jid:\"{0}\" - Method:\"{1}\"", "")
            };

        #region Public attributes

        /// <summary>
        /// FromInternalError always sets this to 1000, while FromJson treats 0 as "no error" and
        /// returns null for it.
        /// </summary>
        public int ErrorCode { get; internal set; }

        /// <summary>
        /// Holds the integer value of the SdkInternalError when built by FromInternalError, or the
        /// "errorDetailsCode" JSON value when built by FromJson.
        /// </summary>
        public int ErrorDetailsCode { get; internal set; }

        /// <summary>
        /// From FromInternalError this is the table template after placeholder replacement, or the
        /// numeric code as text for the unknown code.
        /// </summary>
        public string ErrorMsg { get; internal set; }

        public string ErrorDetails { get; internal set; }

        /// <summary>
        /// Passed through unchanged from the caller or the JSON; it is never formatted or checked.
        /// </summary>
        public string ErrorDetailsData { get; internal set; }

        #endregion

        /// <summary>
        /// Leaves both codes at 0 and the strings null; the factories fill the properties through
        /// object initializers.
        /// </summary>
        public SdkIncorrectUseError()
        {

        }

        /// <summary>
        /// Only the message is set, so ErrorCode stays 0, the value FromJson uses to mean no error.
        /// </summary>
        public SdkIncorrectUseError(string errorMsg)
        {
            this.ErrorMsg = errorMsg;
        }

        public SdkIncorrectUseError(SdkIncorrectUseError sdkIncorrectUseError)
        {
            // A null source gives an empty error instead of throwing.
            if (sdkIncorrectUseError != null)
            {
                this.ErrorCode = sdkIncorrectUseError.ErrorCode;
                this.ErrorDetails = sdkIncorrectUseError.ErrorDetails;
                this.ErrorDetailsCode = sdkIncorrectUseError.ErrorDetailsCode;
                this.ErrorDetailsData = sdkIncorrectUseError.ErrorDetailsData;
                this.ErrorMsg = sdkIncorrectUseError.ErrorMsg;
            }
        }

        public override string ToString()
        {
	        // Puts all five properties on one line so a whole error can be written to a log in one
	        // entry.
	        return $"ErrorCode:[{this.ErrorCode}] - ErrorDetailsCode:[{this.ErrorDetailsCode}] - ErrorMsg:[{this.ErrorMsg}] - ErrorDetails:[{this.ErrorDetails}] - ErrorDetailsData:[{this.ErrorDetailsData}]";
        }

        /// <summary>
        /// Construction an SDK Incorrect Use Error based on SDK Internal Error
        /// </summary>
        /// <param name="sdkInternalError"></param>
        /// <param name="elementNameFromMsg"></param>
        /// <param name="errorDetailsData"></param>
        /// <returns>A new SdkIncorrectUseError</returns>
        public static SdkIncorrectUseError FromInternalError(SdkInternalError sdkInternalError, string elementNameFromMsg = null, string errorDetailsData = null)
        {
            // Wraps the single name in a one-element array, so only {0} is replaced and any {1}
            // stays in the text as is; a null name makes string.Replace delete "{0}", e.g.
            // INVALID_URI gives Uri:"" with nothing between the quotes.
            return FromInternalError(sdkInternalError, new string[] { elementNameFromMsg }, errorDetailsData);
        }

        /// <summary>
        /// Construction an SDK Incorrect Use Error (bullk) based on SDK Internal Error
        /// </summary>
        /// <param name="sdkInternalError"></param>
        /// <param name="elementNamesForMsg"></param>
        /// <param name="errorDetailsData"></param>
        /// <returns>A new SdkIncorrectUseError</returns>
        public static SdkIncorrectUseError FromInternalError(SdkInternalError sdkInternalError, string[] elementNamesForMsg, string errorDetailsData = null)
        {
            (SdkInternalError internalCode, string errorMsg, string errorDetails) sdkIncorrectUseErrorList = SdkIncorrectUseErrorLists.Find(x => x.internalCode == sdkInternalError);

            // Copied out of the tuple before branching so both branches can read the code,
            // template and details.
            SdkInternalError serverErrorDetailsCode = sdkIncorrectUseErrorList.internalCode;
            string errorMsg = sdkIncorrectUseErrorList.errorMsg;
            string errorDetails = sdkIncorrectUseErrorList.errorDetails;

            SdkIncorrectUseError result;

            // For the unknown code, the message and details both become the code's number as text,
            // and the element names are ignored.
            if (serverErrorDetailsCode == SdkInternalError.UNKNOWN_OR_UNKNOWN_CODE)
            {
                result = new SdkIncorrectUseError
                {
                    ErrorCode = 1000,
                    ErrorDetailsCode = (int) sdkInternalError,
                    ErrorMsg = ((int) sdkInternalError).ToString(),
                    ErrorDetails = ((int) sdkInternalError).ToString(),
                    ErrorDetailsData = errorDetailsData
                };
            }
            else
            {
                // Start from the raw template; the loop below then replaces its placeholders one
                // by one on result.ErrorMsg.
                result = new SdkIncorrectUseError
                {
                    ErrorCode = 1000,
                    ErrorDetailsCode = (int) serverErrorDetailsCode,
                    ErrorMsg = errorMsg,
                    ErrorDetails = errorDetails,
                    ErrorDetailsData = errorDetailsData
                };
                // A null array skips substitution, leaving every placeholder in the message.
                if (elementNamesForMsg != null)
                {
                    // Name i replaces "{i}", e.g. INVALID_PARAMETER with ["name", "SetX"] gives
                    // Parameter:"name" - Method:"SetX"; names past the last placeholder are
                    // ignored, and too few names leave the higher placeholders in place.
                    for (int cptElementName = 0; cptElementName < elementNamesForMsg.Length; cptElementName++)
                    {
                        // The interpolated string with tripled braces produces literal text like
                        // "{0}", matching the template placeholders.
                        if (result.ErrorMsg.Contains($"{{{cptElementName}}}"))
                        {
                            result.ErrorMsg = result.ErrorMsg.Replace($"{{{cptElementName}}}", elementNamesForMsg[cptElementName]);
                        }
                    }
                }
            }
            return result;
        }

        internal static SdkIncorrectUseError FromJson(string json)
        {
            SdkIncorrectUseError obj = null;

            try
            {
                // Parsing is inside the try so that malformed JSON ends in the empty catch and the
                // method returns null instead of throwing.
                JSONNode data = JSON.Parse(json);

                // Arrays, scalars or failed parses are not errors, so only a JSON object goes on.
                if (data == null || !data.IsObject)
                    return null;

				// Missing keys default to 0 for the codes and to an empty string for the texts, so
				// a partial object still yields an error as long as errorCode is present and
				// non-zero.
				obj = new SdkIncorrectUseError
				{
					ErrorCode = UtilJson.AsInt(data, "errorCode", 0),
					ErrorDetailsCode = UtilJson.AsInt(data, "errorDetailsCode", 0),
					ErrorMsg = UtilJson.AsString(data, "errorMsg", ""),
					ErrorDetails = UtilJson.AsString(data, "errorDetails", ""),
					ErrorDetailsData = UtilJson.AsString(data, "errorDetailsData", "")
				};

				// Zero doubles as the default for a missing "errorCode", so JSON without an error
				// code also gives null.
				if (obj.ErrorCode == 0) // impossible to have an error with error code 0
					return null;
            }
            catch
            {
            }

            // Returns null after a parse failure, a non-object, a zero error code or any exception
            // inside the try; otherwise it returns the filled error.
            return obj;
        }
    }
}
