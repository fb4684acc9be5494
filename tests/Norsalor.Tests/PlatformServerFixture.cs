using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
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

        public async Task PushAsync(string user, string stanza)
        {
            (await Operator.PostAsJsonAsync($"{user}/stanzas", new { stanza })).EnsureSuccessStatusCode();
        }

        public Task<List<string>> SentAsync(string user) => Operator.GetFromJsonAsync<List<string>>($"{user}/sent");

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
