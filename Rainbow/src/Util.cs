/*
 * Helpers shared by the SDK that are tied to no service: exception and log texts (the "Log..."
 * helpers mask personal data: they keep the first and last characters and the length), jids,
 * CDATA, HTTP status and content-type checks, links, random numbers, event raising.
 * The REST and application-event helpers are in Util.Application.cs.
 */
using Rainbow.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Rainbow
{
    public static partial class Util
    {
        public static string CR => System.Environment.NewLine;

        /// <summary>
        /// Starts a new element (line) of a log text.
        /// </summary>
        public static string LogElementSeparator() => CR;

        /// <summary>
        /// Indents each line after the first one by a tab.
        /// </summary>
        public static string AddTabOnEachLogLine(string text)
        {
            return text?.Replace(CR, CR + "\t");
        }

        /// <summary>
        /// Type, message and stack trace of the exception, then of each inner exception.
        /// </summary>
        public static string SerializeException(this Exception exception)
        {
            if (exception == null)
                return "";
            var sb = new StringBuilder();
            for (var e = exception; e != null; e = e.InnerException)
            {
                if (e != exception)
                    sb.Append(CR).Append("InnerException:").Append(CR);
                sb.Append('[').Append(e.GetType().FullName).Append("] ").Append(e.Message);
                if (!string.IsNullOrEmpty(e.StackTrace))
                    sb.Append(CR).Append(e.StackTrace);
            }
            return sb.ToString();
        }

        public static void Raise<T>(EventHandler<T> handler, object sender, T args)
        {
            handler?.Invoke(sender, args);
        }

        /// <summary>
        /// Inserts the item before the first one that the comparer puts after it, so a sorted list
        /// stays sorted.
        /// </summary>
        public static void InsertSorted<T>(this List<T> list, T item, IComparer<T> comparer)
        {
            int index = list.FindIndex(element => comparer.Compare(element, item) > 0);
            list.Insert(index < 0 ? list.Count : index, item);
        }

        /// <summary>
        /// Inserts the item before the first one that sorts after it (their own order).
        /// </summary>
        public static void InsertSorted<T>(this List<T> list, T item) where T : IComparable<T>
        {
            InsertSorted(list, item, Comparer<T>.Default);
        }

        /// <summary>
        /// The value of the key, read under the dictionary's lock; default for a null or unknown
        /// key.
        /// </summary>
        public static TValue GetLockedValue<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TKey key)
        {
            lock (dictionary)
                return key != null && dictionary.TryGetValue(key, out TValue value) ? value : default;
        }

        public static string GetGUID() => Guid.NewGuid().ToString();

        public static int RandomNext(int maxValue) => Random.Shared.Next(Math.Max(0, maxValue));

        public static int RandomNext(int minValue, int maxValue) => Random.Shared.Next(minValue, Math.Max(minValue, maxValue));

        /// <summary>
        /// The jid without its resource: "node@domain/resource" gives "node@domain".
        /// </summary>
        public static string GetBasicNodeJid(string jid)
        {
            if (string.IsNullOrEmpty(jid))
                return jid;
            int index = jid.IndexOf('/');
            return index < 0 ? jid : jid.Substring(0, index);
        }

        /// <summary>
        /// The node of a jid: "node@domain/resource" gives "node".
        /// </summary>
        public static string GetJidNode(string jid)
        {
            jid = GetBasicNodeJid(jid);
            if (string.IsNullOrEmpty(jid))
                return jid;
            int index = jid.IndexOf('@');
            return index < 0 ? jid : jid.Substring(0, index);
        }

        /// <summary>
        /// The presence level of an XMPP availability: "online", "away", "chat", "dnd", "xa", and
        /// "unavailable" for an offline (unavailable) presence.
        /// </summary>
        public static string AvailabilityToString(Sharp.Xmpp.Im.Availability availability)
        {
            return availability == Sharp.Xmpp.Im.Availability.Offline ? "unavailable" : availability.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// The presence as a log text at the level of details ("small", "medium", "full").
        /// </summary>
        public static string SerializePresence(Model.Presence presence, string details)
        {
            return presence?.ToLogString(details) ?? "null";
        }

        /// <summary>
        /// Masks a text for the log: "Johnson" gives "J*****n", a text of one or two characters
        /// only stars.
        /// </summary>
        public static string LogString(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            if (text.Length <= 2)
                return new string('*', text.Length);
            return text[0] + new string('*', text.Length - 2) + text[^1];
        }

        /// <summary>
        /// Masks a phone number for the log, keeping its last two digits: "+33612345678" gives
        /// "**********78".
        /// </summary>
        public static string LogPhoneNumber(string phoneNumber)
        {
            if (string.IsNullOrEmpty(phoneNumber) || phoneNumber.Length <= 2)
                return LogString(phoneNumber);
            return new string('*', phoneNumber.Length - 2) + phoneNumber[^2..];
        }

        /// <summary>
        /// Masks a dotted name (file name, email) for the log, part by part, keeping the last part
        /// (extension, top-level domain): "report.pdf" gives "r****t.pdf".
        /// </summary>
        public static string LogDotString(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            int index = text.LastIndexOf('.');
            if (index < 0)
                return LogString(text);
            return string.Join(".", text.Substring(0, index).Split('.').Select(LogString)) + text.Substring(index);
        }

        public static string ToStringInternal(bool asLog, string text) => asLog ? LogString(text) : text;

        public static string ToPhoneNumberInternal(bool asLog, string phoneNumber) => asLog ? LogPhoneNumber(phoneNumber) : phoneNumber;

        /// <summary>
        /// For the log, "john.doe@example.com" gives "j**n.d*e@e*****e.com".
        /// </summary>
        public static string ToEmailInternal(bool asLog, string email)
        {
            if (!asLog || string.IsNullOrEmpty(email))
                return email;
            int index = email.IndexOf('@');
            if (index < 0)
                return LogDotString(email);
            return string.Join(".", email.Substring(0, index).Split('.').Select(LogString)) + "@" + LogDotString(email.Substring(index + 1));
        }

        public static string StringWithCDATA(string text)
        {
            if (text == null || text.StartsWith("<![CDATA["))
                return text;
            return "<![CDATA[" + text + "]]>";
        }

        public static string StringWithoutCDATA(string text)
        {
            if (text != null && text.StartsWith("<![CDATA[") && text.EndsWith("]]>"))
                return text.Substring(9, text.Length - 12);
            return text;
        }

        /// <summary>
        /// 200 is always accepted; the other codes only when listed.
        /// </summary>
        public static bool IsValidHttpStatusCode(int httpStatusCode, List<int> acceptedHttpStatusCodes)
        {
            return httpStatusCode == 200 || (acceptedHttpStatusCodes?.Contains(httpStatusCode) ?? false);
        }

        /// <summary>
        /// The name of an HTTP status code ("NotFound" for 404), or "" for an unknown code.
        /// </summary>
        public static string HttpStatusCodeToString(int httpStatusCode)
        {
            return Enum.IsDefined(typeof(HttpStatusCode), httpStatusCode) ? ((HttpStatusCode)httpStatusCode).ToString() : "";
        }

        /// <summary>
        /// True when no content type is expected, when the response has none (no body), or when it
        /// is one of the accepted ones (case ignored).
        /// </summary>
        public static bool IsValidContentType(List<string> acceptedContentTypes, string contentType)
        {
            if (acceptedContentTypes == null || acceptedContentTypes.Count == 0 || string.IsNullOrWhiteSpace(contentType))
                return true;
            return acceptedContentTypes.Any(accepted => string.Equals(accepted, contentType, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The host a bubble link points to: "https://web.example.com/invite/abc" gives
        /// "web.example.com"; null for an invalid link.
        /// </summary>
        public static string GetDomainNameFromBubbleLink(string bubbleLink)
        {
            return Uri.TryCreate(bubbleLink, UriKind.Absolute, out Uri uri) ? uri.Host : null;
        }

        /// <summary>
        /// The open-invite id of a bubble link (its last path segment); null for an invalid link.
        /// </summary>
        public static string GetOpenInviteIdFromBubbleLink(string bubbleLink)
        {
            return Uri.TryCreate(bubbleLink, UriKind.Absolute, out Uri uri) ? LastPathSegment(uri.AbsolutePath) : null;
        }

        /// <summary>
        /// The file id of a file-server URL (its last path segment).
        /// </summary>
        public static string GetFileIdFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return url;
            return LastPathSegment(Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? uri.AbsolutePath : url);
        }

        private static string LastPathSegment(string path)
        {
            var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            return segments.Length == 0 ? null : segments[^1];
        }

        public static string FirstLetterToLowerCase(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return char.ToLowerInvariant(text[0]) + text.Substring(1);
        }

        public static bool MediasWithSharing(int medias) => (medias & (int)JingleMedias.SHARING) != 0;

        public static bool MediasWithVideo(int medias) => (medias & (int)JingleMedias.VIDEO) != 0;

        /// <summary>
        /// The urgency as the server writes it; null for the standard one.
        /// </summary>
        public static string ToFriendlyString(MessageUrgencyType urgency)
        {
            return urgency switch
            {
                MessageUrgencyType.Low => "low",
                MessageUrgencyType.Middle => "middle",
                MessageUrgencyType.High => "high",
                _ => null,
            };
        }

        /// <summary>
        /// No cipher is shipped: gives an empty string.
        /// </summary>
        public static string Encrypt(string text) => "";

        /// <summary>
        /// No cipher is shipped: gives an empty string.
        /// </summary>
        public static string Decrypt(string text) => "";
    }
}
