using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Server;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PrisaNex.Tests
{
    // The stand-in server that the tests share, on a free loopback port; the app's data folder is a fresh temporary one.
    static class TestServer
    {
        static readonly Lazy<StandInServer> server = new Lazy<StandInServer>(() =>
        {
            var s = StandInServer.Start(0);
            Environment.SetEnvironmentVariable("PRISANEX_SERVER", s.BaseUrl);
            return s;
        });

        public static StandInServer Instance => server.Value;

        [ModuleInitializer]
        internal static void UseFreshDataFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "prisanex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        }

        // The password that the server's mail stand-in sent to an address.
        public static string MailedPassword(string email)
            => Regex.Match(Instance.Outbox.LastTo(email).Body, @"password is (\S+)").Groups[1].Value;
    }
}
