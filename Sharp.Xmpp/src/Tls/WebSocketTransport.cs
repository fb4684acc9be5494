using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Sharp.Xmpp.Tls
{
    /// <summary>
    /// XMPP over WebSocket (RFC 7395): sub-protocol "xmpp", one complete XML element per text
    /// message. TLS comes with the wss scheme; the server certificate goes through the system's
    /// validation unless a callback is given.
    /// </summary>
    public sealed class WebSocketTransport : IDisposable
    {
        private readonly ClientWebSocket socket = new ClientWebSocket();
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);

        public WebSocketTransport(IWebProxy proxy, RemoteCertificateValidationCallback validate)
        {
            socket.Options.AddSubProtocol("xmpp");
            if (proxy != null)
                socket.Options.Proxy = proxy;
            if (validate != null)
                socket.Options.RemoteCertificateValidationCallback = validate;
        }

        /// <summary>
        /// How the server closed the WebSocket, once it did.
        /// </summary>
        public string CloseDescription => $"{socket.CloseStatus} {socket.CloseStatusDescription}".Trim();

        public Task ConnectAsync(Uri uri, CancellationToken cancellationToken)
        {
            return socket.ConnectAsync(uri, cancellationToken);
        }

        public async Task SendAsync(string frame)
        {
            var bytes = Encoding.UTF8.GetBytes(frame);
            await sendLock.WaitAsync();
            try
            {
                await socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                sendLock.Release();
            }
        }

        /// <summary>
        /// Reads the next message; null when the server closed the WebSocket.
        /// </summary>
        public Task<string> ReceiveAsync(CancellationToken cancellationToken)
        {
            return ReceiveTextAsync(socket, cancellationToken);
        }

        /// <summary>
        /// Reads the next text message of a WebSocket (client or server side); null when the peer
        /// closed it.
        /// </summary>
        public static async Task<string> ReceiveTextAsync(WebSocket socket, CancellationToken cancellationToken)
        {
            var buffer = new byte[8192];
            using var message = new MemoryStream();
            while (true)
            {
                var result = await socket.ReceiveAsync(buffer, cancellationToken);
                if (result.MessageType == WebSocketMessageType.Close)
                    return null;
                message.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                    return Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
            }
        }

        /// <summary>
        /// Sends the WebSocket close frame; the reading side sees the server's answer.
        /// </summary>
        public async Task CloseOutputAsync()
        {
            if (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseReceived)
            {
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(2));
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", timeout.Token);
            }
        }

        public void Dispose()
        {
            socket.Dispose();
        }
    }
}
