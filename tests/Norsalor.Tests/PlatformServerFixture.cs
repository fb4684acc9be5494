using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Norsalor.Stubs.PlatformServer;
using Xunit;

namespace Norsalor.Tests
{
    /// <summary>
    /// Starts the stand-in platform server once, on a free port, for the tests of the
    /// "PlatformServer" collection; Operator calls its operator routes.
    /// </summary>
    public sealed class PlatformServerFixture : IAsyncLifetime
    {
        public StandInServer Server { get; private set; }

        public HttpClient Operator { get; private set; }

        public async Task InitializeAsync()
        {
            Server = await StandInServer.StartAsync();
            Operator = new HttpClient { BaseAddress = new Uri($"https://{Server.Host}/operator/users/") };
        }

        public async Task DisposeAsync()
        {
            Operator.Dispose();
            await Server.DisposeAsync();
        }

        public UserEntry User(string id) => Server.Data.FindUser(id);

        /// <summary>
        /// A new temporary application folder.
        /// </summary>
        public static string NewFolder() => Path.Combine(Path.GetTempPath(), "norsalor-tests", Guid.NewGuid().ToString("N"));

        /// <summary>
        /// An SDK application of its own folder, pointed at the stand-in.
        /// </summary>
        public Rainbow.Application NewApplication()
        {
            var application = new Rainbow.Application(NewFolder());
            application.SetApplicationInfo("app-test-1", "app-secret-1");
            application.SetHostInfo(Server.Host);
            return application;
        }

        public static async Task WaitForAsync(Func<Task<bool>> condition)
        {
            for (var i = 0; i < 300 && !await condition(); i++)
                await Task.Delay(50);
            Assert.True(await condition());
        }

        public static Task WaitForAsync(Func<bool> condition) => WaitForAsync(() => Task.FromResult(condition()));

        public async Task PushAsync(string user, string stanza)
        {
            (await Operator.PostAsJsonAsync($"{user}/stanzas", new { stanza })).EnsureSuccessStatusCode();
        }

        public Task<List<string>> SentAsync(string user) => Operator.GetFromJsonAsync<List<string>>($"{user}/sent");

        /// <summary>
        /// The CAP acknowledgement the user's client sent for the alert, once it has come.
        /// </summary>
        public async Task<XElement> AckAsync(string user, string identifier)
        {
            XNamespace cap = "urn:oasis:names:tc:emergency:cap:1.2";
            XElement ack = null;
            await WaitForAsync(async () => (ack = (await SentAsync(user)).Select(XElement.Parse).Select(s => s.Element(cap + "alert"))
                .FirstOrDefault(a => a?.Element(cap + "references")?.Value.Contains(identifier) == true)) != null);
            return ack;
        }

        public async Task CutAsync(string user)
        {
            (await Operator.PostAsync($"{user}/cut", null)).EnsureSuccessStatusCode();
        }
    }

    [CollectionDefinition("PlatformServer")]
    public class PlatformServerCollection : ICollectionFixture<PlatformServerFixture>
    {
    }
}
