/*
 * Covers the ANPR vehicle report and the Dodgy Gear list against the shared server. Photo writes
 * text into a temporary .jpg, and the plate the app reads comes from that text. Reported puts a
 * possession with a lost report straight into the store. Results are checked on the screen text
 * and in the store's messages. Each test signs in fresh users, so lookups by user ID find only
 * that test's data.
 */
using System;
using System.IO;
using System.Linq;
using PrisaNex.AppResource;
using rentaLix.ViewModels;
using Server;
using Xunit;
using Screen = Phone.Screen;

namespace PrisaNex.Tests
{
    public class VehicleTests
    {
        /// <summary>
        /// A GUID file name gives every call its own file; the file is left in the temp folder.
        /// </summary>
        static string Photo(string text)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Vehicle reports are messages of TypeID 3 to the user. Single throws on none or more than
        /// one, so each test checks exactly one report for its fresh user.
        /// </summary>
        static Message VehicleReport(User user) => TestServer.Instance.Store.Messages.Single(m => m.ToId == user.Id && m.TypeID == 3);

        // ANPR from HomePage: the plate read from the photo, the DVLA check, and the report saved with the phone's position.
        [Fact]
        public void PlateReadCheckedAndSaved()
        {
            var user = TestServer.NewUser();
            var phone = TestServer.SignIn(user);

            phone.Do("tap ANPR");
            phone.Do("tap OK");
            // The picture command hands the file to the camera prompt that ANPR opened.
            var screen = phone.Do("picture " + Photo("rear view KD65 HRS trailer"));
            Assert.Contains("entry Plate: KD65 HRS", screen);
            phone.Do("tap DVLA check");
            screen = phone.Do("tap Continue");
            Assert.Contains("IFOR WILLIAMS", screen);
            // The tax status is shown together with its display colour.
            Assert.Contains("SORN (on #FFF9A825)", screen);
            screen = phone.Do("tap Save");

            Assert.Contains("popup SVehicleSavePopup", screen);
            Assert.Contains("HB511", screen);
            var report = VehicleReport(user);
            Assert.Contains("Registration KD65 HRS. IFOR WILLIAMS HB511", report.Body);
            // The same latitude is asserted on the owner-contact message further down.
            Assert.Equal(51.5007m, report.Lat);
            // The export records whether the plate came from the photo or was typed.
            Assert.Contains("Plate read from the photo: yes", report.Export);
        }

        // No plate in the photo: the plate is typed, the DVLA check finds no record, and then notes are required.
        [Fact]
        public void UnreadPlateIsTypedAndNeedsNotesWithoutARecord()
        {
            var user = TestServer.NewUser();
            var phone = TestServer.SignIn(user);
            phone.Do("tap ANPR");
            phone.Do("tap OK");
            var screen = phone.Do("picture " + Photo("a hedge"));
            Assert.Contains("Unable to identify registration number", screen);
            phone.Do("tap OK");
            phone.Do("type Plate GH71 PQR");
            phone.Do("tap DVLA check");
            screen = phone.Do("tap Continue");
            Assert.Contains("No DVLA record found", screen);
            // With no DVLA record, Save is refused until notes are typed. The store holds no
            // report meanwhile, so VehicleReport finds exactly one after the second Save.
            phone.Do("tap Add notes");

            screen = phone.Do("tap Save");
            Assert.Contains("Please fill in the notes.", screen);
            Assert.DoesNotContain(TestServer.Instance.Store.Messages, m => m.ToId == user.Id && m.TypeID == 3);
            phone.Do("tap OK");
            phone.Do("type Notes blue van, no windows");
            screen = phone.Do("tap Save");

            Assert.Contains("Notes : blue van, no windows", screen);
            var report = VehicleReport(user);
            Assert.Contains("No vehicle record found", report.Body);
            Assert.Contains("typed by the user", report.Export);
        }

        /// <summary>
        /// Builds a possession of the given record type for the owner, with type 1 and a status-2
        /// lost report dated one day back. The add holds the same lock on the store as the cleanup
        /// in the paging test.
        /// </summary>
        static Possession Reported(Store store, User owner, int recordType, string description)
        {
            var p = new Possession
            {
                Id = store.NewPossessionId(), OwnerId = owner.Id, RecordType = recordType, TypeId = 1, Maker = "Makita", Description = description,
                Report = new LostReport { LostId = store.NewLostId(), Status = 2, At = DateTime.Now.AddDays(-1) },
            };
            lock (store) store.Possessions.Add(p);
            return p;
        }

