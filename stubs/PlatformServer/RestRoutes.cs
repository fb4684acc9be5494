// Stand-in of the platform server (DESIGN.md section 5): the REST routes of the SDK's login path.
// Logins carry the application's id and secret (x-rainbow-app-auth: Basic id:secret) and the
// user's credentials (Authorization: Basic login:password) or token (Authorization: Bearer).
// Tokens are those issued by a login or a renewal (until logout) and those listed in data.json.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Norsalor.Stubs.PlatformServer
{
    internal static class RestRoutes
    {
        private const string Authentication = "/api/rainbow/authentication/v1.0";
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(1);
        private const int MaxTokenRenew = 5;

        private sealed record IssuedToken(UserEntry User, int CountRenewed);

        public static void Map(WebApplication app, PlatformData data)
        {
            var issued = new ConcurrentDictionary<string, IssuedToken>();

            // The user of a Bearer token, with the renewals the token had; null when unknown.
            IssuedToken FromToken(HttpRequest request)
            {
                var token = Credentials(request, "Bearer");
                if (token == null)
                    return null;
                if (issued.TryGetValue(token, out var known))
                    return known;
                var user = data.Users.FirstOrDefault(u => u.Tokens.Contains(token));
                return user == null ? null : new IssuedToken(user, 0);
            }

            bool KnownApplication(HttpRequest request)
            {
                var pair = Decode(Credentials(request, "Basic", "x-rainbow-app-auth"));
                return pair != null && data.Applications.Any(a => a.AppId == pair[0] && a.AppSecret == pair[1]);
            }

            // A token for the user (a new one unless given): the token fields, and the user with its
            // XMPP password.
            IResult Issue(UserEntry user, int countRenewed, bool withUser, string token = null)
            {
                token ??= Guid.NewGuid().ToString("N");
                issued[token] = new IssuedToken(user, countRenewed);
                var company = data.Companies.FirstOrDefault(c => c.Id == user.CompanyId);
                var answer = new JsonObject
                {
                    ["token"] = token,
                    ["userId"] = user.Id,
                    ["userJid_im"] = user.JidIm,
                    ["userDisplayName"] = $"{user.FirstName} {user.LastName}",
                    ["companyId"] = user.CompanyId,
                    ["companyName"] = company?.Name,
                    ["loginEmail"] = user.LoginEmail,
                    ["countRenewed"] = countRenewed,
                    ["maxTokenRenew"] = MaxTokenRenew,
                    ["validTo"] = DateTime.UtcNow.Add(TokenLifetime).ToString("o")
                };
                if (withUser)
                {
                    var loggedInUser = UserJson(user, company);
                    loggedInUser["jid_password"] = user.JidPassword;
                    answer["loggedInUser"] = loggedInUser;
                }
                return Results.Json(answer);
            }

            app.MapGet(Authentication + "/login", (HttpRequest request) =>
            {
                var pair = Decode(Credentials(request, "Basic"));
                var user = pair == null ? null : data.FindUser(pair[0]);
                return KnownApplication(request) && user != null && user.LoginEmail == pair[0] && user.Password == pair[1]
                    ? Issue(user, 0, true)
                    : Unauthorized("Wrong login, password or application");
            });

            app.MapGet(Authentication + "/validator", (HttpRequest request) =>
            {
                var known = FromToken(request);
                return KnownApplication(request) && known != null
                    ? Issue(known.User, known.CountRenewed, true, Credentials(request, "Bearer"))
                    : Unauthorized("Unknown token or application");
            });

            app.MapGet(Authentication + "/renew", (HttpRequest request) =>
            {
                var known = FromToken(request);
                if (known == null || known.CountRenewed >= MaxTokenRenew)
                    return Unauthorized("Token unknown or renewed too often");
                issued.TryRemove(Credentials(request, "Bearer"), out _);
                return Issue(known.User, known.CountRenewed + 1, false);
            });

            app.MapGet(Authentication + "/logout", (HttpRequest request) =>
            {
                if (FromToken(request) == null)
                    return Unauthorized("Unknown token");
                issued.TryRemove(Credentials(request, "Bearer"), out _);
                return Results.Json(new JsonObject());
            });

            app.MapGet("/api/rainbow/enduser/v1.0/users/{id}", (string id, HttpRequest request) =>
            {
                if (FromToken(request) == null)
                    return Unauthorized("Unknown token");
                var user = data.Users.FirstOrDefault(u => u.Id == id);
                return user == null ? Results.NotFound() : Results.Json(new JsonObject { ["data"] = UserJson(user, data.Companies.FirstOrDefault(c => c.Id == user.CompanyId)) });
            });

            app.MapGet("/api/rainbow/enduser/v1.0/companies/{id}", (string id, HttpRequest request) =>
            {
                if (FromToken(request) == null)
                    return Unauthorized("Unknown token");
                var company = data.Companies.FirstOrDefault(c => c.Id == id);
                return company == null ? Results.NotFound() : Results.Json(new JsonObject
                {
                    ["data"] = new JsonObject
                    {
                        ["id"] = company.Id,
                        ["name"] = company.Name,
                        ["customData"] = WithAbsoluteUrls(company.CustomData, request)
                    }
                });
            });
        }

        /// <summary>
        /// The custom data, where a value starting with "/" (a file of this server) becomes an
        /// absolute URL.
        /// </summary>
        private static JsonObject WithAbsoluteUrls(JsonObject customData, HttpRequest request)
        {
            var result = (JsonObject)customData.DeepClone();
            foreach (var (key, value) in customData)
                if (value is JsonValue text && text.TryGetValue(out string path) && path.StartsWith("/"))
                    result[key] = $"https://{request.Host}{path}";
            return result;
        }

        private static JsonObject UserJson(UserEntry user, CompanyEntry company)
        {
            return new JsonObject
            {
                ["id"] = user.Id,
                ["loginEmail"] = user.LoginEmail,
                ["firstName"] = user.FirstName,
                ["lastName"] = user.LastName,
                ["displayName"] = $"{user.FirstName} {user.LastName}",
                ["companyId"] = user.CompanyId,
                ["companyName"] = company?.Name,
                ["jid_im"] = user.JidIm,
                ["roles"] = new JsonArray("user")
            };
        }

        /// <summary>
        /// The credentials of the header ("Scheme credentials"); null when absent or of another
        /// scheme.
        /// </summary>
        private static string Credentials(HttpRequest request, string scheme, string header = "Authorization")
        {
            string value = request.Headers[header];
            return value != null && value.StartsWith(scheme + " ", StringComparison.OrdinalIgnoreCase) ? value.Substring(scheme.Length + 1).Trim() : null;
        }

        /// <summary>
        /// The two parts of base64 "name:secret"; null when it is not that.
        /// </summary>
        private static string[] Decode(string basic)
        {
            try
            {
                var text = basic == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(basic));
                var index = text?.IndexOf(':') ?? -1;
                return index < 0 ? null : new[] { text.Substring(0, index), text.Substring(index + 1) };
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static IResult Unauthorized(string details)
        {
            return Results.Json(new JsonObject { ["errorCode"] = 401, ["errorMsg"] = "Unauthorized", ["errorDetails"] = details }, statusCode: StatusCodes.Status401Unauthorized);
        }
    }
}
