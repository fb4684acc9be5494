using System;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Xml.Linq;
using Rainbow.Model;
using Xunit;

namespace Norsalor.Tests
{
    /// <summary>
    /// The SDK's alert service: a CAP alert pushed by the stand-in, parsed; its receipts and
    /// answer sent back.
    /// </summary>
    [Collection("PlatformServer")]
    public class AlertServiceTests
    {
        /// <summary>
        /// The CAP 1.2 namespace, needed to reach the elements of the acknowledgement from
        /// AckAsync; without it Element would look in no namespace and return null.
        /// </summary>
        private static readonly XNamespace Cap = "urn:oasis:names:tc:emergency:cap:1.2";
        private readonly PlatformServerFixture fixture;

        public AlertServiceTests(PlatformServerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public async Task APushedAlertIsParsedAndItsReceiptsAndAnswerReachTheServer()
        {
            var application = fixture.NewApplication();
            AlertMessage alert = null;
            // The handler keeps only the last alert raised; WaitForAsync below polls until it is
            // set.
            application.GetAlerts().AlertMessageReceived += (sender, e) => alert = e.AlertMessage;
            // WaitAsync caps the login at 30 seconds, so a login that never completes fails with a
            // TimeoutException instead of hanging the run.
            Assert.True((await application.LoginAsync("bob@example.test", "Bob-pass-1").WaitAsync(TimeSpan.FromSeconds(30))).Success);

            // A UTC expiry in whole seconds, so the value the SDK parses back can be compared
            // exactly with info.Expires.
            var expires = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            var pushed = await (await fixture.Operator.PostAsJsonAsync("user-bob/alerts", new
            {
                headline = "Fire drill",
                description = "PGgxPkRyaWxsPC9oMT4=",
                descriptionMimeType = "application/base64",
                instruction = "1:Safe\n2:Need help",
                expires,
                senderName = "Safety desk",
                category = "Fire",
                @event = "Drill",
                urgency = "Expected",
                certainty = "Likely",
            })).Content.ReadFromJsonAsync<JsonObject>();
            await PlatformServerFixture.WaitForAsync(() => alert != null);

            Assert.Equal((string)pushed["id"], alert.Id);
            Assert.Equal((string)pushed["identifier"], alert.Identifier);
            // The alert comes from the alert component's address, not from the operator, and is
            // addressed to bob's bare jid.
            Assert.Equal(("alert.localhost", "bob@localhost", "alert.localhost"), (alert.FromJid, alert.ToJid, alert.Sender));
            Assert.Equal(("Actual", "Alert", "Public", null), (alert.Status, alert.MsgType, alert.Scope, alert.References));
            // Sent is stamped at push time, so only a window of one minute either side of now is
            // checked.
            Assert.InRange(alert.Sent, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            var info = alert.Info;
            Assert.Equal(("Fire", "Drill", "Expected", "Likely", expires), (info.Category, info.Event, info.Urgency, info.Certainty, info.Expires));
            Assert.Equal(("Safety desk", "Fire drill", "1:Safe\n2:Need help"), (info.SenderName, info.Headline, info.Instruction));
            // The description comes back exactly as posted, still encoded, together with its mime
            // type.
            Assert.Equal(("PGgxPkRyaWxsPC9oMT4=", "application/base64"), (info.Description, info.DescriptionMimeType));

            var alerts = application.GetAlerts();
            Assert.True((await alerts.MarkAlertMessageAsReceivedAsync(alert)).Success);
            Assert.True((await alerts.MarkAlertMessageAsReadAsync(alert)).Success);
            // The answer is "2", one of the numbered choices in the instruction text.
            Assert.True((await alerts.SendAlertMessageAnswerAsync(alert, "2")).Success);

            var ack = await fixture.AckAsync("user-bob", alert.Identifier);
            // The receipts are the urn:xmpp:receipts received elements, for this alert's id, among
            // the stanzas recorded for bob's clients; the expected order received then read
            // follows the order of the calls above.
            var receipts = (await fixture.SentAsync("user-bob")).Select(XElement.Parse)
                .SelectMany(s => s.Elements("{urn:xmpp:receipts}received")).Where(r => (string)r.Attribute("id") == alert.Id);
            Assert.Equal(new[] { "received", "read" }, receipts.Select(r => (string)r.Attribute("event")));
            Assert.Equal(("Ack", "2"), (ack.Element(Cap + "msgType").Value, ack.Element(Cap + "note").Value));
            // The ack refers to the alert as sender, identifier and sent time, cut to whole
            // seconds with a +00:00 offset, e.g. a Sent of 2024-03-01 10:20:30.7 UTC gives
            // "alert.localhost,<identifier>,2024-03-01T10:20:30+00:00".
            Assert.Equal($"alert.localhost,{alert.Identifier},{alert.Sent:yyyy-MM-ddTHH:mm:ss}+00:00", ack.Element(Cap + "references").Value);
            await application.LogoutAsync();
        }
    }
}