        // Dodgy gear: a stolen personal item of another user, its details, sharing its picture when it has none, and Contact
        // owner reaching the owner's inbox.
        [Fact]
        public void ContactingAnOwnerReachesTheirInbox()
        {
            var store = TestServer.Instance.Store;
            var owner = TestServer.NewUser();
            // Record type 5 is listed under Personal, and 3 under Tool.
            var item = Reported(store, owner, 5, "Silver pocket watch");
            var phone = TestServer.SignIn(TestServer.NewUser());
            phone.Do("tap Dodgy Gear");
            phone.Do("tap 2");
            phone.Do("tap Personal");
            var screen = phone.Do("tap 5");
            Assert.Contains("Description : Silver pocket watch", screen);
            phone.Do("tap Share");
            // The item has no picture, so sharing its picture ends with the error message.
            Assert.Contains(AppResources.Somthingwentwrong, phone.Do("tap Picture"));
            phone.Do("tap OK");

            phone.Do("tap Contact the Owner");
            phone.Do("type Name Ann Finder");
            phone.Do("type Nots It is on sale at the market");
            screen = phone.Do("type Mobile 07700");
            // Send stays disabled while the mobile number is short; the full number enables it.
            Assert.Contains("button: Send (disabled)", screen);
            phone.Do("type Mobile 07700900999");
            screen = phone.Do("tap Send");

            Assert.Contains("notified the owner of this Personal.", screen);
            // The owner is fresh, so their only message is the one just sent.
            var message = store.Messages.Single(m => m.ToId == owner.Id);
            Assert.Contains("It is on sale at the market", message.Body);
            Assert.Equal("07700900999", message.ContactNo);
            Assert.Equal(51.5007m, message.Lat);
        }

        // Closing a search lists every item again, each once.
        [Fact]
        public void ClosingASearchListsEachItemOnce()
        {
            var store = TestServer.Instance.Store;
            var owner = TestServer.NewUser();
            Reported(store, owner, 3, "Blue drill");
            var phone = TestServer.SignIn(TestServer.NewUser());
            phone.Do("tap Dodgy Gear");
            var vm = (DodgyGearViewModel)Screen.TopPage(phone.App).BindingContext;
            // The count is taken before searching, as the total that closing the search must
            // restore.
            int all = vm.ItemList.Count;

            vm.SerachText = "Blue drill";   // as the search entry's binding sets it
            Assert.Contains("list list (1 items", phone.Do("screen"));
            vm.SearchCloseCommand.Execute();
            phone.Do("screen");
            // Comparing distinct LostIds with the item count shows that no item is listed twice.
            Assert.Equal(all, vm.ItemList.Select(i => i.LostId).Distinct().Count());
            Assert.Equal(all, vm.ItemList.Count);
        }

        // Picking a type after scrolling starts paging again from the first page, so the next page still loads.
        [Fact]
        public void TypeFilterAfterScrollingStillPages()
        {
            var store = TestServer.Instance.Store;
            var owner = TestServer.NewUser();
            // Forty-five tools fill more than two pages of 20.
            var tools = Enumerable.Range(0, 45).Select(i => Reported(store, owner, 3, "drill " + i)).ToList();
            try
            {
                var phone = TestServer.SignIn(TestServer.NewUser());
                phone.Do("tap Dodgy Gear");
                phone.Do("scroll list");
                phone.Do("scroll list");
                // The type filter is picked only after two scrolls have loaded later pages.
                phone.Do("tap 2");
                Assert.Contains("list list (20 items", phone.Do("tap Tool"));
                // The filter restarts at one page of 20, so the next scroll brings the list to 40.
                Assert.Contains("list list (40 items", phone.Do("scroll list"));
            }
            finally
            {
                // Removes the seeded tools so that later tests' lists do not include them.
                lock (store) store.Possessions.RemoveAll(tools.Contains);
            }
        }
    }
}
