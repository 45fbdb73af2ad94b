/*
 * Drives a signed-in phone through adding and editing possessions, then checks the server's Store
 * directly. Picture writes throwaway files whose text serves as the image bytes. TakePictures
 * starts at a menu shortcut and goes across numbered picture tiles. Mine reads back the user's
 * possessions, so each test can compare the saved fields and picture bytes with what was typed.
 * Each test makes its own user, so Mine sees only that test's records.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using rentaLix.Views;
using Server;
using Xunit;
using Screen = Phone.Screen;

namespace PrisaNex.Tests
{
    public class AddPossessionTests
    {
        // A picture file that the phone's camera hands over: any small file will do.
        internal static string Picture(string text)
        {
            // A new GUID in each name means two calls never share a file, so one test's picture
            // text cannot overwrite another's.
            var path = Path.Combine(Path.GetTempPath(), "prisanex-" + Guid.NewGuid().ToString("N") + ".jpg");
            // File.WriteAllText writes UTF-8 by default, so the tests can decode Picture.Data with
            // Encoding.UTF8 and get back exactly this text.
            File.WriteAllText(path, text);
            return path;
        }

        // The phone, signed in as the user, on HomePage with the two-step reminder put off.

        // From the dashboard's shortcut to the add page, a picture handed over on each tile (by the number of its icon).
        internal static void TakePictures(Phone.Session phone, string shortcut, string[] pictures, params int[] tiles)
        {
            phone.Do("tap menu");
            phone.Do("tap " + shortcut);
            // Tiles and pictures are paired by index. pictures needs at least as many entries as
            // tiles, and any extra pictures are never handed over.
            for (int i = 0; i < tiles.Length; i++)
            {
                phone.Do("tap " + tiles[i]);
                phone.Do("picture " + pictures[i]);
            }
        }

        /// <summary>
        /// Matches on OwnerId alone, so old-app records count too. ToArray takes a snapshot of the
        /// list at the moment of the call.
        /// </summary>
        internal static Possession[] Mine(User user) => TestServer.Instance.Store.Possessions.Where(p => p.OwnerId == user.Id).ToArray();

        // A tool with its two pictures and the scanned serial number is saved, and the server serves its picture back.
        [Fact]
        public void AToolIsSavedWithItsPictures()
        {
            var user = TestServer.NewUser();
            var phone = TestServer.SignIn(user);
            string front = Picture("drill front"), back = Picture("drill back");

            TakePictures(phone, "Tool", new[] { front, back }, 3, 6);
            phone.Do("tap Next");
            Assert.IsType<AddToolPage>(Screen.TopPage(phone.App));
            phone.Do("type Make bosch");
            phone.Do("tap 6");
            phone.Do("scan SN-4471-BX");
            phone.Do("type \"Enter description\" cordless drill");
            phone.Do("type \"Unique ID\" red dot on handle");
            // Save's result is the screen text, so the saved message is checked before OK
            // dismisses it.
            Assert.Contains("Tool details have been saved", phone.Do("tap Save"));
            phone.Do("tap OK");
            Assert.IsType<HomePage>(Screen.TopPage(phone.App));

            var tool = Assert.Single(Mine(user));
            // The expected values show what the app changes on the way: "bosch" is stored as
            // "Bosch" and "cordless drill" as "Cordless drill", while the unique ID keeps its
            // case.
            Assert.Equal((3, "Bosch", "SN-4471-BX", "Cordless drill", "red dot on handle"), (tool.RecordType, tool.Maker, tool.IDNumber, tool.Description, tool.UniqueID));
            // Checks the order as well as the content: the picture from tile 3 comes first and the
            // one from tile 6 second.
            Assert.Equal(new[] { "drill front", "drill back" }, tool.Pictures.Select(p => Encoding.UTF8.GetString(p.Data)));
            phone.Do("tap menu");
            // Takes the first "picture <url>" on the possessions screen, which belongs to the
            // front picture. With no match, the group's value is empty and the request below
            // fails.
            var url = Regex.Match(phone.Do("tap My Possessions"), @"picture (http\S+)").Groups[1].Value;
            // .Result blocks until the download ends, so the test stays synchronous.
            Assert.Equal("drill front", new HttpClient().GetStringAsync(url).Result);
        }

        // A horse takes four pictures and a horse type from HorseTypeList, and is saved through SaveHorseDetails.
        [Fact]
        public void AHorseIsSavedWithFourPictures()
        {
            var user = TestServer.NewUser();
            var phone = TestServer.SignIn(user);
            // Each label becomes its own file through the Picture method group, in the order the
            // four tiles are tapped.
            var pictures = new[] { "near side", "off side", "head", "freeze mark" }.Select(Picture).ToArray();

            TakePictures(phone, "Horses", pictures, 3, 6, 10, 14);
            phone.Do("tap Next");
            phone.Do("tap 4");
            phone.Do("tap Cob");
            phone.Do("type Name Bramble");
            phone.Do("type \"Enter description\" bay gelding");
            phone.Do("type \"Enter unique description\" star on forehead");
            Assert.Contains("Horse details have been saved", phone.Do("tap Save"));

            var horse = Assert.Single(Mine(user));
            // Record type 2 is the horse type. TypeId 32 is the id this test expects for the Cob
            // choice, and the description's first letter is capitalised as with tools.
            Assert.Equal((2, 32, "Bramble", "Bay gelding"), (horse.RecordType, horse.TypeId, horse.Name, horse.Description));
            Assert.Equal(new[] { "near side", "off side", "head", "freeze mark" }, horse.Pictures.Select(p => Encoding.UTF8.GetString(p.Data)));
        }

        // Too few pictures, and each required field left empty, show the app's messages, and nothing is saved.
        [Fact]
        public void MissingPicturesAndFieldsAreRefused()
        {
            var user = TestServer.NewUser();
            var phone = TestServer.SignIn(user);
            string one = Picture("one"), two = Picture("two");

            // One picture out of the horse's four is enough to get the "click all images" refusal
            // at Next.
            TakePictures(phone, "Horses", new[] { one }, 3);
            Assert.Contains("Please click all images to continue.", phone.Do("tap Next"));
            phone.Do("tap OK");

            string screen;
            foreach (var (shortcut, messages) in new[]
            {
                ("Tool", new[] { "Fill in the description.", "Fill in the unique details." }),
                ("Tack", new[] { "Please select a tack type.", "Fill in the description.", "Fill in the unique details." }),
                ("Personal", new[] { "Please fill Name", "Fill in the description.", "Fill in the unique details." }),
                ("Pet", new[] { "Please select a pet type.", "Fill in the description.", "Fill in the unique details." }),
            })
            {
                // Each round starts again from the menu through TakePictures, so it does not
                // depend on which page the last round left open. One picture on tile 3 gets the
                // two-image message first.
                TakePictures(phone, shortcut, new[] { one }, 3);
                Assert.Contains("Please take two images.", phone.Do("tap Next"));
                phone.Do("tap OK");
                // Adding the second picture on tile 6 lets Next through, and Save with every field
                // empty must then show all of that record type's messages on one screen.
                phone.Do("tap 6");
                phone.Do("picture " + two);
                phone.Do("tap Next");
                screen = phone.Do("tap Save");
                Assert.All(messages, m => Assert.Contains(m, screen));
            }
            // The same two files are reused, because a horse needs four tiles and the content is
            // not checked here.
            TakePictures(phone, "Horses", new[] { one, two, one, two }, 3, 6, 10, 14);
            phone.Do("tap Next");
            screen = phone.Do("tap Save");
            Assert.All(new[] { "Please select a horse type.", "Fill in the description.", "Fill in the unique details." }, m => Assert.Contains(m, screen));
            // After all five attempts, no possession of any record type may reach the store.
            Assert.Empty(Mine(user));
        }

        // A possession with one picture gets a second slot on EditImagePage; the update keeps the first picture and adds the new one.
        [Fact]
        public void EditingPicturesKeepsThoseNotChanged()
        {
            var user = TestServer.NewUser();
            var store = TestServer.Instance.Store;
            Picture kept;
            // The record is added under lock(store), like the server's handlers. It is a record
            // type 1 possession with one picture and OldApp false. The collection initializer adds
            // to the Pictures list the class already creates, and kept holds that picture for the
            // identity check at the end.
            lock (store) store.Possessions.Add(new Possession { Id = store.NewPossessionId(), OwnerId = user.Id, RecordType = 1, TypeId = 5, Description = "Trailer", UniqueID = "Etched", Pictures = { (kept = store.NewPicture(Encoding.UTF8.GetBytes("old trailer"))) } });
            var phone = TestServer.SignIn(user);

            phone.Do("tap menu");
            phone.Do("tap My Possessions");
            phone.Do("tap 3");
            phone.Do("tap 3");
            phone.Do("tap 2");
            // Getting here confirms that the three numbered taps through My Possessions led to the
            // picture editor for this one record.
            Assert.IsType<EditImagePage>(Screen.TopPage(phone.App));
            phone.Do("tap 6");
            phone.Do("picture " + Picture("new side"));
            phone.Do("tap Next");
            Assert.Contains("Tack details are saved", phone.Do("tap Update"));

            var trailer = Assert.Single(Mine(user));
            // Assert.Same checks identity: the update kept the original Picture object rather than
            // an equal copy.
            Assert.Same(kept, trailer.Pictures[0]);
            // The new picture is added as the second one, after the picture that was kept.
            Assert.Equal("new side", Encoding.UTF8.GetString(trailer.Pictures[1].Data));
        }
    }
}
