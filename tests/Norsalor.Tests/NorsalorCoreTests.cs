/*
 * Exercises NorsalorCore without the macOS front: login with and without a setup key, company
 * colour and logos, alerts with answers, closing and expiry, reconnection after a cut, and the
 * update download. SetUp prepares a new application folder and an ini pointing at the test server
 * before each Initialize. CoreEvents records the core's event names so tests can wait for them.
 * Alerts are pushed, and acknowledgements read back, through the fixture's operator routes;
 * MacFrontTests reuses PushAlertAsync and AckNoteAsync. Tests that log in end with LogoutAsync.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Xml.Linq;
using Norsalor.Common;
using Xunit;

namespace Norsalor.Tests
{
    /// <summary>
    /// The notifier's core against the stand-in, as the start uses it after the application-key
    /// check (with the test application's id and secret).
    /// </summary>
    [Collection("PlatformServer")]
    public class NorsalorCoreTests
    {
        /// <summary>
        /// The activation key of the user-alice account on the test server; a wrong or blank key
        /// gets "Invalid activation key." instead.
        /// </summary>
        public const string ActivationKey = "alice-activation-key-1";
        /// <summary>
        /// The CAP 1.2 namespace; acknowledgement notes are read from its note element.
        /// </summary>
        private static readonly XNamespace Cap = "urn:oasis:names:tc:emergency:cap:1.2";
        private readonly PlatformServerFixture fixture;
        /// <summary>
        /// The same singleton as everywhere else, so every test here drives one core whose
        /// subscribers and models persist between tests.
        /// </summary>
        private NorsalorCore core = NorsalorCore.Instance;

        public NorsalorCoreTests(PlatformServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// The names of the core's events, in the order they are raised, while it is not disposed.
        /// </summary>
        public sealed class CoreEvents : IDisposable
        {
            /// <summary>
            /// A concurrent queue lets handlers enqueue from whatever thread raises an event while
            /// the test thread counts.
            /// </summary>
            public readonly ConcurrentQueue<string> Raised = new ConcurrentQueue<string>();
            private readonly NorsalorCore core = NorsalorCore.Instance;

            /// <summary>
            /// Subscribes to all seven events, so only events raised between construction and
            /// Dispose are recorded.
            /// </summary>
            public CoreEvents()
            {
                core.DisplayLoginForm += DisplayLoginForm;
                core.NorsalorUserLoggued += NorsalorUserLoggued;
                core.NorsalorUserUnloggued += NorsalorUserUnloggued;
                core.DisplayUpdateWindow += DisplayUpdateWindow;
                core.HideUpdateWindow += HideUpdateWindow;
                core.AlertReceived += AlertReceived;
                core.AlertExpired += AlertExpired;
            }

            private void DisplayLoginForm(object sender, EventArgs e) => Raised.Enqueue(nameof(DisplayLoginForm));
            private void NorsalorUserLoggued(object sender, EventArgs e) => Raised.Enqueue(nameof(NorsalorUserLoggued));
            private void NorsalorUserUnloggued(object sender, EventArgs e) => Raised.Enqueue(nameof(NorsalorUserUnloggued));
            private void DisplayUpdateWindow(object sender, EventArgs e) => Raised.Enqueue(nameof(DisplayUpdateWindow));
            private void HideUpdateWindow(object sender, EventArgs e) => Raised.Enqueue(nameof(HideUpdateWindow));
            private void AlertReceived(object sender, EventArgs e) => Raised.Enqueue(nameof(AlertReceived));
            private void AlertExpired(object sender, EventArgs e) => Raised.Enqueue(nameof(AlertExpired));

            public int Count(string name) => Raised.Count(r => r == name);

            /// <summary>
            /// The wait succeeds at count or more, so it returns at once if enough events are
            /// already recorded.
            /// </summary>
            public Task WaitForAsync(string name, int count = 1) => PlatformServerFixture.WaitForAsync(() => Count(name) >= count);

            /// <summary>
            /// Unsubscribing matters because the core outlives each test; a leftover handler would
            /// keep filling a queue nobody reads.
            /// </summary>
            public void Dispose()
            {
                core.DisplayLoginForm -= DisplayLoginForm;
                core.NorsalorUserLoggued -= NorsalorUserLoggued;
                core.NorsalorUserUnloggued -= NorsalorUserUnloggued;
                core.DisplayUpdateWindow -= DisplayUpdateWindow;
                core.HideUpdateWindow -= HideUpdateWindow;
                core.AlertReceived -= AlertReceived;
                core.AlertExpired -= AlertExpired;
            }
        }

        /// <summary>
        /// Sets the core up as the start does, in a new application folder whose ini points at the
        /// stand-in and holds the given [Norsalor] settings; then the setup key, if any.
        /// </summary>
        public static Rainbow.Application SetUp(PlatformServerFixture fixture, string setupKey, params (string Key, string Value)[] settings)
        {
            // A new folder per call keeps each test's ini, stored key and downloaded logos apart.
            var application = NorsalorCore.Instance.SetApplicationFolderPath(PlatformServerFixture.NewFolder());
            var ini = application.GetIniFileParser();
            // Domain in the Debug section points the core at the test server's host.
            ini.WriteValue("Domain", "Debug", fixture.Server.Host);
            foreach (var (key, value) in settings)
                ini.WriteValue(key, "Norsalor", value);
            // Written to disk before the caller runs Initialize.
            ini.Save();
            NorsalorCore.Instance.SetRainbowApplicationInfo("app-test-1", "app-secret-1");
            // A null setup key leaves the core asking through DisplayLoginForm; a key logs in at
            // start without the form, as the tests below show.
            NorsalorCore.Instance.SetSetupInfo(setupKey, false);
            // Set only when no check is present yet. It accepts data longer than 8 bytes whose
            // bytes 1 to 3 are the letters P, N and G, as in the PNG signature.
            NorsalorCore.Instance.IsValidImage ??= bytes => bytes.Length > 8 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
            return application;
        }

        /// <summary>
        /// Pushes a CAP alert to alice through the stand-in; answers the alert's message id.
        /// </summary>
        public static async Task<string> PushAlertAsync(PlatformServerFixture fixture, object alert)
        {
            // Posts the anonymous object as JSON to the operator route of the user-alice account;
            // the answer carries the id of the message sent to the client.
            var answer = await fixture.Operator.PostAsJsonAsync("user-alice/alerts", alert);
            return (string)(await answer.Content.ReadFromJsonAsync<JsonObject>())["id"];
        }

        /// <summary>
        /// The note of the acknowledgement alice's client sent for the alert of that identifier.
        /// </summary>
        public static async Task<string> AckNoteAsync(PlatformServerFixture fixture, string identifier)
        {
            // Waits through AckAsync for the acknowledgement whose references contain the
            // identifier and answers its note text, such as help, CLOSED or EXPIRED.
            return (await fixture.AckAsync("user-alice", identifier)).Element(Cap + "note").Value;
        }

        [Fact]
        public async Task AKeylessStartAsksForTheKeyAWrongKeyGivesTheErrorAndAGoodKeyLogsIn()
        {
            using var events = new CoreEvents();
            var application = SetUp(fixture, null);
            // With no setup key, Initialize raises only DisplayLoginForm.
            core.Initialize("1.0.0.0");
            Assert.Equal(new[] { "DisplayLoginForm" }, events.Raised);
            Assert.False(core.UserPreviouslyConnected());

            // Each refused key raises DisplayLoginForm again, so that event's count marks the end
            // of each attempt.
            core.SetLoginFormNorsalorActivationKey("wrong-key");
            await events.WaitForAsync("DisplayLoginForm", 2);
            Assert.Equal("Invalid activation key.", core.GetLoginFormErrorMessage());

            // A key of spaces, which the SDK refuses before any request, is invalid as well.
            core.SetLoginFormNorsalorActivationKey("   ");
            await events.WaitForAsync("DisplayLoginForm", 3);
            Assert.Equal("Invalid activation key.", core.GetLoginFormErrorMessage());

            core.SetLoginFormNorsalorActivationKey(ActivationKey);
            await events.WaitForAsync("NorsalorUserLoggued");
            Assert.Equal("", core.GetLoginFormErrorMessage());
            Assert.True(core.UserPreviouslyConnected());
            // The good key is stored under ActivationKey in the Norsalor section of the
            // application's ini.
            Assert.Equal(ActivationKey, application.GetIniFileParser().GetValue("ActivationKey", "Norsalor"));
            // Logging out keeps the shared core from being logged in when the next test starts.
            await application.LogoutAsync();
        }

        [Fact]
        public async Task ASetupKeyLogsInAtStartWithTheCompanyColourAndItsValidLogosOnly()
        {
            using var events = new CoreEvents();
            var application = SetUp(fixture, ActivationKey);
            core.Initialize("1.0.0.0");
            await events.WaitForAsync("NorsalorUserLoggued");
            // The setup key alone logs in, and no login form is raised.
            Assert.Equal(0, events.Count("DisplayLoginForm"));

            Assert.Equal("#2a6ebb", core.GetCompanyMainColor());
            // The company colour is also copied into the alert model.
            Assert.Equal("#2a6ebb", core.GetAlertModel().MainColor);
            var logo = File.ReadAllBytes(Path.Combine(StandInDirectory, "static", "company-logo.png"));
            Assert.Equal(logo, File.ReadAllBytes(core.GetCompanyMainLogoPath()));
            Assert.Equal(logo, File.ReadAllBytes(core.GetCompanyMediumLogoPath()));
            // There is no small logo path; the test name says only valid logos are kept.
            Assert.Null(core.GetCompanySmallLogoPath());
            await application.LogoutAsync();
        }

        private static string StandInDirectory => Norsalor.Stubs.PlatformServer.StandInServer.Directory;

        [Fact]
        public async Task AnAlertFillsTheModelAndTheHistoryAndItsAnswerOrCloseReachesTheServer()
        {
            using var events = new CoreEvents();
            var application = SetUp(fixture, ActivationKey);
            core.Initialize("1.0.0.0");
            await events.WaitForAsync("NorsalorUserLoggued");
            // The history is counted first, because the shared core's history may already hold
            // alerts from earlier tests.
            int history = core.GetHistoryModel().Alerts.Count;

            // The description is sent base64-encoded, with descriptionMimeType saying so; the
            // model is expected to hold it decoded.
            await PushAlertAsync(fixture, new { headline = "Evacuate", description = "PHA+Tm93PC9wPg==", descriptionMimeType = "application/base64", instruction = "ok:I am safe\nhelp:I need help" });
            await events.WaitForAsync("AlertReceived");
            var model = core.GetAlertModel();
            Assert.Equal(("Evacuate", "<p>Now</p>"), (model.AlertTitle, model.AlertHtmlBody));
            // The model has four answer slots, and those without an instruction line have a null
            // id and text.
            Assert.Equal(new[] { ("ok", "I am safe"), ("help", "I need help"), (null, null), (null, null) }, model.Answers.Select(a => (a.Id, a.Text)));
            Assert.Equal(history + 1, core.GetHistoryModel().Alerts.Count);
            var entry = core.GetHistoryModel().Alerts.Last();
            // A new history entry keeps ClosedDate at DateTime.MinValue until its alert is
            // answered or closed.
            Assert.Equal(("Evacuate", DateTime.MinValue), (entry.AlertTitle, entry.ClosedDate));

            // Answering sends an acknowledgement whose note is the answer id and stamps the entry
            // fetched above, which is the object the history holds.
            core.AlertMessageAnswered(model.MessageAlert, "help");
            Assert.Equal("help", await AckNoteAsync(fixture, model.AlertIdentifier));
            Assert.NotEqual(DateTime.MinValue, entry.ClosedDate);

            await PushAlertAsync(fixture, new { headline = "Test", description = "<p>Test</p>" });
            await events.WaitForAsync("AlertReceived", 2);
            // The second alert refills the same model object, so the variable model shows its
            // content.
            Assert.Equal("<p>Test</p>", model.AlertHtmlBody);
            Assert.All(model.Answers, a => Assert.Null(a.Id));
            // Closing with false is acknowledged with the note CLOSED and stamps the newest
            // history entry.
            core.AlertMessageClosed(model.MessageAlert, false);
            Assert.Equal("CLOSED", await AckNoteAsync(fixture, model.AlertIdentifier));
            Assert.NotEqual(DateTime.MinValue, core.GetHistoryModel().Alerts.Last().ClosedDate);
            await application.LogoutAsync();
        }

        [Fact]
        public async Task AnAlertWhoseExpiryPassesWhileShownRaisesAlertExpired()
        {
            using var events = new CoreEvents();
            var application = SetUp(fixture, ActivationKey);
            core.Initialize("1.0.0.0");
            await events.WaitForAsync("NorsalorUserLoggued");

            // The expiry is two seconds ahead in UTC. AlertReceived comes first with no
            // AlertExpired yet, and AlertExpired then follows without any call from the test.
            await PushAlertAsync(fixture, new { headline = "Short", description = "<p>Short</p>", expires = DateTime.UtcNow.AddSeconds(2) });
            await events.WaitForAsync("AlertReceived");
            Assert.Equal(0, events.Count("AlertExpired"));
            await events.WaitForAsync("AlertExpired");
            await application.LogoutAsync();
        }

        [Fact]
        public async Task ACutConnectionRaisesUnlogguedThenTheReconnectionLoggued()
        {
            using var events = new CoreEvents();
            var application = SetUp(fixture, ActivationKey);
            core.Initialize("1.0.0.0");
            await events.WaitForAsync("NorsalorUserLoggued");

            // After the server cuts the connection, the core raises NorsalorUserUnloggued and then
            // logs in again by itself; the full order of the three events is asserted.
            await fixture.CutAsync("user-alice");
            await events.WaitForAsync("NorsalorUserLoggued", 2);
            Assert.Equal(new[] { "NorsalorUserLoggued", "NorsalorUserUnloggued", "NorsalorUserLoggued" }, events.Raised);
            await application.LogoutAsync();
        }

        /// <summary>
        /// The empty query expects the update offered; the md5 query gives a checksum the download
        /// does not match, so it expects no offer.
        /// </summary>
        [Theory]
        [InlineData("", true)]
        [InlineData("?md5=00000000000000000000000000000000", false)]
        public async Task ANewerVersionIsDownloadedAndOfferedOnlyWhenItsChecksumMatches(string query, bool offered)
        {
            using var events = new CoreEvents();
            // With no setup key, the update check still runs while the core waits at the login
            // form, and both first-check delays at 0 start it at once.
            SetUp(fixture, null, ("UpdateURL", $"https://{fixture.Server.Host}/update/UpdateInfo.ini{query}"),
                ("MinDelayFirstUpdateCheckInMinutes", "0"), ("MaxDelayFirstUpdateCheckInMinutes", "0"));
            core.Initialize("1.0.0.0");

            // Waits for either final status; only SUCCESSFUL counts as an offer.
            await PlatformServerFixture.WaitForAsync(() => NorsalorUpdate.Instance.GetDownloadStatus() is NorsalorUpdate.DownloadStatus.SUCCESSFUL or NorsalorUpdate.DownloadStatus.ERROR);
            Assert.Equal(offered, NorsalorUpdate.Instance.GetDownloadStatus() == NorsalorUpdate.DownloadStatus.SUCCESSFUL);
            // The update window is requested once on success and never after a checksum mismatch.
            Assert.Equal(offered ? 1 : 0, events.Count("DisplayUpdateWindow"));
        }
    }
}
