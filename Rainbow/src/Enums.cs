/*
 * Enumerations shared by the SDK, with the values its files use.
 */
namespace Rainbow.Enums
{
    /// <summary>
    /// Kind of an SdkError: NoError is a success.
    /// </summary>
    public enum SdkErrorType
    {
        NoError,
        IncorrectUse,
        Exception
    }

    /// <summary>
    /// Errors raised by the SDK itself. INDETERMINATE (0) is the value of no entry in
    /// SdkInternalError.SdkIncorrectUseErrorLists; each other value's number is its ErrorDetailsCode.
    /// </summary>
    public enum SdkInternalErrorEnum
    {
        INDETERMINATE = 0,
        PARSING_JSON_TO_OBJECT,
        PARSING_OBJECT_TO_JSON,
        NOT_CONNECTED_OR_NOT_INITIALIZED,
        INVALID_URI,
        CONTENT_WITHOUT_CONTENT_TYPE,
        TIMEOUT,
        OPERATION_NOT_SUPPORTED,
        OPERATION_FAILED,
        IMAGE_FORMAT_NOT_SUPPORTED,
        INVALID_PARAMETER,
        RESTRICTION_NOT_ALLOWED,
        CAPABILITY_NOT_ALLOWED,
        FEATURE_NOT_ALLOWED,
        OPERATION_NOT_ALLOWED,
        EVENT_MODE_NOT_USED,
        EVENT_MODE_XMPP_NOT_USED,
        QUERY_ALREADY_IN_PROGRESS,
        SERVICE_NOT_AVAILABLE,
        NOT_ALLOWED_WHEN_CONNECTED,
        BUBBLE_UNKNOWN,
        CONTACT_UNKNOWN,
        BOT_UNKNOWN,
        VOICE_MESSAGE_UNKNOWN,
        MESSAGE_UNKNOWN,
        INVALID_CONTENT_TYPE,
        CONVERSATION_UNKNOWN,
        CONVERSATION_BY_CONTACT_NOT_FOUND,
        CONVERSATION_BY_BUBBLE_NOT_FOUND,
        CONVERSATION_BY_BOT_NOT_FOUND,
        BUBBLE_OWNER,
        LOGIN_PROCESS_TOKEN_EXPIRED,
        LOGIN_PROCESS_INVALID_CREDENTIALS,
        LOGIN_PROCESS_MAX_ATTEMPTS_REACHED,
        LOGIN_PROCESS_DISCONNECTED_BY_SERVER,
        LOGIN_PROCESS_DELAY_EXPIRED
    }

    /// <summary>
    /// How the SDK receives server events.
    /// </summary>
    public enum SdkEventMode
    {
        NONE,
        XMPP,
        S2S
    }

    public enum SdkMessageStorageMode
    {
        Store,
        NoStore,
        NoPermanentStore
    }

    public enum MessageReceiptType
    {
        None,
        Sent,
        ServerReceived,
        ClientReceived,
        ClientRead
    }

    public enum MessageUrgencyType
    {
        Std,
        Low,
        Middle,
        High
    }

    public enum CallStatus
    {
        UNKNOWN,
        DIALING,
        RECEIVING,
        ESTABLISHING,
        ACTIVE,
        RELEASING
    }

    public enum CallType
    {
        UNKNOWN,
        WEBRTC,
        PHONE
    }

    public enum CallLogState
    {
        UNKNOWN,
        MISSED,
        ANSWERED,
        COMPLETED
    }

    /// <summary>
    /// Medias of a call, as bits of an int.
    /// </summary>
    public enum JingleMedias
    {
        NONE = 0,
        AUDIO = 1,
        VIDEO = 2,
        SHARING = 4,
        APPLICATION = 8
    }
}
