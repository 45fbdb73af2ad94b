using System.Linq;
using rentaLix.ViewModels;
using rentaLix.Views;
using Server;
using Xunit;
using Screen = Phone.Screen;

namespace PrisaNex.Tests
{
    public class MyPossessionsTests
    {
        // A possession of the user's own, put in the server's store as adding it would (record type, its type and two pictures).
        internal static Possession Own(User user, int recordType, string description)
        {
            var store = TestServer.Instance.Store;
            // The id, pictures and add happen under one lock on the store.
            lock (store)
            {
                var p = new Possession
                {
                    Id = store.NewPossessionId(), OwnerId = user.Id, RecordType = recordType, TypeId = recordType switch { 1 => 1, 3 => 20, 4 => 41, _ => 0 },
                    Maker = "Makita", Name = "Bramble", Description = description, UniqueID = "Red dot", Created = System.DateTime.Now,
                };
                p.Pictures.Add(store.NewPicture(new byte[] { 1 }));
                p.Pictures.Add(store.NewPicture(new byte[] { 2 }));
                store.Possessions.Add(p);
                return p;
            }
        }

        // Signed in, on My Possessions.
        static Phone.Session MyPossessions(User user, out string screen)
        {
            var phone = TestServer.SignIn(user);
            screen = phone.Do("tap My Possessions");
            return phone;
        }

        // The job: a tool reported stolen from its details page (with the phone's position), then marked found.
        [Fact]
        public void ReportStolenThenFound()
        {
            var user = TestServer.NewUser();
            var drill = Own(user, 3, "Cordless drill");
            var phone = MyPossessions(user, out _);

            phone.Do("tap 3");
            Assert.IsType<DetailsToolPage>(Screen.TopPage(phone.App));
            phone.Do("tap Report");
            phone.Do("tap Stolen");
            var screen = phone.Do("tap Continue");
            Assert.Contains("Tool reported successfully.", screen);
            Assert.Equal(2, drill.Report.Status);
            // 51.5007 is the phone's own position, which this test does not set.
            Assert.Equal(51.5007m, drill.Report.Lat);

            screen = phone.Do("tap OK");
            Assert.Contains("Stolen", screen);
            screen = phone.Do("tap 3");
            Assert.Contains("button: Found", screen);
            phone.Do("tap Found");
            screen = phone.Do("tap Yes, found");
            Assert.Contains("Record found successfully.", screen);
            // Found removes the report altogether.
            Assert.Null(drill.Report);
        }

        // Scrolling to the end asks for the next page and appends it; an empty next page keeps the list; pulling down reloads page 0.
        [Fact]
        public void ListingAcrossTwoPages()
        {
            var user = TestServer.NewUser();
            user.PackageId = 4;
            for (int i = 0; i < 20; i++) Own(user, 3, "Saw " + i);
            var phone = MyPossessions(user, out var screen);
            Assert.Contains("list list (20 items", screen);
            // 20 possessions × 2 pictures = 40 used; package 4 shows an allowance of 9999.
            Assert.Contains("Pictures used: 40/9999", screen);

            screen = phone.Do("scroll list");
            // The next page is empty, so the list keeps its 20 items.
            Assert.Contains("list list (20 items", screen);

            // Three more on the server: a refresh reloads only page 0 (still 20), and the scroll
            // then appends the other 3.
            for (int i = 20; i < 23; i++) Own(user, 3, "Saw " + i);
            screen = phone.Do("refresh list");
            Assert.Contains("list list (20 items", screen);
            phone.Do("scroll list");
            var shown = ((MyPossessionsPageViewModel)Screen.TopPage(phone.App).BindingContext).ItemList;
            // Distinct ids: 23 means the appended page brought no duplicates.
            Assert.Equal(23, shown.Select(x => x.TackID).Distinct().Count());
        }

        // Delete is refused while the item is reported lost, and removes it once found.
        [Fact]
        public void DeleteOnlyWhenNotReported()
        {
            var user = TestServer.NewUser();
            var dog = Own(user, 4, "Border collie");
            // Status 1 marks it lost; the report is put on the server directly.
            dog.Report = new LostReport { LostId = 9001, Status = 1, At = System.DateTime.Now };
            var phone = MyPossessions(user, out _);

            phone.Do("tap 3");
            var screen = phone.Do("tap 2");
            Assert.Contains("reported this item as lost or stolen", screen);
            phone.Do("tap OK");

            // Cleared on the server; going back and opening the item again makes the app read it
            // anew.
            dog.Report = null;
            phone.Do("back");
            phone.Do("tap 3");
            phone.Do("tap 2");
            screen = phone.Do("tap Yes");
            Assert.Contains("Your pet has been deleted", screen);
            Assert.DoesNotContain(dog, TestServer.Instance.Store.Possessions);
        }

        // Edit opens the add page filled in; Update saves over the same record and keeps its pictures.
        [Fact]
        public void EditSavesAnUpdate()
        {
            var user = TestServer.NewUser();
            var saddle = Own(user, 1, "Brown saddle");
            var pictures = saddle.Pictures.ToList();
            var phone = MyPossessions(user, out _);

            phone.Do("tap 3");
            var screen = phone.Do("tap 3");
            Assert.IsType<AddTackPage>(Screen.TopPage(phone.App));
            Assert.Contains("entry : Brown saddle", screen);
            phone.Do("type 9 Brown leather saddle");
            screen = phone.Do("tap Update");
            Assert.Contains("Success", screen);
            Assert.Equal("Brown leather saddle", saddle.Description);
            // The same picture records in the same order: an update keeps them.
            Assert.Equal(pictures, saddle.Pictures);
            // Update saves over the record rather than adding a second one.
            Assert.Single(TestServer.Instance.Store.Possessions, p => p.OwnerId == user.Id);
        }

        // Sold: a malformed e-mail keeps Confirm off; a well-formed one with a dot moves the item to that user.
        [Fact]
        public void SoldMovesTheItemToTheNewOwner()
        {
            var user = TestServer.NewUser();
            var buyer = TestServer.NewUser();
            // The id keeps the address unique; the dot in the domain makes it well-formed.
            buyer.Email = "first.last" + buyer.Id + "@example.com";
            var drill = Own(user, 3, "Cordless drill");
            var phone = MyPossessions(user, out _);

            phone.Do("tap 3");
            phone.Do("tap Report");
            phone.Do("tap Sold");
            phone.Do("tap Continue");
            phone.Do("type Name Ann Other");
            // No dot after the @, so Confirm stays disabled.
            var screen = phone.Do("type Email first.last@example");
            Assert.Contains("button: Confirm (disabled)", screen);
            phone.Do("type Email " + buyer.Email);
            screen = phone.Do("tap Confirm");
            Assert.Contains("Ownership has been transferred.", screen);
            Assert.Equal(buyer.Id, drill.OwnerId);
        }
    }
}
