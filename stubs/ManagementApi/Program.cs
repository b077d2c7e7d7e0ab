// Stand-in for the product's management API, used for local runs and tests only: this is the
// console entry point; the server, its routes (listed at the top of ManagementApiServer.cs) and
// its in-memory state are in ManagementApiServer.cs.
//
// Usage: GalraNo.Api.Nexus.Stubs.ManagementApi [--port 81] [--base-path /mgmt]
//   or the environment variables MGMT_STUB_PORT and MGMT_STUB_BASE_PATH.
// Defaults give http://localhost:81/mgmt, the AdminServiceUrl of 006's LocalEnvironment.
// It listens on loopback only and runs until Ctrl+C.

namespace GalraNo.Api.Nexus.Stubs.ManagementApi
{
    internal static class Program
    {
        private static async Task<int> Main(string[] args)
        {
            var portText = Option(args, "--port") ?? Environment.GetEnvironmentVariable("MGMT_STUB_PORT");
            var basePath = Option(args, "--base-path") ?? Option(args, "--basePath")
                           ?? Environment.GetEnvironmentVariable("MGMT_STUB_BASE_PATH")
                           ?? ManagementApiServer.DefaultBasePath;

            var port = ManagementApiServer.DefaultPort;
            if (!string.IsNullOrWhiteSpace(portText) && (!int.TryParse(portText, out port) || port < 0 || port > 65535))
            {
                Console.Error.WriteLine($"Invalid port '{portText}'.");
                return 2;
            }

            await using var api = await ManagementApiServer.StartAsync(port, basePath);
            Console.WriteLine($"Management API stand-in listening on {api.BaseUrl} (loopback only). Ctrl+C stops it.");
            await api.WaitForShutdownAsync();
            return 0;
        }

        /// <summary>Reads "--name value" or "--name=value".</summary>
        private static string Option(string[] args, string name)
        {
            for (var i = 0; i < args.Length; i++)
            {
                if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                    return args[i + 1];
                if (args[i].StartsWith(name + "=", StringComparison.OrdinalIgnoreCase))
                    return args[i].Substring(name.Length + 1);
            }
            return null;
        }
    }
}
