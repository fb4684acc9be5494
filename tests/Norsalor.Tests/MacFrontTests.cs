/*
 * Drives the macOS front-end's windows, menu and status item through MacFront, clicking them as a
 * user would, while the test server records everything the client sends. Each test starts a front
 * with MacFront.StartAsync or SetUp. It then acts on controllers and on fields fetched by name,
 * and checks both the screen state and the server side: delivery receipts and CAP acknowledgement
 * notes are read back through the fixture. Every wait goes through
 * PlatformServerFixture.WaitForAsync, which polls every 50 ms up to 300 times and then asserts.
 * All tests share the NorsalorCore singleton, and each disposes its front with await using.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using Norsalor.Common;
using Norsalor.Stubs.PlatformServer;
using RenraFen;
using WebKit;
using Xunit;

namespace Norsalor.Tests
{
    /// <summary>
    /// The jobs of the macOS front-end, acted as the user does on the Apple stand-in, against the
    /// stand-in server (alice logs in with her activation key).
    /// </summary>
    [Collection("PlatformServer")]
    public class MacFrontTests
    {
        /// <summary>
        /// The same key NorsalorCoreTests logs in with; passing it to MacFront starts a logged-in
        /// front, while null leaves it at the login window.
        /// </summary>
        private const string Key = NorsalorCoreTests.ActivationKey;
        private readonly PlatformServerFixture fixture;
        /// <summary>
        /// The core is a process-wide singleton, so its alert and history models carry state from
        /// one test into the next.
        /// </summary>
        private readonly NorsalorCore core = NorsalorCore.Instance;

        public MacFrontTests(PlatformServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Evaluated on each access and never stored, so it follows whichever controller MacFront
        /// answers at that moment.
        /// </summary>
        private static AlertWindowController Alert => MacFront.Controller<AlertWindowController>();

        /// <summary>
        /// Reads the controller's web view by field name, so renaming FrameHTML in the controller
        /// breaks this lookup.
        /// </summary>
        private static WKWebView AlertPage => MacFront.Field<WKWebView>(Alert, "FrameHTML");

        /// <summary>
        /// Pushes an alert to alice and waits until the alert window shows it, modally; answers its message id.
        /// </summary>
        private async Task<string> ShowAsync(string headline, string description, string instruction = null, DateTime? expires = null)
        {
            string id = await NorsalorCoreTests.PushAlertAsync(fixture, new { headline, description, instruction, expires });
            // Both conditions must hold: the matching title shows this alert's content is loaded,
            // and the modal check shows the window is being run modally.
            await PlatformServerFixture.WaitForAsync(() =>
                MacFront.Field<NSTextField>(Alert.Window, "titleLabel").StringValue == headline && NSApplication.SharedApplication.ModalWindow == Alert.Window);
            return id;
        }

        /// <summary>
        /// Takes the identifier from the core's current alert model, so call it before another
        /// alert refills that model.
        /// </summary>
        private Task<string> AckNoteAsync() => NorsalorCoreTests.AckNoteAsync(fixture, core.GetAlertModel().AlertIdentifier);

        /// <summary>
        /// The events of the delivery receipts alice's client sent for that message, in order.
        /// </summary>
        private async Task<string[]> ReceiptsAsync(string id)
        {
            // Parses each stanza the client sent as XML and keeps the urn:xmpp:receipts received
            // elements whose id is the message id. It answers their event attributes in sending
            // order, and a stanza holding several receipts contributes each of them.
            return (await fixture.SentAsync("user-alice")).Select(XElement.Parse).SelectMany(s => s.Elements(XName.Get("received", "urn:xmpp:receipts")))
                .Where(r => (string)r.Attribute("id") == id).Select(r => (string)r.Attribute("event")).ToArray();
        }

        [Fact]
        public void TheStartLogsAndEndsAtTheApplicationKeyCheck()
        {
            // The program as built in its own folder: the test folder takes Microsoft.Extensions.Logging from the
            // ASP.NET Core framework (for the stand-in server), which the program does not load.
            string program = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "Norsalor.Tests"), "RenraFen"), "RenraFen.dll");
            // A fresh HOME with an empty .config, together with XDG_CONFIG_HOME removed below,
            // puts the program's log under this folder, where the test reads it.
            string home = PlatformServerFixture.NewFolder();
            Directory.CreateDirectory(Path.Combine(home, ".config"));
            var start = new ProcessStartInfo("dotnet") { ArgumentList = { program }, RedirectStandardOutput = true, RedirectStandardError = true };
            start.Environment["HOME"] = home;
            start.Environment.Remove("XDG_CONFIG_HOME");
            using var run = Process.Start(start);
            // Reading both redirected streams asynchronously keeps their pipes drained, so the
            // program cannot stall on a full output buffer before it exits.
            run.BeginOutputReadLine();
            run.BeginErrorReadLine();
            // The program is expected to end by itself; the test fails if it is still running
            // after 60 seconds.
            Assert.True(run.WaitForExit(60000));
            string log = File.ReadAllText(Path.Combine(home, ".config", "NorsalorNotifier", "NorsalorNotifier.log"));
            Assert.Contains("Application Has Started: Norsalor Notifier: [1.0.0.0]", log);
            // Both lines must appear, but their order in the log is not checked.
            Assert.Contains("Cannot parse resource file", log);
        }

        [Fact]
        public async Task TheLoginFormIgnoresAnEmptyKeyShowsTheErrorOfAWrongOneAndAGoodOneLogsIn()
        {
            // With a null key there is no setup key, so the front opens on the login window and
            // keeps the status item hidden.
            await using var front = MacFront.SetUp(fixture, null);
            await front.StartAsync(false);
            var login = MacFront.Controller<LoginWindowController>();
            var key = MacFront.Field<EditNSTextField>(login, "activationKey");
            Assert.True(login.Window.IsVisible);
            Assert.False(front.StatusItem.Visible);

            key.StringValue = "";
            // An empty key is ignored. This shows as the field staying enabled, because a
            // submitted key disables it while the check is in flight.
            login.Window.ConfirmButton.PerformClick(null);
            Assert.True(key.Enabled);

            key.StringValue = "wrong-key";
            // Clicking the text field itself also submits, and the field is disabled at once; the
            // wait below ends when the failed check re-enables it.
            key.PerformClick(null);
            Assert.False(key.Enabled);
            await PlatformServerFixture.WaitForAsync(() => key.Enabled);
            Assert.Equal("Invalid activation key.", MacFront.Field<NSTextField>(login, "errorMessage").StringValue);
            Assert.True(login.Window.IsVisible);

            key.StringValue = Key;
            login.Window.ConfirmButton.PerformClick(null);
            // Logins counts completed logins on this front. The first one hides the login window,
            // shows the status item and creates the alert controller checked below.
            await PlatformServerFixture.WaitForAsync(() => front.Logins > 0);
            Assert.False(login.Window.IsVisible);
            Assert.True(front.StatusItem.Visible);
            Assert.NotNull(Alert);
        }

        [Fact]
        public async Task AnAlertIsShownWithItsAnswersReportedDisplayedThenReadOnceUnlockedAndAnswered()
        {
            await using var front = await MacFront.StartAsync(fixture, Key);
            var screen = NSDistributedNotificationCenter.GetDefaultCenter();
            // The lock notification is posted before the alert arrives, so the client reports the
            // alert as received but not yet as read.
            screen.PostNotificationName("com.apple.screenIsLocked", null);
            // The instruction lists one answer per line as id:text; the ids are what the
            // acknowledgement note carries back, as with help below.
            string id = await ShowAsync("Evacuate", "<html><head></head><body>Now</body></html>", "ok:I am safe\nhelp:I need help\nout:Off site");
            // The page shown is the description with NorsalorCore.HTML_META_IE inserted at the
            // start of its head element.
            Assert.Equal("<html><head>" + NorsalorCore.HTML_META_IE + "</head><body>Now</body></html>", AlertPage.Html);
            var buttons = MacFront.Field<List<NorsalorNSButton>>(Alert, "answersButtons");
            // There are four answer buttons. Three take their titles from the instruction lines in
            // order; the fourth, with no line, is hidden and maps to null here.
            Assert.Equal(new[] { "I am safe", "I need help", "Off site", null }, buttons.Select(b => b.Hidden ? null : b.AttributedTitle.Value));
            // Waits for the first receipt and then checks it is the only one, proving no read
            // event went out while the screen was locked.
            await PlatformServerFixture.WaitForAsync(async () => (await ReceiptsAsync(id)).Length > 0);
            Assert.Equal(new[] { "received" }, await ReceiptsAsync(id));

            // Unlocking adds the read receipt for the alert still on screen.
            screen.PostNotificationName("com.apple.screenIsUnlocked", null);
            await PlatformServerFixture.WaitForAsync(async () => (await ReceiptsAsync(id)).Length > 1);
            Assert.Equal(new[] { "received", "read" }, await ReceiptsAsync(id));

            // buttons[1] belongs to the second instruction line, so the note sent back is its id,
            // help. Answering also ends the modal session and stamps the history entry's
            // ClosedDate, which stays DateTime.MinValue until then.
            buttons[1].PerformClick(null);
            Assert.Equal("help", await AckNoteAsync());
            Assert.False(Alert.Window.IsVisible);
            Assert.Null(NSApplication.SharedApplication.ModalWindow);
            Assert.NotEqual(DateTime.MinValue, core.GetHistoryModel().Alerts.Last().ClosedDate);
        }

        [Fact]
        public async Task ClosingAnAlertReportsClosedAndFollowingItsLinkOpensItOutsideAndReportsUrlUsed()
        {
            await using var front = await MacFront.StartAsync(fixture, Key);
            await ShowAsync("Closed", "<p>Closed</p>");
            // The title-bar close button counts as closing the alert and is acknowledged with the
            // note CLOSED.
            Alert.Window.StandardWindowButton(NSWindowButton.CloseButton).PerformClick(null);
            Assert.Equal("CLOSED", await AckNoteAsync());
            Assert.False(Alert.Window.IsVisible);

            await ShowAsync("Link", "<a href=\"https://example.test/more\">More</a>");
            // Navigating the alert page hands the URL to NSWorkspace, whose Opened list records
            // it; the alert is then acknowledged with URL_USED and hidden.
            AlertPage.LoadRequest(new NSUrlRequest(new NSUrl("https://example.test/more")));
            Assert.Equal("https://example.test/more", NSWorkspace.SharedWorkspace.Opened.Last());
            Assert.Equal("URL_USED", await AckNoteAsync());
            Assert.False(Alert.Window.IsVisible);
        }

        [Fact]
        public async Task AnAlertWhoseExpiryPassesWhileShownIsReportedExpiredAndHidden()
        {
            await using var front = await MacFront.StartAsync(fixture, Key);
            // The expiry is two seconds ahead in UTC, so it passes while the alert is shown.
            await ShowAsync("Expiring", "<p>Soon over</p>", expires: DateTime.UtcNow.AddSeconds(2));
            Assert.Equal("EXPIRED", await AckNoteAsync());
            // Hiding is awaited rather than asserted, because the window need not be hidden yet
            // when the EXPIRED acknowledgement reaches the server.
            await PlatformServerFixture.WaitForAsync(() => !Alert.Window.IsVisible);
        }

        [Fact]
        public async Task AlertHistoryShowsThePastAlertsInATable()
        {
            await using var front = await MacFront.StartAsync(fixture, Key);
            // The angle brackets in the headline check that the history table escapes them, as
            // &lt; and &gt; below.
            await ShowAsync("Drill <1>", "<p>Drill</p>");
            Alert.Window.StandardWindowButton(NSWindowButton.CloseButton).PerformClick(null);

            // Menu item 1 opens the history and must be visible before Choose(1) selects it.
            Assert.False(front.Menu.Items[1].Hidden);
            front.Choose(1);
            var history = MacFront.Controller<HistoryWindowController>();
            Assert.True(history.Window.IsVisible);
            string html = MacFront.Field<WKWebView>(history, "FrameHTML").Html;
            // The expected date is built the way the table shows it: ClosedDate converted to local
            // time and formatted with the invariant full date/time pattern f.
            string closed = core.GetHistoryModel().Alerts.Last().ClosedDate.ToLocalTime().ToString("f", CultureInfo.InvariantCulture);
            Assert.Contains("<table><tr><th>Date</th><th>Alert</th><th>Expired / Closed</th></tr>", html);
            Assert.Contains($"<td>Drill &lt;1&gt;</td><td>{closed}", html);
        }

        [Fact]
        public async Task AboutShowsTheVersionAndTheDownloadWhileItRunsAndTheUpdateWindowCountsPostponesThenUpdates()
        {
            // The update check reads UpdateInfo.ini from the server, runs with no first delay and
            // no delay between checks, and NbUpdatePostpone of 1 allows a single postponement.
            await using var front = MacFront.SetUp(fixture, Key, ("UpdateURL", $"https://{fixture.Server.Host}/update/UpdateInfo.ini"), ("NbUpdatePostpone", "1"),
                ("MinDelayFirstUpdateCheckInMinutes", "0"), ("MaxDelayFirstUpdateCheckInMinutes", "0"), ("DelayBetweenUpdateCheckInMinutes", "0"));
            // About is opened before StartAsync, so the handler below sees the whole download run
            // while the window is already up.
            front.Choose(2);
            var about = MacFront.Controller<AboutWindowController>();
            var download = MacFront.Field<NSTextField>(about, "downloadFieldLabel");
            Assert.True(about.Window.IsVisible);
            Assert.EndsWith("version: 1.0.0.0", MacFront.Field<NSTextField>(about, "versionFieldLabel").StringValue);
            var shown = new List<(NorsalorUpdate.DownloadStatus, bool)>();
            // Records, for each download status change, the new status and whether the download
            // label is visible at that moment.
            EventHandler<EventArgs> record = (sender, e) => shown.Add((NorsalorUpdate.Instance.GetDownloadStatus(), !download.Hidden));
            NorsalorUpdate.Instance.DownloadStatusChanged += record;

            await front.StartAsync();
            UpdateWindowController update = null;
            await PlatformServerFixture.WaitForAsync(() => (update = MacFront.Controller<UpdateWindowController>())?.Window.IsVisible == true);
            NorsalorUpdate.Instance.DownloadStatusChanged -= record;
            // The label shows while the download is in progress and is hidden once it succeeds; no
            // other change may occur.
            Assert.Equal(new[] { (NorsalorUpdate.DownloadStatus.IN_PROGRESS, true), (NorsalorUpdate.DownloadStatus.SUCCESSFUL, false) }, shown);

            var postpone = MacFront.Field<NorsalorNSButton>(update.Window, "CancelButton");
            Assert.False(postpone.Hidden);
            // Postponing hides the window. With DelayBetweenUpdateCheckInMinutes at 0 the next
            // check shows it again, and because the one allowed postponement is used up, the
            // postpone button is then hidden.
            postpone.PerformClick(null);
            Assert.False(update.Window.IsVisible);
            await PlatformServerFixture.WaitForAsync(() => update.Window.IsVisible);
            Assert.True(postpone.Hidden);

            // Update: here NorsalorUpdate.LaunchUpdate cannot start the Windows setup, so the program goes on.
            update.Window.ConfirmButton.PerformClick(null);
            Assert.False(update.Window.IsVisible);
            Assert.Equal(0, front.Terminated);
        }

        [Fact]
        public async Task QuitAsksFirstAndConfirmingEndsTheProgram()
        {
            await using var front = await MacFront.StartAsync(fixture, Key);
            // Menu item 3 opens a confirmation window instead of ending the program at once.
            front.Choose(3);
            var exit = MacFront.Controller<ExitWindowController>();
            Assert.True(exit.Window.IsVisible);
            // Cancel hides the window and leaves Terminated at 0; the second Choose(3) shows the
            // same controller again.
            MacFront.Field<NorsalorNSButton>(exit.Window, "CancelButton").PerformClick(null);
            Assert.False(exit.Window.IsVisible);
            Assert.Equal(0, front.Terminated);

            front.Choose(3);
            Assert.True(exit.Window.IsVisible);
            exit.Window.ConfirmButton.PerformClick(null);
            Assert.Equal(1, front.Terminated);
        }

        [Fact]
        public async Task ACutConnectionShowsTheRedDotAndTheTroubleItemUntilTheReconnection()
        {
            await using var front = await MacFront.StartAsync(fixture, Key);
            // Menu item 0 is the trouble item, hidden while connected.
            var trouble = front.Menu.Items[0];
            (int Drawn, bool Hidden) Icon() => (front.StatusItem.Button.Image.CGImage.Drawn.Count, trouble.Hidden);
            // Icon pairs the number of images drawn into the status icon with whether the trouble
            // item is hidden; when connected, that is one image and a hidden item.
            Assert.Equal((1, true), Icon());
            (int, bool) lost = default;
            // Captures that state while the core raises NorsalorUserUnloggued, before the
            // reconnection below restores it.
            EventHandler<EventArgs> onLost = (sender, e) => lost = Icon();
            core.NorsalorUserUnloggued += onLost;

            await fixture.CutAsync("user-alice");
            // Logins above 1 means the front has logged in again after the cut.
            await PlatformServerFixture.WaitForAsync(() => front.Logins > 1);
            core.NorsalorUserUnloggued -= onLost;
            // At the disconnection a second image, the red dot, was drawn and the trouble item was
            // shown; after reconnecting, both are back to the connected state.
            Assert.Equal((2, false), lost);
            Assert.Equal((1, true), Icon());
            Assert.True(front.StatusItem.Visible);
        }

        [Fact]
        public async Task TheWindowsUseTheCompanyColourAndLogoAndTheInvalidSmallLogoGivesTheBundledIcon()
        {
            // Takes the first image drawn into the window's Logo view as a CGImage, whose Data
            // holds the source bytes compared below.
            CGImage Logo(AlertWindowController alert) => (CGImage)MacFront.Field<NSImageView>(alert.Window, "Logo").Image.CGImage.Drawn[0];
            await using (var front = await MacFront.StartAsync(fixture, Key))
            {
                var colour = ((CGColor)Alert.Window.ColorBreak.Image.CGImage.Drawn[0]).Components;
                // Each colour component, from 0 to 1, is scaled to 0 to 255, rounded and written
                // as two hex digits. For example, 0.5 gives 127.5, which Math.Round takes to the
                // even 128, written 80.
                Assert.Equal("2a6ebb", string.Concat(colour.Take(3).Select(c => ((int)Math.Round((double)c * 255)).ToString("x2"))));
                Assert.Equal(File.ReadAllBytes(Path.Combine(StandInServer.Directory, "static", "company-logo.png")), Logo(Alert).Data);
                // The status icon shows the bundled DorreZoIcon32x32.png because the core has no
                // small logo path for this company.
                var icon = (CGImage)front.StatusItem.Button.Image.CGImage.Drawn[0];
                var bundled = new MemoryStream();
                Helper.StreamFromResource("DorreZoIcon32x32.png").CopyTo(bundled);
                Assert.Equal(bundled.ToArray(), icon.Data);
            }

            // Carol's company has a GIF logo: an alert window made after her login shows it (the
            // program makes its one at its first login; this one is unhooked from the core after).
            await using (await MacFront.StartAsync(fixture, "carol-activation-key-1"))
            {
                var gif = File.ReadAllBytes(Path.Combine(StandInServer.Directory, "static", "harbor.gif"));
                // The core stored this company's GIF as its main logo file.
                Assert.Equal(gif, File.ReadAllBytes(core.GetCompanyMainLogoPath()));
                var alert = new AlertWindowController();
                // CreateDelegate rebuilds a delegate on the same instance and method the
                // controller subscribed with. Delegates with equal target and method compare
                // equal, so -= removes that subscription.
                core.AlertReceived -= (EventHandler<EventArgs>)Delegate.CreateDelegate(typeof(EventHandler<EventArgs>), alert, "NorsalorCore_AlertReceived");
                core.AlertExpired -= (EventHandler<EventArgs>)Delegate.CreateDelegate(typeof(EventHandler<EventArgs>), alert, "NorsalorCore_AlertExpired");
                Assert.Equal(gif, Logo(alert).Data);
            }
        }

        [Fact]
        public async Task ASecondInstanceEndsAtOnce()
        {
            await using var front = MacFront.SetUp(fixture, null);
            // Creating a second AppDelegate while the front's own one exists ends the program at
            // once, seen as Terminated becoming 1.
            new AppDelegate();
            Assert.Equal(1, front.Terminated);
        }
    }
}
