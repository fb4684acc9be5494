/*
 * Helpers of Util tied to an Application: REST requests through Rainbow.HttpClient (text,
 * boolean, avatar image) and the raising of the services' events. A stacked event gathers the
 * items given during its delay and is raised once with their list; an unstacked event keeps only
 * the last value given for a key during its delay.
 */
using Microsoft.Extensions.Logging;
using Rainbow.Enums;
using Rainbow.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Rainbow
{
    public static partial class Util
    {
        private static readonly List<string> AVATAR_FORMATS = new List<string> { "jpeg", "jpg", "png" };

        private static HttpRequestDescriptor CreateRequest(string url, string method, string body, byte[] bodyAsByteArray, string contentType,
            Dictionary<string, object> queryParameters, bool interruptIfNoConnexion, Dictionary<string, string> headers, string acceptContentType, int acceptHttpStatusCode)
        {
            var httpRequestDescriptor = bodyAsByteArray == null
                ? new HttpRequestDescriptor(url, method, body, contentType)
                : HttpRequestDescriptor.BinaryRequest(url, method, bodyAsByteArray, contentType);
            httpRequestDescriptor.AddAcceptContentType(acceptContentType ?? contentType);
            httpRequestDescriptor.AddAcceptHttpStatusCode(acceptHttpStatusCode);
            httpRequestDescriptor.AddQueryParameters(queryParameters);
            httpRequestDescriptor.AddHeaders(headers);
            httpRequestDescriptor.CheckApplicationInitialization = interruptIfNoConnexion;
            return httpRequestDescriptor;
        }

        /// <summary>
        /// Sends a request and gives the response body. The response is expected in
        /// acceptContentType (contentType when null) with the status 200 or acceptHttpStatusCode.
        /// With interruptIfNoConnexion false, the request is sent even when the application is not
        /// connected (login steps).
        /// </summary>
        public static Task<SdkResult<string>> RestRequestAsync(HttpClient httpClient, string url, string method, string body = null, byte[] bodyAsByteArray = null,
            string contentType = HttpRequestDescriptor.MIME_TYPE_JSON, Dictionary<string, object> queryParameters = null, bool interruptIfNoConnexion = true,
            Dictionary<string, string> headers = null, string acceptContentType = null, int acceptHttpStatusCode = 200)
        {
            return httpClient.RequestAsStringAsync(CreateRequest(url, method, body, bodyAsByteArray, contentType, queryParameters, interruptIfNoConnexion, headers, acceptContentType, acceptHttpStatusCode));
        }

        /// <summary>
        /// As RestRequestAsync, giving true on success and the error otherwise.
        /// </summary>
        public static async Task<SdkResult<bool>> RestRequestAsBooleanAsync(HttpClient httpClient, string url, string method, string body = null, byte[] bodyAsByteArray = null,
            string contentType = HttpRequestDescriptor.MIME_TYPE_JSON, Dictionary<string, object> queryParameters = null, bool interruptIfNoConnexion = true,
            Dictionary<string, string> headers = null, string acceptContentType = null, int acceptHttpStatusCode = 200)
        {
            var sdkResult = await RestRequestAsync(httpClient, url, method, body, bodyAsByteArray, contentType, queryParameters, interruptIfNoConnexion, headers, acceptContentType, acceptHttpStatusCode).ConfigureAwait(false);
            return sdkResult.Success ? new SdkResult<bool>(true) : new SdkResult<bool>(sdkResult.Result);
        }

        /// <summary>
        /// As RestRequestAsync without waiting: the result goes to onSuccess or onError.
        /// </summary>
        public static void RestRequestAsString(HttpClient httpClient, string url, string method, Action<SdkResult<string>> onSuccess, Action<SdkResult<string>> onError,
            string body = null, byte[] bodyAsByteArray = null, string contentType = HttpRequestDescriptor.MIME_TYPE_JSON, Dictionary<string, object> queryParameters = null,
            bool interruptIfNoConnexion = true, Dictionary<string, string> headers = null, string acceptContentType = null, int acceptHttpStatusCode = 200)
        {
            Task.Run(async () =>
            {
                var sdkResult = await RestRequestAsync(httpClient, url, method, body, bodyAsByteArray, contentType, queryParameters, interruptIfNoConnexion, headers, acceptContentType, acceptHttpStatusCode).ConfigureAwait(false);
                if (sdkResult.Success)
                    onSuccess?.Invoke(sdkResult);
                else
                    onError?.Invoke(sdkResult);
            });
        }

        /// <summary>
        /// Gets an avatar image of the given size (pixels).
        /// </summary>
        public static Task<SdkResult<byte[]>> RestRequestGetAvatarAsync(HttpClient httpClient, string url, int size)
        {
            var httpRequestDescriptor = new HttpRequestDescriptor(url, "GET", null, null);
            httpRequestDescriptor.AddQueryParameter("size", size);
            httpRequestDescriptor.AddAcceptContentTypes(new List<string> { "image/jpeg", "image/png", "image/gif" });
            return httpClient.RequestAsByteArrayAsync(httpRequestDescriptor);
        }

        /// <summary>
        /// Sends an avatar image in the format "jpeg", "jpg" or "png"; any other format gives
        /// IMAGE_FORMAT_NOT_SUPPORTED (naming methodName) without a request.
        /// </summary>
        public static async Task<SdkResult<bool>> RestRequestPostAvatarAsync(HttpClient httpClient, string url, string methodName, byte[] data, string format)
        {
            format = format?.ToLowerInvariant();
            if (!AVATAR_FORMATS.Contains(format))
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.IMAGE_FORMAT_NOT_SUPPORTED, string.Join(", ", AVATAR_FORMATS), methodName));
            if (format == "jpg")
                format = "jpeg";
            return await RestRequestAsBooleanAsync(httpClient, url, "POST", null, data, "image/" + format, acceptContentType: HttpRequestDescriptor.MIME_TYPE_JSON).ConfigureAwait(false);
        }

        public static Task<SdkResult<bool>> RestRequestDeleteAvatarAsync(HttpClient httpClient, string url)
        {
            return RestRequestAsBooleanAsync(httpClient, url, "DELETE");
        }

        /// <summary>
        /// Calls each handler of the event that getEvent gives with the arguments; a handler that
        /// throws is logged and the others still run.
        /// </summary>
        public static void RaiseEvent(Func<Delegate> getEvent, Application application, params object[] args)
        {
            var handlers = getEvent()?.GetInvocationList();
            if (handlers == null)
                return;
            foreach (var handler in handlers)
            {
                try
                {
                    handler.DynamicInvoke(args);
                }
                catch (Exception e)
                {
                    LogFactory.CreateLogger("Util", application?.LoggerPrefix).LogWarning("[RaiseEvent] Exception in a handler of {Method}:[{Exception}]", handler.Method.Name, SerializeException(e.InnerException ?? e));
                }
            }
        }

        private static readonly Dictionary<(object, System.Reflection.MethodInfo, string), (CancelableDelay Delay, List<object> Items)> pendingEvents = new Dictionary<(object, System.Reflection.MethodInfo, string), (CancelableDelay, List<object>)>();

        /// <summary>
        /// Adds the item to those pending for the event (the key tells apart the values of one
        /// event); the first item starts the delay, at the end of which the event is raised with
        /// what the gather function makes of the pending items.
        /// </summary>
        private static void AddPendingEvent(Func<Delegate> getEvent, string key, int delayMs, object item, Func<List<object>, object> gather, Application application)
        {
            var pendingKey = (getEvent.Target, getEvent.Method, key);
            lock (pendingEvents)
            {
                if (pendingEvents.TryGetValue(pendingKey, out var pending))
                {
                    pending.Items.Add(item);
                    return;
                }
                var items = new List<object> { item };
                pendingEvents[pendingKey] = (CancelableDelay.StartAfter(delayMs, () =>
                {
                    lock (pendingEvents)
                    {
                        pendingEvents.Remove(pendingKey);
                    }
                    RaiseEvent(getEvent, application, gather(items));
                }), items);
            }
        }

        /// <summary>
        /// Gathers the items given during delayMs and raises the event once with their list
        /// (List of T).
        /// </summary>
        public static void RaiseStackableEvent<T>(Func<Delegate> getEvent, Application application, int delayMs, T item)
        {
            AddPendingEvent(getEvent, null, delayMs, item, items => items.Cast<T>().ToList(), application);
        }

        /// <summary>
        /// Raises the event delayMs after the first value given for the key, with the last value
        /// given for it by then.
        /// </summary>
        public static void RaiseUnstackableEvent<T>(Func<Delegate> getEvent, Application application, string key, int delayMs, T value)
        {
            AddPendingEvent(getEvent, key, delayMs, value, items => items[^1], application);
        }
    }
}
