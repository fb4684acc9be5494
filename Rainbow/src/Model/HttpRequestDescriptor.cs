#nullable enable
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Globalization;
using Rainbow.Private;
using System.IO;
using System;

namespace Rainbow.Model
{
    /// <summary>
    /// Everything needed to send one HTTP request and check its response: URI, method, body,
    /// headers, query and accepted results.
    /// </summary>
    [RainbowJsonAvoidParser]
    public class HttpRequestDescriptor
    {
        public const string MIME_TYPE_JSON = "application/json";
        public const string MIME_TYPE_DEFAULT_TEXT = "text/plain";
        public const string MIME_TYPE_DEFAULT_BINARY = "application/octet-stream";

        public Stream? ResponseStream;

        /// <summary>
        /// Set by the sending code through SetAbsoluteUri. It stays unset until then.
        /// </summary>
        private Uri AbsoluteUriUsed;

        internal string RequestUri;
        // ReSharper disable once InconsistentNaming
        internal string RequestMethod;
        /// <summary>
        /// Text body. It is null for binary requests, which use RequestContentAsByteArray instead.
        /// </summary>
        internal string RequestContent;
        internal byte[] RequestContentAsByteArray;
        // ReSharper disable once InconsistentNaming
        internal string RequestContentType;
        /// <summary>
        /// Keyed by header name. Adding a name that is already present replaces its value.
        /// </summary>
        internal Dictionary<string, string> Headers;
        internal AuthenticationHeaderValue AuthenticationHeaderValue;
        internal string ResponseContent;
        // ReSharper disable once InconsistentNaming
        internal readonly List<string> ResponseAcceptContentTypes;
        /// <summary>
        /// Extra accepted status codes. 200 is never stored here.
        /// </summary>
        internal readonly List<int> ResponseAcceptHttpStatusCode;
        /// <summary>
        /// Keyed by parameter name. The last value added wins.
        /// </summary>
        internal Dictionary<string, string> QueryParameters;

        /// <summary>
        /// Create a Json Request HttpRequestDescriptor
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="method"></param>
        /// <param name="jsonRequestContent"></param>
        /// <returns></returns>
        public static HttpRequestDescriptor JsonRequest(string uri, string method, string jsonRequestContent = "")
        {
            // The body is sent as application/json and the response is expected to be JSON too.
            var ret = new HttpRequestDescriptor(uri, method, jsonRequestContent, MIME_TYPE_JSON);
            ret.AddAcceptContentType(MIME_TYPE_JSON);
            return ret;
        }

        /// <summary>
        /// create a binary request HttpRequestDescriptor
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="method"></param>
        /// <param name="requestContentAsByteArray"></param>
        /// <param name="requestContentType"></param>
        /// <returns></returns>
        public static HttpRequestDescriptor BinaryRequest(string uri, string method, byte[] requestContentAsByteArray, string requestContentType)
        {
            // No text body and no accepted response content type are set here.
            return new HttpRequestDescriptor(uri, method, null, requestContentAsByteArray, requestContentType);
        }

        public HttpRequestDescriptor(string uri, string method, string requestContent, string requestContentType) : this(uri, method, requestContent, null, requestContentType)
        {
        }

        /// <summary>
        /// Keep-alive is on unless the caller turns it off.
        /// </summary>
        public bool KeepAlive = true; // by default, HTTP keep-alive SHOULD be used with persistent connection.
        internal bool CheckApplicationInitialization = true;
        // ReSharper disable once InconsistentNaming
        internal bool UseDefaultHeaders = true;

        internal HttpRequestDescriptor(string uri, string method, string requestContent, byte[] requestContentAsByteArray, string requestContentType)
        {
            RequestUri = uri;
            // The method is upper-cased, so "get" and "GET" are the same.
            RequestMethod = method.ToUpper();
            RequestContent = requestContent;
            RequestContentAsByteArray = requestContentAsByteArray;
            RequestContentType = requestContentType;
            ResponseAcceptContentTypes = new List<string>();
            ResponseAcceptHttpStatusCode = new List<int>();
            QueryParameters = new Dictionary<string, string>();
            Headers = new Dictionary<string, string>();
        }

        internal void SetAbsoluteUri(Uri uri)
        {
            AbsoluteUriUsed = uri;
        }

        internal Uri GetAbsoluteUri()
        {
            return AbsoluteUriUsed;
        }

