using System;
using System.Text;

namespace Sharp.Xmpp.Tools
{
    /// <summary>
    /// The SASL PLAIN mechanism (RFC 4616): authorization id (empty), user name and password,
    /// separated by NUL characters and sent in base64 over the TLS stream.
    /// </summary>
    public static class SaslPlain
    {
        public const string Mechanism = "PLAIN";

        public static string InitialResponse(string username, string password)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + username + "\0" + password));
        }
    }
}
