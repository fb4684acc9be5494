/*
 * Exercises the XMPP client over a WebSocket against the fixture's server: authentication, chat
 * messages with read receipts, IQ requests, alert messages and stream-management resumption.
 * NewClient builds an unconnected client, ConnectAsync connects it and waits for the connected
 * status, and NextAsync turns the next matching event into a task that times out after 15 seconds.
 * Each test subscribes through NextAsync before the action that raises the event, so that event
 * cannot be missed. The fixture pushes stanzas to users, cuts their connections and reports what
 * they sent, which lets tests act as the server side.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Norsalor.Stubs.PlatformServer;
using Sharp.Xmpp;
using Sharp.Xmpp.Client;
using Sharp.Xmpp.Core;
using Sharp.Xmpp.Extensions;
using Sharp.Xmpp.Im;
using Xunit;

namespace Norsalor.Tests
{
    /// <summary>
    /// The XMPP client against the stand-in server, over wss as Private/Xmpp.cs connects it.
    /// </summary>
    [Collection("PlatformServer")]
    public class XmppClientTests
    {
        private readonly PlatformServerFixture fixture;

        public XmppClientTests(PlatformServerFixture fixture)
        {
            this.fixture = fixture;
        }

        private XmppClient NewClient(UserEntry user, string password = null, bool streamManagement = false)
        {
            // When no password is given, the user's JID password is used, which is the credential
            // the server accepts.
            var client = new XmppClient(fixture.Server.Host, "localhost", user.JidIm, password ?? user.JidPassword, 5222, true, null, null)
            {
                UseWebSocket = true,
                WebSocketUri = $"wss://{fixture.Server.Host}//websocket"
            };
            // Stream management stays off unless asked for; only clients that need resumption
            // information turn it on.
            client.EnableStreamManagement(streamManagement);
            return client;
        }

        private async Task<XmppClient> ConnectAsync(UserEntry user, string resource, bool streamManagement = false)
        {
            var client = NewClient(user, streamManagement: streamManagement);
            // The status handler is attached before Connect, so the first status the client raises
            // is the one awaited.
            var status = NextAsync<ConnectionStatusEventArgs>(h => client.ConnectionStatus += h);
            client.Connect(resource);
            Assert.True((await status).Connected);
            return client;
        }

        private static Task<T> NextAsync<T>(Action<EventHandler<T>> subscribe, Func<T, bool> match = null)
        {
            // Continuations run asynchronously, so test code resumed by the await does not run
            // inline on the thread that raised the event.
            var received = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            subscribe((sender, e) =>
            {
                // Only the first matching event completes the task; TrySetResult ignores later
                // ones, and the handler stays subscribed.
                if (match == null || match(e))
                    received.TrySetResult(e);
            });
            // The 15-second bound makes an event that never comes fail the test with a
            // TimeoutException.
            return received.Task.WaitAsync(TimeSpan.FromSeconds(15));
        }

        [Fact]
        public async Task AuthenticatesWithTheJidPasswordAndIsRefusedAnother()
        {
            var alice = await ConnectAsync(fixture.User("user-alice"), "auth");
            alice.Close();

            // Bob's account with a password other than his JID password must be refused.
            var refused = NewClient(fixture.User("user-bob"), "wrong-password");
            var status = NextAsync<ConnectionStatusEventArgs>(h => refused.ConnectionStatus += h);
            refused.Connect("auth");
            var result = await status;
            Assert.False(result.Connected);
            Assert.Equal("fatal", result.Criticality);
            // An authentication refusal is fatal with reason "not-authorized", unlike the "error"
            // status of a cut connection.
            Assert.Equal("not-authorized", result.Reason);
        }

        [Fact]
        public async Task MessagesReceiptsAndIqsGoBetweenTwoUsers()
        {
            var aliceUser = fixture.User("user-alice");
            var bobUser = fixture.User("user-bob");
            var alice = await ConnectAsync(aliceUser, "exchange");
            // Only Bob enables stream management, because only his resumption counters are checked
            // at the end.
            var bob = await ConnectAsync(bobUser, "exchange", streamManagement: true);
            try
            {
                var received = NextAsync<Sharp.Xmpp.Im.MessageEventArgs>(h => bob.Message += h);
                Assert.True(await alice.SendMessageAsync(new Sharp.Xmpp.Im.Message(bobUser.JidIm, "hello", type: MessageType.Chat) { Id = "m-1" }));
                var message = (await received).Message;
                // The sender address carries Alice's full JID with her "exchange" resource.
                Assert.Equal(("hello", aliceUser.JidIm + "/exchange"), (message.Body, message.From.ToString()));

                var receipt = NextAsync<MessageDeliveryReceivedEventArgs>(h => alice.MessageDeliveryReceived += h);
                await bob.MarkMessageAsReadAsync(aliceUser.JidIm, "m-1", MessageType.Chat);
                // The receipt task is already complete, so awaiting it twice returns the same
                // event.
                Assert.Equal(("m-1", ReceiptType.PeerRead), ((await receipt).MessageId, (await receipt).ReceiptType));

                // Bob's client answers the ping; the server answers what it does not know with an error.
                var (_, pong) = await alice.IqRequestAsync(IqType.Get, bobUser.JidIm + "/exchange", null, Xml.Element("ping", "urn:xmpp:ping"));
                Assert.Equal(IqType.Result, pong.Type);
                // With no recipient, the IQ goes to the server itself, which answers an unknown
                // namespace with an error.
                var (_, unknown) = await alice.IqRequestAsync(IqType.Get, null, null, Xml.Element("query", "urn:example:unknown"));
                Assert.Equal(IqType.Error, unknown.Type);

                bob.GetResumeStreamInfo(out var resumeId, out var stanzasReceived, out _);
                Assert.NotEmpty(resumeId);
                // Bob received at least the chat message and the ping, so his counter is at least
                // 2.
                Assert.True(stanzasReceived >= 2);
            }
            finally
            {
                alice.Close();
                bob.Close();
            }
        }

        [Fact]
        public async Task AlertMessagesAndTheirReceiptsRaiseTheAlertEvents()
        {
            var alice = await ConnectAsync(fixture.User("user-alice"), "alerts");
            try
            {
                var alert = NextAsync<Sharp.Xmpp.Im.MessageEventArgs>(h => alice.AlertMessage += h);
                // This handler detects whether the alert was also raised as an ordinary message.
                var message = NextAsync<Sharp.Xmpp.Im.MessageEventArgs>(h => alice.Message += h);
                await fixture.PushAsync("user-alice", "<message type='headline' id='alert-1' from='operator@localhost'>"
                    + "<alert xmlns='urn:oasis:names:tc:emergency:cap:1.2'><identifier>A-1</identifier></alert></message>");
                var alertMessage = (await alert).Message;
                Assert.Equal("A-1", alertMessage.Data["alert", "urn:oasis:names:tc:emergency:cap:1.2"]["identifier"].InnerText);
                // The alert was raised as an alert only; the plain message event has not fired.
                Assert.False(message.IsCompleted);

                // The read receipt reaches the server; a receipt for an alert raises the alert event.
                await alice.MarkMessageAsReadAsync("operator@localhost", alertMessage.Id, MessageType.Headline);
                // The read receipt is sent asynchronously, so the stanzas Alice sent are polled
                // until one carries id alert-1 and event "read".
                await PlatformServerFixture.WaitForAsync(async () => (await fixture.SentAsync("user-alice")).Any(s => s.Contains("id=\"alert-1\"") && s.Contains("event=\"read\"")));
                var delivered = NextAsync<MessageDeliveryReceivedEventArgs>(h => alice.AlertMessageDeliveryReceived += h);
                // A receipt with event "received" from a client is expected as PeerReceived on the
                // alert delivery event.
                await fixture.PushAsync("user-alice", "<message type='headline'><received xmlns='urn:xmpp:receipts' id='alert-2' event='received' entity='client'/></message>");
                Assert.Equal(("alert-2", ReceiptType.PeerReceived), ((await delivered).MessageId, (await delivered).ReceiptType));
            }
            finally
            {
                alice.Close();
            }
        }

        [Fact]
        public async Task ACutConnectionIsReportedLostAndItsSessionResumed()
        {
            var user = fixture.User("user-alice");
            var alice = await ConnectAsync(user, "cut", streamManagement: true);
            // Subscribing after the connection is up makes the next status the one caused by the
            // cut.
            var lost = NextAsync<ConnectionStatusEventArgs>(h => alice.ConnectionStatus += h);
            await fixture.CutAsync("user-alice");
            var status = await lost;
            Assert.False(status.Connected);
            Assert.Equal("error", status.Criticality);
            Assert.NotEmpty(status.Reason);

            // What came while away is delivered on the resumed stream.
            await fixture.PushAsync("user-alice", "<message type='chat' from='bob@localhost/x'><body>while away</body></message>");
            // The resumption id and the counters come from the lost client and are handed to a new
            // one.
            alice.GetResumeStreamInfo(out var resumeId, out var received, out var sent);
            var again = NewClient(user, streamManagement: true);
            again.ResumeStreamManagement(resumeId, received, sent);
            // StreamManagementResumed is not a generic EventHandler, so the handler is wrapped to
            // fit NextAsync.
            var resumed = NextAsync<EventArgs>(h => again.StreamManagementResumed += (s, e) => h(s, e));
            var message = NextAsync<Sharp.Xmpp.Im.MessageEventArgs>(h => again.Message += h);
            again.Connect("cut");
            await resumed;
            // Receiving the held message on the resumed stream shows nothing was lost across the
            // cut.
            Assert.Equal("while away", (await message).Message.Body);
            again.Close();
        }
    }
}