        /// <summary>
        /// Add a query parameter to the current HttpRequestDescriptor.
        /// Parameter will be added to the URL when creating the HttpRequestMessage used to send the HttpRequestDescriptor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void AddQueryParameter(string name, object value)
        {
            // A blank name or a null value is silently ignored.
            if (string.IsNullOrWhiteSpace(name))
                return;

            if (value == null)
                return;

            // Numbers use the invariant culture, so 1.5 is written "1.5" and not "1,5" on some
            // locales. Booleans are written in lower case.
            if (value is string shortString)
                QueryParameters[name] = shortString;
            else if (value is double doubleValue)
                QueryParameters[name] = doubleValue.ToString(CultureInfo.InvariantCulture);
            else if (value is long longValue)
                QueryParameters[name] = longValue.ToString(CultureInfo.InvariantCulture);
            else if (value is int intValue)
                QueryParameters[name] = intValue.ToString(CultureInfo.InvariantCulture);
            else if (value is bool boolValue)
                QueryParameters[name] = boolValue ? "true" : "false";
            else
                QueryParameters[name] = value.ToString();
        }

        /// <summary>
        /// Add dictionary of parameters to the current HttpRequestDescriptor.
        /// Parameters will be added to the URL when creating the HttpRequestMessage used to send the HttpRequestDescriptor
        /// </summary>
        /// <param name="parameters"></param>
        public void AddQueryParameters(Dictionary<string, object> parameters)
        {
            // A null or empty dictionary does nothing.
            if (parameters?.Count > 0)
                foreach (var keyValue in parameters)
                    AddQueryParameter(keyValue.Key, keyValue.Value);
        }

        /// <summary>
        /// Add an HTTP header to the current HttpRequestDescriptor.
        /// These headers will be added to the HttpRequestMessage used to send the HttpRequestDescriptor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void AddHeader(string name, string value)
        {
            // A blank name is ignored. A null value is stored as given.
            if (string.IsNullOrWhiteSpace(name))
                return;

            Headers[name] = value;
        }

        /// <summary>
        /// Add a dictionary of custom HTTP headers to the current HttpRequestDescriptor.
        /// These headers will be added to the HttpRequestMessage used to send the HttpRequestDescriptor
        /// </summary>
        /// <param name="headers"></param>
        public void AddHeaders(Dictionary<string, string> headers)
        {
            // A null or empty dictionary does nothing.
            if (headers?.Count > 0)
                foreach (var keyValue in headers)
                    AddHeader(keyValue.Key, keyValue.Value);
        }

        /// <summary>
        /// Set the combined Accept HTTP header to be send the HttpRequestDescriptor.
        /// Accepted contentTypes will allow to test HttpResponseException acceptability
        /// </summary>
        /// <param name="contentType"></param>
        public void AddAcceptContentType(string contentType)
        {
            // Blank and duplicate types are skipped, so each type appears once, in the order first
            // added.
            if (!string.IsNullOrWhiteSpace(contentType) && !ResponseAcceptContentTypes.Contains(contentType))
                ResponseAcceptContentTypes.Add(contentType);
        }

        /// <summary>
        /// Add a list of accepted content type that will be added to the combined Accept HTTP header to be send the HttpRequestDescriptor.
        /// Accepted contentTypes will allow to test HttpResponseException acceptability
        /// </summary>
        /// <param name="contentTypes"></param>
        public void AddAcceptContentTypes(List<string> contentTypes)
        {
            // A null or empty list does nothing.
            if (contentTypes?.Count > 0)
                foreach (var contentType in contentTypes)
                    AddAcceptContentType(contentType);
        }

        /// <summary>
        /// Add an acceptable Http status code for the server response to the HttpRequestDescriptor.
        /// This information will allow to ensure acceptance of a HttpResponseException regarding http status codein server response.
        /// </summary>
        /// <param name="httpStatusCode"></param>
        public void AddAcceptHttpStatusCode(int httpStatusCode)
        {
            // 200 is never added. Other codes are kept once each.
            if (httpStatusCode != 200 && !ResponseAcceptHttpStatusCode.Contains(httpStatusCode))
                ResponseAcceptHttpStatusCode.Add(httpStatusCode);
        }

        /// <summary>
        /// Set Authentication header value for the HttpRequestDescriptor
        /// </summary>
        /// <param name="authenticationHeaderValue"></param>
        public void SetAuthenticationHeaderValue(AuthenticationHeaderValue authenticationHeaderValue)
        {
            AuthenticationHeaderValue = authenticationHeaderValue;
        }
    }
}
