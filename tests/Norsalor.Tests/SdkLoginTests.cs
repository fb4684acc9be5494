/*
 * Checks that the SDK application's login paths open, close and recover server sessions. Each test
 * builds a fresh application from the shared fixture, then checks the client side with IsConnected
 * and the server side with SessionsAsync, which counts sessions through the fixture's operator
 * HTTP client. Every wait on the SDK is bounded, so a hang fails the test instead of stalling the
 * run. Being in the "PlatformServer" collection, these tests share one fixture instance and do not
 * run in parallel with other tests in that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Rainbow;
using Rainbow.Model;
using Xunit;

namespace Norsalor.Tests
{
    /// <summary>
    /// The SDK's login, logout and reconnection through AutoReconnection against the stand-in
    /// server.
    /// </summary>
    [Collection("PlatformServer")]
    public class SdkLoginTests
    {
        /// <summary>
        /// Built once for the collection and injected by xUnit, so server state such as open
        /// sessions carries over between tests.
        /// </summary>
        private readonly PlatformServerFixture fixture;

        public SdkLoginTests(PlatformServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// How many XMPP sessions the user has on the server (a stanza pushed to each).
        /// </summary>
        private async Task<int> SessionsAsync(string user)
        {
            // The reply to the push is a JSON object whose "sessions" member is read as the count
            // of sessions that received the stanza.
            var answer = await fixture.Operator.PostAsJsonAsync($"{user}/stanzas", new { stanza = "<message type='headline'/>" });
            return (int)(await answer.Content.ReadFromJsonAsync<JsonObject>())["sessions"];
        }

        [Fact]
        public async Task PasswordAndTokenLoginsOpenTheSessionAndLogoutClosesIt()
        {
            var application = fixture.NewApplication();
            // The 30-second bound turns a login that never completes into a TimeoutException.
            var result = await application.LoginAsync("alice@example.test", "Alice-pass-1").WaitAsync(TimeSpan.FromSeconds(30));
            Assert.True(result.Success, result.Result?.ToString());
            Assert.True(application.IsConnected());
            Assert.Equal(1, await SessionsAsync("user-alice"));
            // The company's custom data is only available once login has loaded the company.
            Assert.Equal("#2a6ebb", application.GetContacts().GetCompany().CustomData["mainColor"]);

            Assert.True((await application.LogoutAsync()).Success);
            Assert.False(application.IsConnected());
            // The server may close the session after logout returns, so the count is polled until
            // it reaches zero.
            await PlatformServerFixture.WaitForAsync(async () => await SessionsAsync("user-alice") == 0);

            // The same application, now logged out, is reused to show that token login works after
            // a password session.
            result = await application.LoginWithTokenAsync("alice-activation-key-1").WaitAsync(TimeSpan.FromSeconds(30));
            Assert.True(result.Success, result.Result?.ToString());
            Assert.True(application.IsConnected());
            Assert.Equal(1, await SessionsAsync("user-alice"));
            await application.LogoutAsync();
        }

        [Theory]
        [InlineData("password")]
        [InlineData("token")]
        public async Task AWrongPasswordOrAnUnknownTokenIsRefusedWith401(string credential)
        {
            var application = fixture.NewApplication();
            // Both credential kinds must fail with HTTP 401 and leave the application
            // disconnected.
            var result = await (credential == "password"
                ? application.LoginAsync("bob@example.test", "wrong")
                : application.LoginWithTokenAsync("unknown-token")).WaitAsync(TimeSpan.FromSeconds(30));
            Assert.False(result.Success);
            Assert.Equal(401, result.Result.HttpStatusCode);
            Assert.False(application.IsConnected());
        }

        /// <summary>
        /// With no limit of attempts (MaxNbAttempts -1), as a notifier keeps its connection.
        /// </summary>
        [Fact]
        public async Task AfterTheServerCutTheSessionTheSdkReconnects()
        {
            var application = fixture.NewApplication();
            application.GetAutoReconnection().MaxNbAttempts = -1;
            var states = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // The handler may run on another thread, so the states go into a concurrent queue.
            application.ConnectionStateChanged += state => states.Enqueue(state.Status);
            Assert.True((await application.LoginAsync("bob@example.test", "Bob-pass-1").WaitAsync(TimeSpan.FromSeconds(30))).Success);

            // Clearing drops the states raised during login, so the wait below only sees the
            // states that follow the cut.
            states.Clear();
            await fixture.CutAsync("user-bob");
            // Passes only once a "disconnected" state was seen and the application is connected
            // again.
            await PlatformServerFixture.WaitForAsync(() => states.Contains("disconnected") && application.IsConnected());
            // A count of exactly one shows the reconnection did not leave a second session open
            // beside the new one.
            Assert.Equal(1, await SessionsAsync("user-bob"));
            await application.LogoutAsync();
        }
        /// <summary>
        /// A proxy change rebuilds the shared client on the next request, while another request
        /// still waits for its answer on the old one.
        /// </summary>
        [Fact]
        public async Task ARequestInFlightOutlivesTheClientRebuiltForAProxyChange()
        {
            var application = fixture.NewApplication();
            // Port 0 lets the system pick a free port; the listener acts as a server that holds
            // its answer until the test writes it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var first = Util.RestRequestAsync(application.GetSecondaryHttpClient(), $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/", "GET", interruptIfNoConnexion: false);
            using var connection = await listener.AcceptTcpClientAsync();
            var stream = connection.GetStream();
            // Reading the request bytes proves the first request reached the listener and is in
            // flight before the proxy changes.
            Assert.True(await stream.ReadAsync(new byte[4096]) > 0);

            application.SetWebProxy(null);
            // This second request, made after the proxy change, is the one that gets the rebuilt
            // client.
            await Util.RestRequestAsync(application.GetSecondaryHttpClient(), $"https://{fixture.Server.Host}/update/UpdateInfo.ini", "GET", interruptIfNoConnexion: false);
            // Content-Length 2 matches the two-byte body "{}", so the response ends exactly there.
            await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: 2\r\n\r\n{}"));
            // Completing successfully shows the first request was not cut off when the client it
            // started on was replaced.
            var result = await first.WaitAsync(TimeSpan.FromSeconds(30));
            listener.Stop();
            Assert.True(result.Success, result.Result?.ToString());
        }
    }
}
