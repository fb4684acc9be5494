// Stand-in of the platform server (DESIGN.md section 5), started by hand:
//   dotnet run --project stubs/PlatformServer -- --port 8443
using System;
using System.Threading.Tasks;

namespace Norsalor.Stubs.PlatformServer
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var index = Array.IndexOf(args, "--port");
            var port = index >= 0 && index + 1 < args.Length ? int.Parse(args[index + 1]) : 0;
            await using var server = await StandInServer.StartAsync(port);
            Console.WriteLine($"Stand-in platform server on https://{server.Host} (Ctrl+C to stop)");
            await server.WaitForShutdownAsync();
        }
    }
}
