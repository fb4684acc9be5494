// Stand-in of the platform server (DESIGN.md section 5): the operator's routes (plain HTTP JSON)
// that act on a user's XMPP sessions. {user} is a user's id, login e-mail or jid_im.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Norsalor.Stubs.PlatformServer
{
    internal static class OperatorRoutes
    {
        public record StanzaRequest(string Stanza);

        public static void Map(WebApplication app, PlatformData data, XmppHub xmpp)
        {
            // Body {"stanza": "<message ...>...</message>"}: sent to each of the user's sessions.
            // Answer {"sessions": n}.
            app.MapPost("/operator/users/{user}/stanzas", async (string user, StanzaRequest request) =>
                data.FindUser(user) is { } found
                    ? Results.Json(new { sessions = await xmpp.PushAsync(found, request.Stanza) })
                    : Results.NotFound());

            // Answer: the stanzas the user's clients sent, oldest first, as strings.
            app.MapGet("/operator/users/{user}/sent", (string user) =>
                data.FindUser(user) is { } found ? Results.Json(xmpp.SentBy(found)) : Results.NotFound());

            // Drops the connections of the user's sessions. Answer {"sessions": n}.
            app.MapPost("/operator/users/{user}/cut", (string user) =>
                data.FindUser(user) is { } found ? Results.Json(new { sessions = xmpp.Cut(found) }) : Results.NotFound());
        }
    }
}
