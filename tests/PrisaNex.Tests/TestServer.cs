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
        /// <summary>
        /// Started once, on first use. Port 0 takes a free port, and PRISANEX_SERVER is set before
        /// anything reads Instance, so a phone or web service manager made afterwards points at
        /// this server.
        /// </summary>
        static readonly Lazy<StandInServer> server = new Lazy<StandInServer>(() =>
        {
            var s = StandInServer.Start(0);
            Environment.SetEnvironmentVariable("PRISANEX_SERVER", s.BaseUrl);
            return s;
        });

        public static StandInServer Instance => server.Value;

        /// <summary>
        /// Runs before any test. Each run gets an empty data folder, so nothing saved by an earlier
        /// run is seen.
        /// </summary>
        [ModuleInitializer]
        internal static void UseFreshDataFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "prisanex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        }

        static int users;

        // A user that the server holds, made for one test: its user ID, password "Horses2024", and an e-mail of its own.
        public static User NewUser()
        {
            var n = System.Threading.Interlocked.Increment(ref users);
            return Instance.Store.NewUser($"test{n:000000}", "Horses2024", "Test", "Rider" + n, new DateTime(1985, 3, 15), $"test{n}@example.com", "07700900123", 1);
        }

        // The stand-in phone with the app started on it, with no saved session.
        public static Phone.Session StartPhone(out string screen)
        {
            // Starts the server and sets its address before the app is made.
            _ = Instance;
            // An empty token means the app starts at the login page.
            Xamarin.Essentials.Preferences.Set("access_token", "");
            var phone = new Phone.Session();
            screen = phone.Start();
            return phone;
        }

        // The phone with the app signed in as the user, past HomePage's two-step question.
        public static Phone.Session SignIn(User user)
        {
            var phone = StartPhone(out _);
            phone.Do($"type uname {user.UserName}");
            phone.Do($"type password {user.Password}");
            phone.Do("tap Login");
            // Dismisses HomePage's two-step question.
            phone.Do("tap Do it later");
            return phone;
        }

        // The password, or the six-digit code, that the server's mail stand-in last sent to an address.
        public static string MailedPassword(string email)
            => Regex.Match(Instance.Outbox.LastTo(email).Body, @"password is (\S+)").Groups[1].Value;

        /// <summary>
        /// Takes the first standalone run of six digits, for example "123456" from "code 123456".
        /// It returns "" when nothing matches.
        /// </summary>
        public static string MailedCode(string email)
            => Regex.Match(Instance.Outbox.LastTo(email).Body, @"\b(\d{6})\b").Groups[1].Value;
    }
}
