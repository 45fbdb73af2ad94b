using System;
using System.IO;
using System.Linq;
using System.Threading;
using Plugin.InAppBilling;
using rentaLix.ViewModels;
using rentaLix.Views;
using Server;
using Xunit;
using Screen = Phone.Screen;

namespace PrisaNex.Tests
{
    public class PackageTests
    {
        // My Account -> "Update subscription" opens SubscriptionPage with the packages and the store's prices.
        static string OpenPackages(Phone.Session phone)
        {
            phone.Do("tap Help");
            phone.Do("tap My Account");
            return phone.Do("tap Update subscription");
        }

        // Buying a package runs PrePaymentApi and the store's purchase; the store answers unpaid, so the package stays Free.
        [Fact]
        public void UnpaidPurchaseLeavesThePackage()
        {
            var user = TestServer.NewUser();
            var phone = TestServer.SignIn(user);
            var screen = OpenPackages(phone);
            // The price comes from the store, not from the server.
            Assert.Contains("Price : £4.99", screen);
            Assert.Contains("Total images : Unlimited", screen);

            phone.Do("tap 2");

            // Package 1 is Free: the unpaid purchase leaves it, and the payment intent stays
            // unused.
            Assert.Equal(1, user.PackageId);
            var intent = Assert.Single(TestServer.Instance.Store.Intents, i => i.UserId == user.Id);
            Assert.False(intent.Used);
            // No success overlay for an unpaid purchase.
            Assert.False(((SubscriptionPageViewModel)Screen.TopPage(phone.App).BindingContext).IsContentView);
        }

        // When a test makes the store return a purchase, PostPaymentApi upgrades the package and the page shows its success overlay.
        [Fact]
        public void StorePurchaseUpgradesThePackage()
        {
            var user = TestServer.NewUser();
            var phone = TestServer.SignIn(user);
            OpenPackages(phone);
            // Every purchase from here returns as Purchased, with a new order id and this user's
            // token.
            CrossInAppBilling.NextPurchase = id => new InAppBillingPurchase
            {
                Id = "GPA." + Guid.NewGuid().ToString("N"), ProductId = id, State = PurchaseState.Purchased,
                TransactionDateUtc = DateTime.UtcNow, PurchaseToken = "token-" + user.Id,
            };

            var screen = phone.Do("tap 2");

            // The second package is 3, shown as Tradesman.
            Assert.Equal(3, user.PackageId);
            Assert.Contains("Tradesman\n£ 4.99", screen);
            phone.Do("tap Done");
            OpenPackages(phone);
            // Only the user's own package is visible on the reopened page.
            var own = Assert.Single(((SubscriptionPageViewModel)Screen.TopPage(phone.App).BindingContext).Items, p => p.IsVisible);
            Assert.Equal(3, own.ToolAppPackageID);
        }

        // The access key: an empty one is stopped by the app, an unknown one is refused with the server's message.
        [Fact]
        public void AccessKeyIsCheckedBeforeAndByTheServer()
        {
            var user = TestServer.NewUser();
            var phone = TestServer.SignIn(user);
            OpenPackages(phone);

            // An empty key is stopped by the app before any request.
            Assert.Contains("Please enter Access Key", phone.Do("tap Submit"));
            phone.Do("tap OK");
            phone.Do("type \"Access Key\" NOSUCHKEY");
            Assert.Contains("The access key is not valid.", phone.Do("tap Submit"));
            // A refused key leaves the package unchanged.
            Assert.Equal(1, user.PackageId);
        }

        // With 8 of 10 pictures used, My Possessions shows them; a tool's 2 pictures still fit, a horse's 4 are stopped at Next.
        [Fact]
        public void AllowanceStopsAnAddThatWouldPassIt()
        {
            var user = TestServer.NewUser();
            var store = TestServer.Instance.Store;
            // 2 horses × 4 pictures = 8 of the 10 allowed.
            for (var h = 0; h < 2; h++)
            {
                var horse = new Possession { Id = store.NewPossessionId(), OwnerId = user.Id, RecordType = 2, Name = "Horse " + h, Created = DateTime.Now };
                for (var i = 0; i < 4; i++) horse.Pictures.Add(store.NewPicture(new byte[] { 1, 2, 3 }));
                store.Possessions.Add(horse);
            }
            var picture = Path.GetTempFileName();
            File.WriteAllText(picture, "photo");
            var phone = TestServer.SignIn(user);

            phone.Do("tap My Possessions");
            var possessions = (MyPossessionsPageViewModel)Screen.TopPage(phone.App).BindingContext;
            // The count message loads after the page opens; wait up to 3 s for it.
            SpinWait.SpinUntil(() => possessions.ItemCountMessage != null, 3000);
            Assert.Contains("Pictures used: 8/10", phone.Do("screen"));

            phone.Do("tap menu");
            phone.Do("tap Horses");
            phone.Do("tap 3");
            phone.Do($"picture {picture}");
            // Stopped at Next after one picture, as a horse counts 4: 8 + 4 = 12 > 10.
            Assert.Contains("You can not add more images", phone.Do("tap Next"));
            phone.Do("tap OK");

            phone.Do("tap menu");
            phone.Do("tap Tool");
            phone.Do("tap 3");
            phone.Do($"picture {picture}");
            phone.Do("tap 6");
            phone.Do($"picture {picture}");
            phone.Do("tap Next");
            // A tool's 2 pictures bring the total to exactly 10, which is still allowed.
            Assert.IsType<AddToolPage>(Screen.TopPage(phone.App));
        }
    }
}
