/*
 * Checks possessions saved while the app is offline: they are written to the app's local database
 * and uploaded later, either through the question at the next start or through the upload button
 * on the Local Data page. Each test signs in and clears LocalDBIndexModel rows, so rows left by
 * other tests are not counted. Online is restored in finally, so a failing assertion does not
 * leave later tests offline. Results are read from the server store through Mine and from the
 * local table.
 */
using System.IO;
using System.Linq;
using System.Text;
using PrisaNex.Model;
using PrisaNex.ViewModels;
using Prism.Navigation;
using rentaLix;
using Xamarin.Forms;
using Xunit;
using static PrisaNex.Tests.AddPossessionTests;
using Screen = Phone.Screen;

namespace PrisaNex.Tests
{
    public class OfflineTests
    {
        static Phone.Session SignInAndGoOffline(Server.User user)
        {
            var phone = TestServer.SignIn(user);
            // The rows are cleared while still online; the first test's final count of zero
            // depends on it.
            App.Database.DeleteAllAsync<LocalDBIndexModel>().Wait();
            phone.Do("offline");
            return phone;
        }

        // Offline, a tool and a horse wait in the app's database; the question at the next start uploads them with their pictures.
        [Fact]
        public void PossessionsSavedOfflineAreUploadedAtTheNextStart()
        {
            var user = TestServer.NewUser();
            var phone = SignInAndGoOffline(user);
            try
            {
                // Picture turns each label into bytes, and the final checks decode the uploaded
                // bytes as UTF-8, expecting the same labels in the same order.
                TakePictures(phone, "Tool", new[] { Picture("saw front"), Picture("saw back") }, 3, 6);
                phone.Do("tap Next");
                phone.Do("type \"Enter description\" chainsaw");
                phone.Do("type \"Unique ID\" yellow paint");
                Assert.Contains("Tool details have been saved in Local db", phone.Do("tap Save"));
                phone.Do("tap OK");
                TakePictures(phone, "Horses", new[] { "near", "off", "head", "mark" }.Select(Picture).ToArray(), 3, 6, 10, 14);
                phone.Do("tap Next");
                phone.Do("tap 4");
                phone.Do("tap Pony");
                phone.Do("type \"Enter description\" grey pony");
                phone.Do("type \"Enter unique description\" freeze mark");
                Assert.Contains("Horse details have been saved in Local db", phone.Do("tap Save"));
                phone.Do("tap OK");
                phone.Do("tap menu");
                var local = phone.Do("tap Local Data");
                Assert.Contains("Tool", local);
                Assert.Contains("Horse", local);
                // Nothing has reached the server while offline.
                Assert.Empty(Mine(user));

                // Close, then online, then reopen: the upload question comes on a start made with
                // a connection.
                phone.Do("close");
                phone.Do("online");
                Assert.Contains("Local Data found to upload", phone.Do("reopen"));
                phone.Do("tap Yes");
            }
            finally { phone.Do("online"); }

            // Sorted by record type, the horse (2) comes before the tool (3), so saved[0] is the
            // horse.
            var saved = Mine(user).OrderBy(p => p.RecordType).ToArray();
            Assert.Equal(new[] { 2, 3 }, saved.Select(p => p.RecordType));
            Assert.Equal(new[] { "near", "off", "head", "mark" }, saved[0].Pictures.Select(p => Encoding.UTF8.GetString(p.Data)));
            Assert.Equal(new[] { "saw front", "saw back" }, saved[1].Pictures.Select(p => Encoding.UTF8.GetString(p.Data)));
            // The upload leaves the local table empty.
            Assert.Equal(0, App.Database.Table<LocalDBIndexModel>().CountAsync().Result);
        }

