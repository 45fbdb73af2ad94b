using System.Linq;
using PrisaNex.AppResource;
using rentaLix.Helpers;
using rentaLix.ServiceConfiguration;
using rentaLix.ViewModels;
using rentaLix.Views;
using Server;
using Xamarin.Essentials;
using Xunit;
using Screen = Phone.Screen;

namespace PrisaNex.Tests
{
    // The menu, home, profile, edit details and delete account, from the phone after signing in.
    public class AccountTests
    {
        /// <summary>
        /// Sets the flag before the phone starts, so HomePage reads it when it first shows. The
        /// default true puts off the two-step offer; HomePageOffersTwoStepSignIn passes askTwoStep
        /// to see the offer.
        /// </summary>
        internal static Phone.Session SignIn(User user, bool askTwoStep = false)
        {
            HomePageViewModel.IsFisrtTime = !askTwoStep;
            var phone = TestServer.StartPhone(out _);
            phone.Do("online");
            phone.Do($"type uname {user.UserName}");
            phone.Do($"type password {user.Password}");
            phone.Do("tap Login");
            return phone;
        }

        /// <summary>
        /// Signs the user in and ends on EditUserDetailsPage, by way of Help, My Account and Edit
        /// Profile.
        /// </summary>
        static Phone.Session OnEditPage(User user)
        {
            var phone = SignIn(user);
            phone.Do("tap Help");
            phone.Do("tap My Account");
            phone.Do("tap Edit Profile");
            return phone;
        }

        // The menu shows the unread count and opens the picture page of its record type, a tile opens its page,
        // and offline a page that needs the network shows the alert instead.
        [Fact]
        public void MenuAndTilesOpenTheirPages()
        {
            var user = TestServer.NewUser();
            var phone = SignIn(user);
            // Posted after sign-in, so the count is read when the menu opens and shows "Message
            // 1".
            TestServer.Instance.Store.Post(Store.Support, user.Id, 2, "Welcome", "Hello");

            Assert.Contains("Message 1", phone.Do("tap menu"));
            phone.Do("tap Tool");
            var pictures = Assert.IsType<PetImagePage>(Screen.TopPage(phone.App));
            Assert.Equal(Constants.GenericToolType.Tool, ((PetImageViewModel)pictures.BindingContext).ttype);

            phone.Do("tap menu");
            phone.Do("tap Home");
            phone.Do("tap Help");
            Assert.IsType<AccountAndSettings>(Screen.TopPage(phone.App));

            phone.Do("offline");
            phone.Do("tap menu");
            var screen = phone.Do("tap Message");
            phone.Do("online");
            Assert.Contains(AppResources.InternetMessage, screen);
        }

        // With two-step sign-in off, HomePage offers it; e-mail turns it on at the server.
        [Fact]
        public void HomePageOffersTwoStepSignIn()
        {
            var user = TestServer.NewUser();
            var phone = SignIn(user, askTwoStep: true);

            phone.Do("tap " + AppResources.Enableit);
            phone.Do("tap Email");
            Assert.Contains(AppResources.Two_step_verification_enabled_successfully, phone.Do("tap OK"));
            Assert.Equal(2, user.TwoStep);
        }

        // My account shows the server's details; edited ones are saved, shown, and are the ones the Emergency page dials.
        [Fact]
        public void EditedProfileIsShownAndDialled()
        {
            var user = TestServer.NewUser();
            // Numbers are kept without their prefix and shown with it, so "7700900201" appears as
            // "+447700900201".
            user.EmergencyNo1 = "7700900201";
            var phone = SignIn(user);
            phone.Do("tap Help");
            var screen = phone.Do("tap My Account");
            Assert.Contains(user.Email, screen);
            Assert.Contains("+447700900201", screen);

            phone.Do("tap Edit Profile");
            phone.Do("type \"Address\" 4 mill lane, salisbury");
            phone.Do("type \"Post code\" SP1 2AB");
            phone.Do("type \"Emergency number 1\" 7700900999");
            phone.Do("type \"Organisation code\" WHW001");
            phone.Do("tap Accept");
            phone.Do("tap Update");
            screen = phone.Do("tap OK");

            Assert.IsType<MyProfilePage>(Screen.TopPage(phone.App));
            // The address typed in lower case comes back with each word capitalised.
            Assert.Contains("4 Mill Lane, Salisbury", screen);
            Assert.Contains("+447700900999", screen);
            // The server resolves the code WHW001 to its organisation's name.
            Assert.Contains("Wiltshire Horse Watch", screen);
            // This is the number the Emergency page dials, so the edit must reach it as well as
            // the screen.
            Assert.Equal("+447700900999", CommanHelper.EmergencyNo1);
        }

