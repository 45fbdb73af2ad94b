// Stand-in for the PrisaNex backend: the console program. PRISANEX_SERVER_PORT sets the port (default 5080).
namespace Server
{
    public static class Program
    {
        public static int Main()
        {
            var setting = Environment.GetEnvironmentVariable("PRISANEX_SERVER_PORT");
            int port = 5080;
            if (!string.IsNullOrWhiteSpace(setting) && !int.TryParse(setting, out port))
            {
                Console.Error.WriteLine($"PRISANEX_SERVER_PORT is not a port number: {setting}");
                return 2;
            }
            using var server = StandInServer.Start(port);
            Console.WriteLine($"PrisaNex stand-in server on {server.BaseUrl} (Ctrl+C stops it)");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
            stop.Wait();
            return 0;
        }
    }
}
