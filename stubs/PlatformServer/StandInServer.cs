// Stand-in of the platform server (DESIGN.md section 5): starts it on 127.0.0.1 over https/wss
// with the self-signed certificate for localhost that make-cert.sh makes.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Norsalor.Stubs.PlatformServer
{
    public sealed class StandInServer : IAsyncDisposable
    {
        /// <summary>
        /// The folder of the stand-in's sources: data.json, and certs/ made by make-cert.sh.
        /// </summary>
        public static readonly string Directory = typeof(StandInServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .First(a => a.Key == "StandInDirectory").Value;

        private readonly WebApplication app;

        public int Port { get; }

        /// <summary>
        /// localhost:PORT, the host the clients use.
        /// </summary>
        public string Host => "localhost:" + Port;

        public PlatformData Data { get; }

        public XmppHub Xmpp { get; }

        private StandInServer(WebApplication app, int port, PlatformData data, XmppHub xmpp)
        {
            this.app = app;
            Port = port;
            Data = data;
            Xmpp = xmpp;
        }

        /// <summary>
        /// Starts the server on the port (0: a free one, see Port), with the data file (default:
        /// data.json of the stand-in's folder).
        /// </summary>
        public static async Task<StandInServer> StartAsync(int port = 0, string dataFile = null)
        {
            var certificate = Path.Combine(Directory, "certs", "localhost.crt");
            if (!File.Exists(certificate))
                throw new FileNotFoundException("No certificate: run stubs/PlatformServer/make-cert.sh first", certificate);
            var data = PlatformData.Load(dataFile ?? Path.Combine(Directory, "data.json"));
            var xmpp = new XmppHub(data);

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port,
                listen => listen.UseHttps(X509Certificate2.CreateFromPemFile(certificate, Path.ChangeExtension(certificate, ".key")))));
            var app = builder.Build();

            app.UseWebSockets();
            // Xmpp.cs asks for //websocket: one or two slashes lead here.
            app.Use(async (context, next) =>
            {
                if (context.Request.Path.Value?.Trim('/') != "websocket")
                {
                    await next();
                    return;
                }
                if (!context.WebSockets.IsWebSocketRequest)
                {
                    context.Response.StatusCode = StatusCodes.Status400BadRequest;
                    return;
                }
                var subProtocol = context.WebSockets.WebSocketRequestedProtocols.Contains("xmpp") ? "xmpp" : null;
                using var socket = await context.WebSockets.AcceptWebSocketAsync(subProtocol);
                await new XmppSession(xmpp, context, socket).RunAsync();
            });
            RestRoutes.Map(app, data);
            OperatorRoutes.Map(app, data, xmpp);
            FileRoutes.Map(app);

            await app.StartAsync();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return new StandInServer(app, new Uri(address).Port, data, xmpp);
        }

        public Task WaitForShutdownAsync()
        {
            return app.WaitForShutdownAsync();
        }

        public async ValueTask DisposeAsync()
        {
            await app.StopAsync();
            await app.DisposeAsync();
        }
    }
}