        // An edit saved offline holds no pictures of its own: the upload keeps the record's pictures, and the edit counts none.
        [Fact]
        public void AnEditSavedOfflineIsUploadedWithTheRecordsPictures()
        {
            var user = TestServer.NewUser();
            var trailer = MyPossessionsTests.Own(user, 1, "Trailer");
            var pictures = trailer.Pictures.ToArray();
            var phone = TestServer.SignIn(user);
            App.Database.DeleteAllAsync<LocalDBIndexModel>().Wait();
            try
            {
                // The edit page is opened while online (details, then edit), and only then does
                // the phone go offline, so the page is filled from the server record.
                phone.Do("tap My Possessions");
                phone.Do("tap 3");
                phone.Do("tap 3");
                phone.Do("offline");
                // The counter is read after going offline; saving the edit must leave it
                // unchanged.
                var used = Xamarin.Essentials.Preferences.Get("Totl_Tool_Used", 0);
                phone.Do("type \"Enter description\" Trailer, new floor");
                Assert.Contains("Tack details are saved in Local db", phone.Do("tap Update"));
                Assert.Equal(used, Xamarin.Essentials.Preferences.Get("Totl_Tool_Used", 0));
                phone.Do("tap OK");
                phone.Do("tap Local Data");
                phone.Do("online");
                // The upload runs on this tap and ends with this message; the checks on the server
                // record below confirm that it took place.
                Assert.Contains("No data found in local db", phone.Do("tap Upload Data On Server"));
            }
            finally { phone.Do("online"); }

            Assert.Equal("Trailer, new floor", trailer.Description);
            // Same pictures as before the edit, in the same order.
            Assert.Equal(pictures, trailer.Pictures);
        }

        // A tool or personal row saved with one picture is saved and uploaded with it, and the rows after it are uploaded too.
        [Fact]
        public void ARowWithOnePictureDoesNotStopTheUpload()
        {
            var user = TestServer.NewUser();
            var phone = SignInAndGoOffline(user);
            try
            {
                // Each tuple holds the page to open, the label of its name entry, and its picture
                // labels: two rows with one picture and one row with two.
                foreach (var (page, name, pictures) in new[] { ("AddToolPage", "Make", new[] { "only picture" }), ("AddPersonalPage", "Name", new[] { "locket" }), ("AddPersonalPage", "Name", new[] { "ring", "hallmark" }) })
                {
                    // IDs start at 1, the bytes are the label's UTF-8, and the empty-stream
                    // ImageSource only fills the field.
                    var data = pictures.Select((p, i) => new ImagePathList { ImageID = i + 1, ImageData = Encoding.UTF8.GetBytes(p), ImageSource = ImageSource.FromStream(() => new MemoryStream()) });
                    // Navigation is started directly with the pictures under "ImageDta", skipping
                    // the camera step; the "screen" command that follows reads the page it opens.
                    _ = new PageNavigationService(Screen.TopPage(phone.App)).NavigateAsync(page, new NavigationParameters { { "ImageDta", data.ToList() } });
                    phone.Do("screen");
                    phone.Do($"type {name} ring");
                    phone.Do("type \"Enter description\" " + pictures[0]);
                    phone.Do("type \"Unique ID\" marked");
                    Assert.Contains("in Local db", phone.Do("tap Save"));
                    phone.Do("tap OK");
                }
                phone.Do("tap menu");
                phone.Do("tap Local Data");
                phone.Do("online");
                Assert.Contains("No data found in local db", phone.Do("tap Upload Data On Server"));
            }
            finally { phone.Do("online"); }

            // Sorted by type and then description: the tool (3) comes first, and of the personal
            // rows (5) "locket" sorts before "ring".
            var saved = Mine(user).OrderBy(p => p.RecordType).ThenBy(p => p.Description).ToArray();
            Assert.Equal(new[] { 3, 5, 5 }, saved.Select(p => p.RecordType));
            Assert.Equal(new[] { "only picture" }, saved[0].Pictures.Select(p => Encoding.UTF8.GetString(p.Data)));
            Assert.Equal(new[] { "locket" }, saved[1].Pictures.Select(p => Encoding.UTF8.GetString(p.Data)));
            Assert.Equal(new[] { "ring", "hallmark" }, saved[2].Pictures.Select(p => Encoding.UTF8.GetString(p.Data)));
        }
    }
}
