using System;
using System.IO;
using System.Linq;
using Server;
using Xunit;

namespace PrisaNex.Tests
{
    public class EmergencyTests
    {
        // What the phone prints (dialling, texts) while it carries out a command, with the screen after it.
        static string Do(Phone.Session phone, string command)
        {
            // The phone writes its dialling and texts to Console.Out, so output is captured here
            // for the length of one command.
            var printed = new StringWriter();
            var console = Console.Out;
            Console.SetOut(printed);
            try
            {
                var screen = phone.Do(command);
                // Printed output comes first, then the screen, so "[phone]" lines stand before the
                // page text.
                return printed + screen;
            }
            finally { Console.SetOut(console); }
        }

        // Real Emergency: with no GPS fix the user is asked to turn the location on; with one, the position goes to EmergencyAlert,
        // the first number is dialled, and on the way back the page shows the place, the what3words address and the position;
        // then the second number once, and the text in the page's forms.
        [Fact]
        public void AlertShowsWhereAndCallsTheEmergencyNumbers()
        {
            var user = TestServer.NewUser();
            (user.EmergencyNo1, user.EmergencyNo2) = ("7700900301", "7700900302");
            var phone = TestServer.SignIn(user);
            phone.Do("tap Emergency");
            // With no fix, Real Emergency must only ask for the location: no call and no alert.
            phone.Do("gps off");
            var screen = Do(phone, "tap Real Emergency");
            Assert.Contains(PrisaNex.AppResource.AppResources.Pleaseturnonyourlocation, screen);
            Assert.DoesNotContain("[phone] calling", screen);
            phone.Do("tap OK");
            phone.Do("gps 53.4808 -2.2426");

            screen = Do(phone, "tap Real Emergency");
            Assert.Contains("[phone] calling +447700900301", screen);
            Assert.Contains("Name : Near Manchester (0.0 km)", screen);
            // Degrees, minutes and rounded seconds with the sign dropped: 53.4808 gives 53°
            // 28.848' = 53° 28' 50.88" → 53.28.51; -2.2426 gives 2° 14' 33.36" → 2.14.33.
            Assert.Contains("GPS : 53.28.51 2.14.33", screen);
            Assert.Contains(TestServer.Instance.Store.Alerts, a => a.UserId == user.Id && a.Lat == 53.4808m);
            // 13 is the length of "What3Words : "; the three words are kept to find them again in
            // the SMS.
            var words = screen.Split('\n').Single(l => l.StartsWith("What3Words : ")).Substring(13).Trim().Split('.');
            Assert.Equal(3, words.Length);

            phone.Do("tap 1");
            screen = Do(phone, "tap Yes");
            // Single: the second number must be dialled exactly once.
            Assert.Single(screen.Split('\n'), l => l.Contains("[phone] calling +447700900302"));
            Assert.Contains("Do you want to send an SMS", screen);
            screen = Do(phone, "tap Yes");
            Assert.Contains("[phone] SMS to +447700900301, +447700900302: Tack Register real emergency from Test Rider", screen);
            // The SMS holds the same words separated by four spaces, not dots.
            Assert.Contains(string.Join("    ", words), screen);
            // In the SMS the latitude is spelled out with its hemisphere.
            Assert.Contains("53   28   51   North", screen);
        }

        // Test Emergency with no emergency numbers sends the user to the profile; the numbers saved there are the ones dialled.
        [Fact]
        public void TestEmergencyNeedsTheNumbersAndDialsTheEditedOnes()
        {
            var user = TestServer.NewUser();
            (user.Address, user.PostCode) = ("1 Mill Lane, Salisbury", "SP1 1AA");
            var phone = TestServer.SignIn(user);
            phone.Do("tap Emergency");
            var screen = Do(phone, "tap Test Emergency");
            Assert.Contains("please add your first emergency number and second emergency number", screen);
            Assert.DoesNotContain("[phone] calling", screen);
            // Nothing is posted to the server while either number is missing.
            Assert.DoesNotContain(TestServer.Instance.Store.Alerts, a => a.UserId == user.Id);

            phone.Do("tap OK");
            phone.Do("type \"Emergency number 1\" 7700900411");
            phone.Do("type \"Emergency number 2\" 7700900412");
            phone.Do("tap Update");
            phone.Do("tap OK");
            screen = Do(phone, "tap Test Emergency");

            Assert.Contains("[phone] calling +447700900411", screen);
            Assert.Contains("popup W3WPopup", screen);
        }

        // MapPage from a message's location: the map holds the page's pin and region, and the buttons switch its type.
        [Fact]
        public void MapShowsTheMessageLocationAndSwitchesType()
        {
            var user = TestServer.NewUser();
            var store = TestServer.Instance.Store;
            lock (store)
            {
                var m = store.Post(Store.Support, user.Id, 1, "Seen your saddle", "At the market.");
                (m.Lat, m.Lon) = (51.0688m, -1.7945m);
            }
            var phone = TestServer.SignIn(user);
            phone.Do("tap Message");
            phone.Do("tap 4");

            var screen = phone.Do("tap map");
            Assert.Contains("== MapPage", screen);
            Assert.Contains("map: Street, region 51.0688, -1.7945 (0.5 mi), pins: My Location at 51.0688, -1.7945", screen);
            Assert.Contains("map: Hybrid,", phone.Do("tap Hybrid"));
            Assert.Contains("map: Street,", phone.Do("tap Street"));
        }
    }
}
