/*
 * Sends REST requests on behalf of one Application and turns the outcome into an SdkResult,
 * recording status, URI, bodies, duration and correlation ids. RequestAsStringAsync and
 * RequestAsByteArrayAsync each start a stopwatch and make a fresh correlation id, then call
 * HttpRequestAsync to get the response message, read its body and build the final SdkError. When
 * HttpRequestAsync fails, its error is logged and returned unchanged. HttpRequestAsync resolves
 * the URI, tunes the ServicePoint, builds the request with its content and headers, and takes or
 * rebuilds a System.Net.Http.HttpClient from a static cache guarded by one lock. It then sends the
 * request and maps rejected status codes and exceptions to errors, telling the Application of
 * connection changes when it is the main client.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Rainbow.Enums;
using Rainbow.Model;

namespace Rainbow
{
    /// <summary>
    /// Wraps a cached System.Net.Http.HttpClient for one Application. A main instance resolves
    /// relative URIs against the application's base URL, adds API-settings headers and reports
    /// connection state. A secondary instance needs absolute URIs and only logs under its own
    /// logger name.
    /// </summary>
    public class HttpClient
    {
        /// <summary>
        /// Guards the static client dictionary declared below, which is shared by every instance in
        /// the process. The key is the Application's hash code alone, so a main and a secondary
        /// instance of the same application share one cached client.
        /// </summary>
        private static readonly object lockHttpClients = new object();
        // for performance and reconnection fix
        // with HttpClient, an IP DNS update is not take in account if the client is already created.
        // storing client by application seems to be the solution
        private static readonly Dictionary<int, System.Net.Http.HttpClient> httpClients = new Dictionary<int, System.Net.Http.HttpClient>();

        /// <summary>
        /// Chosen once in the constructor: the main client logs under this type's name, a secondary
        /// one under "HttpClientSecondary", both with the application's prefix.
        /// </summary>
        private readonly ILogger log;
        private readonly Application application;
        /// <summary>
        /// Decides the base URL source, whether API-settings headers are added, whether connection
        /// state changes are raised, and whether the configuration-updated flag is cleared.
        /// </summary>
        private readonly bool mainHttpClient;

        internal HttpClient(Application application, bool mainHttpClient)
        {
            this.application = application;
            this.mainHttpClient = mainHttpClient;

            if (mainHttpClient)
                log = LogFactory.CreateLogger<HttpClient>(application.LoggerPrefix);
            else
                log = LogFactory.CreateLogger("HttpClientSecondary", application.LoggerPrefix);
        }

        /// <summary>
        /// Returns the cached client for this application, or null when none exists yet.
        /// HttpRequestAsync calls this while already holding lockHttpClients; C# lock is reentrant
        /// on the same thread, so the nested lock does not block.
        /// </summary>
        private System.Net.Http.HttpClient GetHttpClient()
        {
            lock (lockHttpClients)
            {
                // The lookup key depends only on the application, so every HttpClient wrapper
                // built for the same application reads and writes the same entry.
                var hashcode = application.GetHashCode();
                if (httpClients.TryGetValue(hashcode, out var httpClient))
                {
                    // The HttpClient is returned from the cache
                    return httpClient;
                }
                else
                {
                    // The HttpClient is not in the cache, so create a new one
                    return null;
                }
            }
        }

        /// <summary>
        /// Overwrites any client already cached under the same key. The caller has the old one
        /// disposed once its timeout has passed.
        /// </summary>
        private void SetHttpClient(System.Net.Http.HttpClient client)
        {
            // Called from inside the lock in HttpRequestAsync; re-entering the same monitor on
            // that thread is allowed.
            lock (lockHttpClients)
            {
                var hashcode = application.GetHashCode();
                httpClients[hashcode] = client;
            }
        }

        /// <summary>
        /// Returns the response body as bytes, or streams it into
        /// httpRequestDescriptor.ResponseStream when one is set. In that case Data stays null and
        /// only the byte count is recorded. The stopwatch spans the send and the whole read, so the
        /// duration includes the download time.
        /// </summary>
        public async Task<SdkResult<byte[]>> RequestAsByteArrayAsync(HttpRequestDescriptor httpRequestDescriptor)
        {
            Stopwatch stopWatch = Stopwatch.StartNew();
            // A new correlation id per call; HttpRequestAsync sends it as the
            // x-rainbow-correlation-id header and it is copied into every SdkError built for this
            // request.
            var rainbowCorrelationId = Util.GetGUID();

            var resultHttpResponse = await HttpRequestAsync(httpRequestDescriptor, rainbowCorrelationId);
            if (!resultHttpResponse.Success)
            {
                // Failures from HttpRequestAsync, such as an invalid URI, no connection, a
                // rejected status or a network exception, are logged here and passed back without
                // building a new SdkError.
                LogHttpRequest(application, log, resultHttpResponse.Result, mainHttpClient);
                return new SdkResult<byte[]>(resultHttpResponse.Result);
            }
            
            var httpStatusCode = 0;
            // Holds a size summary rather than the body, so logs and the SdkError never contain
            // raw bytes. It keeps the placeholder "byte[]" if reading throws before it is
            // replaced.
            var responseContentAsString = "byte[]";
            var responseContentType = "";
            // Stays 0 on this path; a Retry-After value is only read inside HttpRequestAsync for
            // rejected 429 responses.
            double retryAfter = 0;

            var httpResponseMessage = resultHttpResponse.Data;
            var rainbowRequestId = "";
            // The server's request id header is optional; when it is missing, rainbowRequestId
            // stays empty. When the header has several values, only the first is kept.
            if (httpResponseMessage.Headers.TryGetValues("x-rainbow-request-id", out var listRainbowRequestId))
                rainbowRequestId = listRainbowRequestId?.First();
            
            Exception exception = null;
            byte[] responseContent = null;
            try
            {
                // With no target stream, HttpRequestAsync sent with ResponseContentRead, so the
                // body is already buffered and this read only copies it out.
                if (httpRequestDescriptor.ResponseStream == null)
                {
                    responseContent = await httpResponseMessage.Content.ReadAsByteArrayAsync();
                    if (responseContent == null)
                        responseContentAsString = "[byte[] is null]";
                    else
                        responseContentAsString = $"[byte[] - size:{responseContent.Length}]";
                }
                else
                {
                    // Streaming path: HttpRequestAsync sent with ResponseHeadersRead and skipped
                    // the status check, so the body is copied to ResponseStream whatever the
                    // status. The status is judged afterwards by SdkError.FromHttpResponseMessage.
                    int bufferSize = 81920; // 80 Ko default size
                    var buffer = new byte[bufferSize];
                    long totalBytesRead = 0;
                    // A default CancellationToken never signals, so the copy loop runs until the
                    // source stream ends or throws.
                    var cancellationToken = new CancellationToken();
                    using (var download = await httpResponseMessage.Content.ReadAsStreamAsync())
                    {
                        int bytesRead;
                        // Each read takes at most 81920 bytes and the loop stops when a read
                        // returns 0. For example, a 200000-byte body needs at least three reads,
                        // one of them holding at most 36160 bytes.
                        while ((bytesRead = await download.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) != 0)
                        {
                            await httpRequestDescriptor.ResponseStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);
                            totalBytesRead += bytesRead;
                        }
                    }

                    // For example, a 200000-byte download records "[byte[] - size:200000]".
                    responseContentAsString = $"[byte[] - size:{totalBytesRead}]";
                }
                
                // The content type and status code are read only after the body, so if reading
                // throws, httpStatusCode stays 0 and the exception is passed to the SdkError
                // instead.
                responseContentType = GetContentType(httpResponseMessage);
                httpStatusCode = (int)httpResponseMessage.StatusCode;
            }
            catch (Exception ce)
            {
                // A read or write failure is not rethrown; it is handed to
                // SdkError.FromHttpResponseMessage, which decides the error type.
                exception = ce;
            }

            stopWatch.Stop();
            var requestDuration = stopWatch.ElapsedMilliseconds;

            // The URI is taken from the descriptor because HttpRequestAsync stored the final
            // absolute URI there, query string included, before sending.
            var sdkError = SdkError.FromHttpResponseMessage(httpStatusCode, httpRequestDescriptor.GetAbsoluteUri().ToString(), httpRequestDescriptor.RequestMethod, httpRequestDescriptor.RequestContent, responseContentAsString, responseContentType, retryAfter, "Completed", httpRequestDescriptor.ResponseAcceptContentTypes, httpRequestDescriptor.ResponseAcceptHttpStatusCode, exception, requestDuration, rainbowCorrelationId, rainbowRequestId);
            var sdkResult = new SdkResult<byte[]>(sdkError);

            LogHttpRequest(application, log, sdkError, mainHttpClient);

            // Data is set only when the SdkError reports no error, so callers checking Data get
            // null for any rejected or failed response.
            if (sdkError.Type == SdkErrorType.NoError) sdkResult.Data = responseContent;
            // The response came from HttpRequestAsync still open, so this method owns it and must
            // dispose it after reading.
            httpResponseMessage.Dispose();

            return sdkResult;
        }


        /// <summary>
        /// Same flow as RequestAsByteArrayAsync, except the body is always read as a string and
        /// kept as the SdkError's response content, so it also appears in the logs.
        /// </summary>
        public async Task<SdkResult<string>> RequestAsStringAsync(HttpRequestDescriptor httpRequestDescriptor)
        {
            Stopwatch stopWatch = Stopwatch.StartNew();
            var rainbowCorrelationId = Util.GetGUID();

            // When HttpRequestAsync fails, including on a rejected status code, the error it built
            // is returned and its response was already disposed there.
            var resultHttpResponse = await HttpRequestAsync(httpRequestDescriptor, rainbowCorrelationId);
            if (!resultHttpResponse.Success)
            {
                LogHttpRequest(application, log, resultHttpResponse.Result, mainHttpClient);
                return new SdkResult<string>(resultHttpResponse.Result);
            }

            var httpStatusCode = 0;
            var responseContent = "";
            var responseContentType = "";
            double retryAfter = 0;

            var httpResponseMessage = resultHttpResponse.Data;
            var rainbowRequestId = "";
            if (httpResponseMessage.Headers.TryGetValues("x-rainbow-request-id", out var listRainbowRequestId))
                rainbowRequestId = listRainbowRequestId?.First();
            
            Exception exception = null;
            try
            {
                // The body was buffered by SendAsync with ResponseContentRead; ReadAsStringAsync
                // decodes it using the charset from the content headers when one is given.
                responseContent = await httpResponseMessage.Content.ReadAsStringAsync();
                responseContentType = GetContentType(httpResponseMessage);
                httpStatusCode = (int)httpResponseMessage.StatusCode;
            }
            catch (Exception ce)
            {
                exception = ce;
            }

            stopWatch.Stop();
            var requestDuration = stopWatch.ElapsedMilliseconds;
            // Unlike the error results built in HttpRequestAsync, this SdkError carries the
            // measured duration.
            var sdkError = SdkError.FromHttpResponseMessage(httpStatusCode, httpRequestDescriptor.GetAbsoluteUri().ToString(), httpRequestDescriptor.RequestMethod, httpRequestDescriptor.RequestContent, responseContent, responseContentType, retryAfter, "Completed", httpRequestDescriptor.ResponseAcceptContentTypes, httpRequestDescriptor.ResponseAcceptHttpStatusCode, exception, requestDuration, rainbowCorrelationId, rainbowRequestId);
            var sdkResult = new SdkResult<string>(sdkError);

            LogHttpRequest(application, log, sdkError, mainHttpClient);

            // Only a NoError result exposes the body; otherwise the text is available through the
            // SdkError alone.
            if (sdkError.Type == SdkErrorType.NoError) sdkResult.Data = responseContent;
            httpResponseMessage.Dispose();

            return sdkResult;
        }

        /// <summary>
        /// Builds and sends one request and returns the live response message on success, or an
        /// error result. Every early return before sending leaves nothing open. After sending, the
        /// request message is always disposed, and the response is disposed when it is turned into
        /// an error.
        /// </summary>
        private async Task<SdkResult<HttpResponseMessage>> HttpRequestAsync(HttpRequestDescriptor httpRequestDescriptor, string rainbowCorrelationId)
        {
            // Checked first because every later step reads the descriptor.
            if (httpRequestDescriptor == null)
                return new SdkResult<HttpResponseMessage>(new ArgumentNullException("httpRequestDescriptor"));

            // A secondary client has no base URL, so its RequestUri must be absolute for BuildUri
            // to succeed.
            string baseUrl = null;
            if (mainHttpClient)
                baseUrl = application.baseUrl;

            // Step 1 : check url
            Uri uri;
            try
            {
                // A relative path is combined with the main client's base URL, and an absolute URI
                // is taken as it is. Null means neither worked, and the call stops with
                // INVALID_URI.
                uri = BuildUri(baseUrl, httpRequestDescriptor.RequestUri);
                if (uri == null)
                    return new SdkResult<HttpResponseMessage>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_URI, httpRequestDescriptor.RequestUri));

                // The secondary client uses the scheme, host and any non-default port of its URI
                // to look up the ServicePoint below.
                if (!mainHttpClient)
                    baseUrl = uri.GetLeftPart(UriPartial.Authority);

                // Step 2 : check connection
                if (mainHttpClient && httpRequestDescriptor.CheckApplicationInitialization && !application.IsConnected())
                    return new SdkResult<HttpResponseMessage>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.NOT_CONNECTED_OR_NOT_INITIALIZED, uri.PathAndQuery));

                // Step 3 : check configuration
                int keepAliveTimeout = application.GetKeepAliveTimeout();

                // for reconnection we need to refresh the Host IP more accurately than for the deafult value (2 minutes)
                if (ServicePointManager.DnsRefreshTimeout != DNS_REFRESH_TIMEOUT)
                    ServicePointManager.DnsRefreshTimeout = DNS_REFRESH_TIMEOUT;

                // for reconnection we need to have a connection with a lease bigger than the iIdleTimer (default value is 5 min) 
                var servicePoint = ServicePointManager.FindServicePoint(baseUrl, application.GetWebProxy());
                // MaxIdleTime is in milliseconds and is set to twice the keep-alive timeout, so a
                // keep-alive timeout of 30000 gives 60000. It is only assigned when different,
                // which avoids rewriting the shared ServicePoint on every request.
                if (servicePoint.MaxIdleTime != (keepAliveTimeout * 2))
                    servicePoint.MaxIdleTime = keepAliveTimeout * 2;

                // Turns TCP keep-alive on or off. The first probe comes after 3600000 ms, one hour
                // of idle time, and later probes come every keepAliveTimeout milliseconds.
                servicePoint.SetTcpKeepAlive(httpRequestDescriptor.KeepAlive, 3600000, keepAliveTimeout);


                // Step 5 : convert QueryParameters in Query
                if (httpRequestDescriptor.QueryParameters.Count > 0)
                {
                    // FormUrlEncodedContent is used only to produce the encoded key=value pairs
                    // joined by "&". For example, parameters limit=10 and offset=0 give
                    // "limit=10&offset=0".
                    var content = new FormUrlEncodedContent(httpRequestDescriptor.QueryParameters);
                    var contentString = await content.ReadAsStringAsync();

                    // Setting Query replaces any query string that RequestUri already carried, so
                    // parameters must come either from the URI or from QueryParameters, not from
                    // both.
                    var uriBuilder = new UriBuilder(uri)
                    {
                        Query = contentString
                    };
                    uri = uriBuilder.Uri;
                }
                // The final URI is stored on the descriptor so that RequestAsStringAsync and
                // RequestAsByteArrayAsync report the same URI in their SdkError.
                httpRequestDescriptor.SetAbsoluteUri(uri);
            }
            catch (Exception e)
            {
                log.LogError("[HttpRequestAsync] Exception creating Uri:[" + Util.SerializeException(e) + "]");
                return new SdkResult<HttpResponseMessage>(e);
            }

            // Step 6 : create HttpMethod and HttpRequestMessage
            HttpMethod httpMethod;
            try
            {
                // An invalid method string, such as an empty one, throws here and is returned as
                // an exception result.
                httpMethod = new HttpMethod(httpRequestDescriptor.RequestMethod);
            }
            catch (Exception e)
            {
                log.LogError("[HttpRequestAsync] Exception creating HttpMethod:[" + Util.SerializeException(e) + "]");
                return new SdkResult<HttpResponseMessage>(e);
            }

            HttpRequestMessage httpRequest;
            try
            {
                // At this point nothing needs disposing, so an exception here only needs to be
                // logged.
                httpRequest = new HttpRequestMessage(httpMethod, uri);
            }
            catch (Exception e)
            {
                log.LogError("[HttpRequestAsync] Exception creating HttpRequestMessage:[" + Util.SerializeException(e) + "]");
                return new SdkResult<HttpResponseMessage>(e);
            }

            // Step 8 : set content
            if (!string.IsNullOrWhiteSpace(httpRequestDescriptor.RequestContent))
            {
                // String content takes priority: when RequestContent has text,
                // RequestContentAsByteArray is ignored. Either kind of body is refused when no
                // content type is given.
                if (string.IsNullOrWhiteSpace(httpRequestDescriptor.RequestContentType))
                   return new SdkResult<HttpResponseMessage>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.CONTENT_WITHOUT_CONTENT_TYPE, uri.PathAndQuery));

                // The ContentType header is replaced right away, so the text/plain type that
                // StringContent sets by default is not sent.
                httpRequest.Content = new StringContent(httpRequestDescriptor.RequestContent);
                httpRequest.Content.Headers.ContentType = new MediaTypeHeaderValue(httpRequestDescriptor.RequestContentType);
            }
            else if (httpRequestDescriptor.RequestContentAsByteArray != null)
            {
                // Same rule for binary bodies: sending bytes without a declared content type
                // returns CONTENT_WITHOUT_CONTENT_TYPE before any network call.
                if (string.IsNullOrWhiteSpace(httpRequestDescriptor.RequestContentType))
                    return new SdkResult<HttpResponseMessage>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.CONTENT_WITHOUT_CONTENT_TYPE, uri.PathAndQuery));

                httpRequest.Content = new ByteArrayContent(httpRequestDescriptor.RequestContentAsByteArray);
                httpRequest.Content.Headers.ContentType = new MediaTypeHeaderValue(httpRequestDescriptor.RequestContentType);
            }

            // Step 9 : set headers
            if (httpRequestDescriptor.UseDefaultHeaders)
            {
                // Application-wide headers go first and the descriptor's own headers after them.
                // Headers.Add appends values, so a name present in both is sent with both values.
                foreach (var header in application.defaultHeaders)
                    httpRequest.Headers.Add(header.Key, header.Value);
            }

            foreach (var header in httpRequestDescriptor.Headers)
                httpRequest.Headers.Add(header.Key, header.Value);

            // This is the id also stored in the SdkError, so a logged request can be matched with
            // the server's records.
            httpRequest.Headers.Add("x-rainbow-correlation-id", rainbowCorrelationId);

            // set accept content-types
            if (httpRequestDescriptor.ResponseAcceptContentTypes?.Count > 0)
            {
                // For example, the list ["application/json", "text/plain"] becomes the single
                // header value "application/json, text/plain".
                var accept = string.Join(", ", httpRequestDescriptor.ResponseAcceptContentTypes);
                httpRequest.Headers.Add("Accept", accept);
            }

            // add custom headers for mainHttpClient
            if (mainHttpClient)
            {
                // Rules are matched against the descriptor's original RequestUri string rather
                // than the resolved URI.
                AddAdditionalHeadersBasedOnApiSettings(httpRequest.Headers, httpRequestDescriptor.RequestUri, httpRequestDescriptor.RequestMethod);
            }

            // set user agent 
            httpRequest.Headers.UserAgent.TryParseAdd(application.GetResource() + "/" + application.shortClientVersion);

            // set keep-alive
            if (httpRequestDescriptor.KeepAlive)
                httpRequest.Headers.Add("Connection", "keep-alive");

            // set authentication header
            if (httpRequestDescriptor.AuthenticationHeaderValue != null)
                httpRequest.Headers.Authorization = httpRequestDescriptor.AuthenticationHeaderValue;

            // step 10 : get HttpClient
            // The check and the replacement run under the cache lock, so concurrent requests
            // build one client and none is lost undisposed.
            System.Net.Http.HttpClient client;
            // The whole check, the disposal of the old client and the creation of the new one
            // happen under one lock, so two requests cannot both see a missing client and each
            // create their own.
            lock (lockHttpClients)
            {
                client = GetHttpClient();
                // A client is rebuilt when none is cached or when the application flags its HTTP
                // configuration as changed, for example its proxy, timeout or connection limit.
                if ((client == null) || application.httpConfigurationUpdated)
                {
                    // Only the main client clears the flag. Until the main client sends its next
                    // request, every secondary request on the same application rebuilds the shared
                    // client again.
                    if (mainHttpClient)
                        application.httpConfigurationUpdated = false;

                    if (client != null)
                    {
                        // Requests already sent on the old client may still run on it: it is
                        // disposed once its timeout has passed.
                        log.LogInformation("[HttpRequestAsync] HttpClient disposed");
                        var oldClient = client;
                        // The dispose waits for one full timeout period, which is the longest a
                        // request started on the old client can still run before it fails with a
                        // timeout.
                        _ = Task.Delay(oldClient.Timeout).ContinueWith(_ => oldClient.Dispose());
                        client = null;
                    }

                    try
                    {
                        // The proxy is read from the application when the handler is built, so a
                        // later proxy change only takes effect once httpConfigurationUpdated
                        // forces a rebuild.
                        var httpClientHandler = new HttpClientHandler
                        {
                            Proxy = application.GetWebProxy()
                        };

                        var isRunningMono = Global.IsRunningOnMono();
                        log.LogDebug("[HttpRequestAsync] NOT Using NetStd 2.0 or 2.1 - MonoRuntime:[{IsRunningMono}]", isRunningMono);

                        // Accepts every compression the platform supports and limits TLS to
                        // versions 1.2 and 1.3. A server offering only older TLS versions will
                        // fail in the exception mapping below.
                        httpClientHandler.AutomaticDecompression = DecompressionMethods.All;
                        httpClientHandler.SslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13;
                        // The limit applies to this handler's connection pool, and that pool is
                        // shared by all requests of the application.
                        httpClientHandler.MaxConnectionsPerServer = application.Restrictions.MaxConnectionsPerServer;

                        // Passing true makes the client own the handler, so disposing the client
                        // later also disposes the handler and its pooled connections.
                        client = new System.Net.Http.HttpClient(httpClientHandler, true)
                        {
                            Timeout = TimeSpan.FromMilliseconds(application.HttpRequestTimeout)
                        };
                        // The new client is cached before the request is sent, so concurrent
                        // requests reuse it instead of building another one.
                        SetHttpClient(client);
                    }
                    catch (Exception e)
                    {
                        log.LogError("[HttpRequestAsync] Exception when creating HttpClient / HttpClientHandler: [" + Util.SerializeException(e));
                        // The request message was already built, so it is disposed here before
                        // leaving with the exception.
                        httpRequest.Dispose();
                        return new SdkResult<HttpResponseMessage>(e);
                    }
                }
            }

            // step 11 : send http request
            var responseContent = "";
            var responseContentType = "";
            var httpStatusCode = 0;
            long retryAfter = 0;

            HttpResponseMessage httpResponseMessage;
            try
            {
                // get all the content by default
                if (httpRequestDescriptor.ResponseStream == null)
                {
                    // Buffers the whole body before returning, which lets the rejected-status
                    // branches below read it as a string and still dispose the response.
                    httpResponseMessage = await client.SendAsync(httpRequest, HttpCompletionOption.ResponseContentRead);
                    httpStatusCode = (int)httpResponseMessage.StatusCode;

                    // check if the status code is an accepted one
                    if (!Util.IsValidHttpStatusCode(httpStatusCode, httpRequestDescriptor.ResponseAcceptHttpStatusCode))
                    {
                        // Rejected status: the body, content type and request id are copied into
                        // the SdkError before the response is disposed. The caller therefore gets
                        // the error details without a live response.
                        responseContent = await httpResponseMessage.Content.ReadAsStringAsync();
                        responseContentType = GetContentType(httpResponseMessage);
                        var rainbowRequestId = "";
                        if (httpResponseMessage.Headers.TryGetValues("x-rainbow-request-id", out var listRainbowRequestId))
                            rainbowRequestId = listRainbowRequestId?.First();
                        // Only a 429 response has its Retry-After header read; for every other
                        // rejected status retryAfter stays 0.
                        if (httpStatusCode == 429)
                            retryAfter = GetRetryAfter(httpResponseMessage);

                        var sdkError = SdkError.FromHttpResponseMessage(httpStatusCode, uri.ToString(), httpRequestDescriptor.RequestMethod, httpRequestDescriptor.RequestContent, responseContent, responseContentType, retryAfter, "Completed", httpRequestDescriptor.ResponseAcceptContentTypes, httpRequestDescriptor.ResponseAcceptHttpStatusCode, null, 0, rainbowCorrelationId, rainbowRequestId);

                        var sdkResult = new SdkResult<HttpResponseMessage>(sdkError);

                        // Only the main client reports connection state. A 429 passes its retry
                        // delay in seconds, 503 passes none, and 401 is reported as "fatal"
                        // instead of "error". Other rejected codes raise no event.
                        if (mainHttpClient)
                        {
                            // retryAfter is read from the header before sdkError is built, so the
                            // SdkError and the connection state carry the same header value.
                            if (httpStatusCode == 429)
                            {
                                await application.ConnectionStatusChangedForRestAsync(new ConnectionState("disconnected", "error", HttpClient.ERROR_HTTP_429, retryAfter, sdkError));
                            }
                            else if (httpStatusCode == 503)
                            {
                                await application.ConnectionStatusChangedForRestAsync(new ConnectionState("disconnected", "error", HttpClient.ERROR_HTTP_503, 0, sdkError));
                            }
                            else if (httpStatusCode == 401)
                            {
                                await application.ConnectionStatusChangedForRestAsync(new ConnectionState("disconnected", "fatal", HttpClient.ERROR_HTTP_401, 0, sdkError));
                            }
                        }

                        httpResponseMessage.Dispose();
                        httpRequest.Dispose();
                        return sdkResult;
                    }

                    // Manage 401 error => raise a special event
                    // this is because the API Gateway can raise a 401 (if JWT is not OK)
                    if (httpStatusCode == (int)HttpStatusCode.Unauthorized)
                    {
                        // remove temporarily 401 from list of valid response status codes to trigger an error
                        httpRequestDescriptor.ResponseAcceptHttpStatusCode.Remove(401);
                        // This branch is reached only when 401 is among the accepted codes,
                        // because otherwise the check above already returned. With 401 removed
                        // from the list, the SdkError built below is judged against a list that no
                        // longer accepts it. No connection state event is raised on this path.
                        responseContent = await httpResponseMessage.Content.ReadAsStringAsync();
                        responseContentType = GetContentType(httpResponseMessage);
                        var rainbowRequestId = "";
                        if (httpResponseMessage.Headers.TryGetValues("x-rainbow-request-id", out var listRainbowRequestId))
                            rainbowRequestId = listRainbowRequestId?.First();

                        var sdkError = SdkError.FromHttpResponseMessage(httpStatusCode, uri.ToString(), httpRequestDescriptor.RequestMethod, httpRequestDescriptor.RequestContent, responseContent, responseContentType, retryAfter, "Completed", httpRequestDescriptor.ResponseAcceptContentTypes, httpRequestDescriptor.ResponseAcceptHttpStatusCode, null, 0, rainbowCorrelationId, rainbowRequestId);

                        var sdkResult = new SdkResult<HttpResponseMessage>(sdkError);

                        httpResponseMessage.Dispose();
                        httpRequest.Dispose();
                        return sdkResult;
                    }
                }
                // do not get all the content
                else
                {
                    // Headers-only read: the body stays on the network stream for
                    // RequestAsByteArrayAsync to copy into ResponseStream, so no status check is
                    // done here.
                    httpResponseMessage = await client.SendAsync(httpRequest, HttpCompletionOption.ResponseHeadersRead);
                }

                // Only the request message is disposed; the returned response stays open and the
                // caller disposes it.
                httpRequest.Dispose();
                return new SdkResult<HttpResponseMessage>(httpResponseMessage);
            }
            catch (Exception e)
            {
                // Exceptions from the send are sorted into a status code and status text. Only
                // errors that mean the server could not be reached set isConnectivityIssues, and
                // that flag drives the disconnection event below.
                var isConnectivityIssues = false;
                var sdkErrorStatusCode = httpStatusCode;
                Exception innerError = e;
                string statusText = "Aborted";

                if (e is HttpRequestException httpRequestException)
                {
                    // On runtimes that wrap a WebException, a timeout becomes HTTP 408 with no
                    // inner error kept. Every other status becomes the negated enum value, so it
                    // can never be mistaken for a real positive HTTP status.
                    if (e.InnerException is WebException webException)
                    {
                        switch (webException.Status)
                        {
                            // timeout
                            case WebExceptionStatus.Timeout:
                                isConnectivityIssues = false;
                                innerError = null;
                                sdkErrorStatusCode = 408;
                                statusText = "TimeOut - WebExceptionStatus";
                                break;

                            // connectivity problem
                            case WebExceptionStatus.NameResolutionFailure:
                            case WebExceptionStatus.ConnectFailure:
                            case WebExceptionStatus.TrustFailure:
                            case WebExceptionStatus.SecureChannelFailure:
                            case WebExceptionStatus.ProxyNameResolutionFailure:
                                isConnectivityIssues = true;
                                // For example, a WebExceptionStatus value of 2 is reported as
                                // status code -2.
                                sdkErrorStatusCode = (int)webException.Status * -1;
                                innerError = e;
                                statusText = "Aborted - WebExceptionStatus";
                                break;
                            default:
                                isConnectivityIssues = false;
                                sdkErrorStatusCode = (int)webException.Status * -1;
                                innerError = e;
                                statusText = "Aborted - WebExceptionStatus";
                                break;
                        }
                    }
                    else if (e.InnerException is HttpIOException ioException)
                    {
                        switch (ioException.HttpRequestError)
                        {
                            // connectivity problem
                            case HttpRequestError.NameResolutionError:
                            case HttpRequestError.ConnectionError:
                            case HttpRequestError.SecureConnectionError:
                            case HttpRequestError.HttpProtocolError:
                            case HttpRequestError.ExtendedConnectNotSupported:
                            case HttpRequestError.VersionNegotiationError:
                            case HttpRequestError.UserAuthenticationError:
                            case HttpRequestError.ProxyTunnelError:
                                isConnectivityIssues = true;
                                sdkErrorStatusCode = (int)ioException.HttpRequestError * -1;
                                innerError = e;
                                statusText = "Aborted - HttpRequestError";
                                break;
                            default:
                                isConnectivityIssues = false;
                                sdkErrorStatusCode = (int)ioException.HttpRequestError * -1;
                                innerError = e;
                                statusText = "Aborted - HttpRequestError";
                                break;
                        }
                    }
                    else
                    {
                        // An HttpRequestException with no recognised inner exception is treated as
                        // a connectivity problem and keeps the status code seen so far, which is 0
                        // because the send threw before a status was read.
                        isConnectivityIssues = true;
                        sdkErrorStatusCode = httpStatusCode;
                        innerError = e;
                        statusText = "Aborted - HttpRequestException";
                    }
                }
                else if (e is TaskCanceledException taskCanceledException)
                {
                    // HttpClient reports its own Timeout expiry as TaskCanceledException, so both
                    // branches report 408 and never count it as a connectivity problem; only the
                    // status text differs.
                    isConnectivityIssues = false;
                    if (taskCanceledException.CancellationToken.IsCancellationRequested)
                    {
                        sdkErrorStatusCode = 408;
                        innerError = null;
                        statusText = "TimeOut - CancellationToken";
                    }
                    else
                    {
                        sdkErrorStatusCode = 408;
                        innerError = null;
                        statusText = "TimeOut";
                    }
                }
                else
                {
                    // Any other exception keeps httpStatusCode, which is still 0 at this point,
                    // and is not reported as a connectivity problem.
                    isConnectivityIssues = false;
                    sdkErrorStatusCode = httpStatusCode;
                    innerError = e;
                    statusText = "Error - Exception";
                }
 
                // The server request id is left empty here because no response headers are
                // available once the send has thrown.
                var sdkError = SdkError.FromHttpResponseMessage(sdkErrorStatusCode, uri.ToString(), httpRequestDescriptor.RequestMethod, httpRequestDescriptor.RequestContent, responseContent, responseContentType, retryAfter, statusText, httpRequestDescriptor.ResponseAcceptContentTypes, httpRequestDescriptor.ResponseAcceptHttpStatusCode, innerError, 0, rainbowCorrelationId, "");
                var sdkResult = new SdkResult<HttpResponseMessage>(sdkError);

                // For a connectivity problem, the main client tells the application it is
                // disconnected and passes the serialized exception text as the reason instead of
                // an SdkError.
                if (mainHttpClient && isConnectivityIssues)
                    await application.ConnectionStatusChangedForRestAsync(new ConnectionState("disconnected", "error", Util.SerializeException(e), 0, null));
                httpRequest.Dispose();
                return sdkResult;
            }
        }

        /// <summary>
        /// Adds the header groups from the application's API settings whose match rules fit this
        /// request. A group applies when any of its rules matches, and several groups can add
        /// headers to the same request.
        /// </summary>
        private void AddAdditionalHeadersBasedOnApiSettings(HttpRequestHeaders headers, string uri, string method)
        {
            if (application.apiSettings?.AdditionalHeaders?.Count > 0)
            {
                // The leading "/" is removed so that a path such as "/api/x" is compared as
                // "api/x" against rule URLs written without a slash.
                if (uri.StartsWith("/"))
                    uri = uri.Substring(1);

                foreach (var addHeader in application.apiSettings.AdditionalHeaders)
                {
                    var isMatch = false;
                    foreach (var match in addHeader.Match)
                    {
                        // Matching is by prefix, so a rule URL of "api/" covers every path under
                        // it.
                        if (uri.StartsWith(match.Url))
                        {
                            // "*" matches every method; otherwise the method string must be equal
                            // exactly, with the same case.
                            if ((match.Method == "*") || (match.Method == method))
                            {
                                isMatch = true;
                                break;
                            }
                        }
                    }

                    if (isMatch)
                    {
                        foreach (var header in addHeader.Headers)
                        {
                            headers.Add(header.Key, header.Value);
                        }
                    }
                }
            }
        }

        internal void ResetHttpClient()
        {
        }

        /// <summary>
        /// Logging is controlled by the application's restrictions. With LogRestRequest set, every
        /// request is logged at Debug level whatever its outcome. Otherwise only failed requests
        /// are logged, at Error level, when LogRestRequestOnError is set.
        /// </summary>
        private static void LogHttpRequest(Application rbApplication, ILogger log, SdkError sdkError, bool mainHttpClient)
        {
            if (rbApplication.Restrictions.LogRestRequest)
            {
                // log all messages
                log?.LogDebug($"REST Request{(mainHttpClient ? "" : " (on Secondary)")}:{sdkError}");
            }
            else if (sdkError.Type != SdkErrorType.NoError && rbApplication.Restrictions.LogRestRequestOnError)
            {
                // log only with error
                log?.LogError($"REST Request{(mainHttpClient ? "" : " (on Secondary)")}:{sdkError}");
            }
        }

        /// <summary>
        /// Reason texts passed to ConnectionState when the main client gets a rejected 401, 429 or
        /// 503 response.
        /// </summary>
        internal const string ERROR_HTTP_401 = "401 Unauthorized";
        internal const string ERROR_HTTP_429 = "429 TooManyRequests";
        internal const string ERROR_HTTP_503 = "503 ServiceUnavailable";

        /// <summary>
        /// In milliseconds, so 60000 is one minute; HttpRequestAsync writes it to
        /// ServicePointManager.DnsRefreshTimeout before each request when the value differs.
        /// </summary>
        internal const int DNS_REFRESH_TIMEOUT = 60000;
        internal const int CONNECTION_LEASE_TIMEOUT = 60000;

        #region Utils

        /// <summary>
        /// Tries the relative form first and falls back to treating uriString as absolute. It
        /// returns null instead of throwing when both fail, and HttpRequestAsync turns that null
        /// into INVALID_URI.
        /// </summary>
        private static Uri BuildUri(string baseUrl, string uriString)
        {
            Uri uri = null;
            try
            {
                // With an empty base URL, as on a secondary client, this step is skipped and
                // uriString must be absolute to succeed.
                if (!string.IsNullOrEmpty(baseUrl))
                    uri = new Uri(new Uri(baseUrl), uriString);
            }
            catch
            {
                // ignored
            }

            if (uri == null)
            {
                try
                {
                    // Reached when there is no base URL or when combining threw, for example
                    // because baseUrl was not a valid absolute URI.
                    uri = new Uri(uriString, UriKind.Absolute);
                }
                catch
                {
                    // ignored
                }
            }

            return uri;
        }

        /// <summary>
        /// Reads the Retry-After header in the delta-seconds form only. A missing header, or one
        /// given as a date, yields 0, because the exceptions raised on a null header are swallowed.
        /// </summary>
        private static long GetRetryAfter(HttpResponseMessage httpResponseMessage)
        {
            if (httpResponseMessage == null)
                return 0;

            try
            {
                if (httpResponseMessage.Headers.RetryAfter.Delta.HasValue)
                {
                    var ts = httpResponseMessage.Headers.RetryAfter.Delta.Value;
                    // Fractions are dropped, so a delay of 1.9 seconds returns 1.
                    return (long) ts.TotalSeconds;
                }
            }
            catch
            {
                // ignored
            }

            return 0;
        }

        /// <summary>
        /// Returns the bare media type without parameters, for example "application/json" for
        /// "application/json; charset=utf-8". It returns an empty string when there is no response,
        /// no Content-Type header, or the read throws.
        /// </summary>
        private static string GetContentType(HttpResponseMessage httpResponseMessage)
        {
            if (httpResponseMessage == null)
                return "";

            try
            {
                if (httpResponseMessage.Content.Headers.ContentType != null)
                    return httpResponseMessage.Content.Headers.ContentType.MediaType;
            }
            catch
            {
                // ignored
            }

            return "";
        }

        #endregion
    }
}
