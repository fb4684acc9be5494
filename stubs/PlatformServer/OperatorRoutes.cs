// Stand-in of the platform server (DESIGN.md section 5): the operator's routes (plain HTTP JSON)
// that act on a user's XMPP sessions. {user} is a user's id, login e-mail or jid_im.
using System;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Norsalor.Stubs.PlatformServer
{
    internal static class OperatorRoutes
    {
        public record StanzaRequest(string Stanza);

        public record AlertRequest(string Headline, string Description, string DescriptionMimeType, string Instruction,
                                   DateTime? Expires, string SenderName, string Category, string Event, string Urgency, string Certainty);

        private static readonly XNamespace Cap = "urn:oasis:names:tc:emergency:cap:1.2";

        public static void Map(WebApplication app, PlatformData data, XmppHub xmpp)
        {
            // Body {"stanza": "<message ...>...</message>"}: sent to each of the user's sessions.
            // Answer {"sessions": n}.
            app.MapPost("/operator/users/{user}/stanzas", async (string user, StanzaRequest request) =>
                data.FindUser(user) is { } found
                    ? Results.Json(new { sessions = await xmpp.PushAsync(found, request.Stanza) })
                    : Results.NotFound());

            // Body {"headline", "description", "descriptionMimeType", "instruction", "expires",
            // "senderName", "category", "event", "urgency", "certainty"}: a CAP 1.2 alert in a
            // headline message from alert.<domain>, sent to each of the user's sessions.
            // Answer {"sessions": n, "id": message id, "identifier": CAP identifier}.
            app.MapPost("/operator/users/{user}/alerts", async (string user, AlertRequest request) =>
            {
                if (data.FindUser(user) is not { } found)
                    return Results.NotFound();
                var id = Guid.NewGuid().ToString();
                var identifier = Guid.NewGuid().ToString();
                var sender = "alert." + found.JidIm.Split('@')[1];
                var info = new XElement(Cap + "info",
                    new XElement(Cap + "category", request.Category ?? "Safety"),
                    new XElement(Cap + "event", request.Event ?? "Alert"),
                    new XElement(Cap + "urgency", request.Urgency ?? "Immediate"),
                    new XElement(Cap + "certainty", request.Certainty ?? "Observed"),
                    request.Expires is { } expires ? new XElement(Cap + "expires", expires.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:sszzz")) : null,
                    new XElement(Cap + "senderName", request.SenderName ?? "Operator"),
                    new XElement(Cap + "headline", request.Headline),
                    new XElement(Cap + "description", request.DescriptionMimeType is { } mime ? new XAttribute("mimeType", mime) : null, request.Description),
                    request.Instruction is { } instruction ? new XElement(Cap + "instruction", instruction) : null);
                var message = new XElement("message", new XAttribute("type", "headline"), new XAttribute("id", id),
                    new XAttribute("from", sender), new XAttribute("to", found.JidIm),
                    new XElement(Cap + "alert",
                        new XElement(Cap + "identifier", identifier),
                        new XElement(Cap + "sender", sender),
                        new XElement(Cap + "sent", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:sszzz")),
                        new XElement(Cap + "status", "Actual"),
                        new XElement(Cap + "msgType", "Alert"),
                        new XElement(Cap + "scope", "Public"),
                        info));
                return Results.Json(new { sessions = await xmpp.PushAsync(found, message.ToString(SaveOptions.DisableFormatting)), id, identifier });
            });

            // Answer: the stanzas the user's clients sent, oldest first, as strings.
            app.MapGet("/operator/users/{user}/sent", (string user) =>
                data.FindUser(user) is { } found ? Results.Json(xmpp.SentBy(found)) : Results.NotFound());

            // Drops the connections of the user's sessions. Answer {"sessions": n}.
            app.MapPost("/operator/users/{user}/cut", (string user) =>
                data.FindUser(user) is { } found ? Results.Json(new { sessions = xmpp.Cut(found) }) : Results.NotFound());
        }
    }
}
