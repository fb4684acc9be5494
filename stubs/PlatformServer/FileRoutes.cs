// Stand-in of the platform server (DESIGN.md section 5): static files (company logos) and the
// published update: the update-info ini and the setup it names.
using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;

namespace Norsalor.Stubs.PlatformServer
{
    internal static class FileRoutes
    {
        // The stand-in setup (stubs/Setup), built beside the server.
        private static readonly string SetupFile = Path.Combine(AppContext.BaseDirectory, "NorsalorSetup.dll");
        private const string SetupVersion = "99.0.0.0";
        private static readonly FileExtensionContentTypeProvider ContentTypes = new FileExtensionContentTypeProvider();

        public static void Map(WebApplication app)
        {
            // Files of static/, e.g. /static/company-logo.png.
            app.MapGet("/static/{file}", (string file) =>
            {
                var path = Path.Combine(StandInServer.Directory, "static", Path.GetFileName(file));
                return File.Exists(path) ? Results.File(path, ContentTypes.TryGetContentType(file, out var type) ? type : "application/octet-stream") : Results.NotFound();
            });

            // The update info, one section a platform; ?md5= replaces the setup's checksum.
            app.MapGet("/update/UpdateInfo.ini", (HttpRequest request, string md5) =>
            {
                var setup = File.ReadAllBytes(SetupFile);
                var checksum = md5 ?? Convert.ToHexString(MD5.HashData(setup)).ToLowerInvariant();
                var section = $"Version={SetupVersion}\nType=exe\nSize={setup.Length}\nMD5Checksum={checksum}\nUrl=https://{request.Host}/update/setup\n";
                return Results.Text($"[Windows]\n{section}\n[Mac]\n{section}", "text/plain");
            });

            app.MapGet("/update/setup", () => Results.File(SetupFile, "application/octet-stream"));
        }
    }
}