        // An empty e-mail and a post code with other signs show their messages, and nothing is sent.
        [Fact]
        public void EditFormShowsItsMessages()
        {
            var user = TestServer.NewUser();
            var phone = OnEditPage(user);

            // The message shows as soon as the field is emptied, before Update is tapped.
            Assert.Contains(AppResources.PleaseEnterEmail, phone.Do("type \"Email\""));
            phone.Do("type \"Post code\" SP1#2AB");
            var screen = phone.Do("tap Update");

            Assert.Contains(AppResources.PleaseEnterEmail, screen);
            Assert.Contains(AppResources.PleaseEnterValidPostCode, screen);
            Assert.IsType<EditUserDetailsPage>(Screen.TopPage(phone.App));
            // A null post code shows that the update never reached the server.
            Assert.Null(user.PostCode);
        }

        // After the country is changed, an organisation code is looked for among the new country's organisations.
        [Fact]
        public void OrganisationCodeOfTheNewCountryIsFound()
        {
            var phone = OnEditPage(TestServer.NewUser());
            // A United Kingdom code is entered first, so the later lookup passes only if it uses
            // the Ireland list.
            phone.Do("type \"Organisation code\" WHW001");
            phone.Do("tap Cancel");
            phone.Do("tap United Kingdom");
            phone.Do("tap Ireland");

            var screen = phone.Do("type \"Organisation code\" KRW004");
            Assert.Contains("Kildare Rural Watch", screen);
            Assert.DoesNotContain(AppResources.Please_enter_valid_organisation_code, screen);
        }

        // Deleting the account removes it at the server, ends the session and shows LoginPage outside the menu.
        [Fact]
        public void DeletedAccountEndsTheSession()
        {
            var user = TestServer.NewUser();
            var phone = SignIn(user);
            phone.Do("tap Help");
            phone.Do("tap My Account");
            phone.Do("tap Delete");
            phone.Do("tap Yes");
            // Deletion asks for confirmation twice.
            phone.Do("tap Yes");

            Assert.Null(TestServer.Instance.Store.UserByName(user.UserName));
            Assert.IsType<LoginPage>(Screen.TopPage(phone.App));
            Assert.Null(Screen.Menu(phone.App));
            // The stored access token is cleared as well as the server session.
            Assert.Equal("", Preferences.Get("access_token", ""));

            // The deleted user's credentials must leave the phone on LoginPage.
            phone.Do("tap OK");
            phone.Do($"type uname {user.UserName}");
            phone.Do($"type password {user.Password}");
            phone.Do("tap Login");
            Assert.IsType<LoginPage>(Screen.TopPage(phone.App));
        }

        // A refused deletion shows the server's reason.
        [Fact]
        public void RefusedDeletionShowsTheReason()
        {
            var user = TestServer.NewUser();
            var phone = SignIn(user);
            phone.Do("tap Help");
            phone.Do("tap My Account");
            phone.Do("tap Delete");
            phone.Do("tap Yes");
            var sessions = TestServer.Instance.Store.Sessions;
            // ToList copies the tokens first, because removing from the collection while
            // enumerating it would throw. The sessions end between the two confirmations, so the
            // delete call arrives without a live session.
            foreach (var token in sessions.Where(s => s.Value == user.Id).Select(s => s.Key).ToList()) sessions.Remove(token);

            Assert.Contains(Reply.SessionEnded, phone.Do("tap Yes"));
            // A refused delete leaves the user in the store.
            Assert.NotNull(TestServer.Instance.Store.UserByName(user.UserName));
        }
    }
}

