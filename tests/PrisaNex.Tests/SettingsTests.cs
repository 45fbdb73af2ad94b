using System.Globalization;
using PrisaNex.AppResource;
using rentaLix.ViewModels;
using rentaLix.Views;
using Server;
using Xamarin.Essentials;
using Xunit;
using Screen = Phone.Screen;

namespace PrisaNex.Tests
{
    // Account and settings: change password, two-step sign-in, language, help.
    public class SettingsTests
    {
        /// <summary>
        /// Help opens a menu, and Change Password opens the page that also carries the two-step
        /// label.
        /// </summary>
        static Phone.Session OnChangePassword(User user)
        {
            var phone = AccountTests.SignIn(user);
            phone.Do("tap Help");
            phone.Do("tap Change Password");
            return phone;
        }

        static string Change(Phone.Session phone, string current, string password, string confirm)
        {
            phone.Do($"type \"Current password\" {current}");
            phone.Do($"type \"New password\" {password}");
            phone.Do($"type \"Confirm password\" {confirm}");
            return phone.Do("tap Save");
        }

        // The changed password is the server's and the app's (in secure storage, not the preferences), and the login page it leads to signs in with it.
        [Fact]
        public void ChangedPasswordSignsIn()
        {
            var user = TestServer.NewUser();
            var phone = OnChangePassword(user);

            Assert.Contains(AppResources.Yourpasswordhasbeenchanged, Change(phone, "Horses2024", "Saddle2026", "Saddle2026"));
            Assert.Equal("Saddle2026", user.Password);
            // The new password goes to secure storage only, and the "Password" preference stays
            // empty.
            Assert.Equal(("", "Saddle2026"), (Preferences.Get("Password", ""), SecureStorage.GetAsync("Password").Result));

            // OK leads to the login page, and Login is tapped without typing, so the stored new
            // password is what signs in.
            phone.Do("tap OK");
            phone.Do("tap Login");
            Assert.IsType<HomePage>(Screen.TopPage(phone.App));
        }

        // A weak password, two that differ and a wrong current one are refused in the app; the server's refusal shows its message.
        [Fact]
        public void RefusedPasswordChangesShowWhy()
        {
            var user = TestServer.NewUser();
            var phone = OnChangePassword(user);

            Assert.Contains(AppResources.Passwordistooweak, Change(phone, "Horses2024", "saddle", "saddle"));
            // The weak-password message has to be dismissed with OK before the next attempt.
            phone.Do("tap OK");
            Assert.Contains(AppResources.ConfirmpasswordSame, Change(phone, "Horses2024", "Saddle2026", "Saddle2025"));
            Assert.Contains(AppResources.CurrentPasswordisnotvalid, Change(phone, "Horses2023", "Saddle2026", "Saddle2026"));

            // The app's local check still passes with Horses2024, so the refusal comes from the
            // server. Its message is shown, and the server keeps its own password.
            user.Password = "Changed2025";   // changed meanwhile on another phone
            Assert.Contains("The current password is not correct.", Change(phone, "Horses2024", "Saddle2026", "Saddle2026"));
            Assert.Equal("Changed2025", user.Password);
        }

        // The label shows the server's state; tapping it turns two-step sign-in on (by e-mail), then off.
        [Fact]
        public void TwoStepSwitch()
        {
            var user = TestServer.NewUser();
            var phone = OnChangePassword(user);
            Assert.Contains("Two step verification: Disabled", phone.Do("screen"));

            phone.Do("tap Two step verification: Disabled");
            phone.Do("tap Yes");
            phone.Do("tap Email");
            phone.Do("tap OK");
            // Choosing Email leaves 2 on the server, and turning it off below leaves 0.
            Assert.Equal(2, user.TwoStep);
            Assert.Contains("Two step verification: Enabled", phone.Do("tap OK"));

            phone.Do("tap Two step verification: Enabled");
            phone.Do("tap Yes");
            Assert.Equal(0, user.TwoStep);
            Assert.Contains("Two step verification: Disabled", phone.Do("tap OK"));
        }

        // On the login screen, the chosen language sets the culture, the saved language and the label, and the typed
        // password stays in its entry without being left in the preferences; with none chosen (the saved one is not in
        // the list), Continue keeps the saved language.
        [Fact]
        public void LanguageIsChosenOrKept()
        {
            var phone = TestServer.StartPhone(out _);
            // Preferences and AppResources.Culture outlive the test. The finally block puts
            // English and the invariant culture back, or later tests would run in Welsh.
            try
            {
                phone.Do("type password Horses2024");
                phone.Do("tap Eng");
                phone.Do("tap Welsh");
                Assert.Contains("[1] Wel", phone.Do("tap Continue"));
                // The typed password survives the language change in the view model, and
                // PasswordTemp ends up empty.
                Assert.Equal(("Horses2024", ""), (((LoginPageViewModel)Screen.TopPage(phone.App).BindingContext).Password, Preferences.Get("PasswordTemp", "")));
                Assert.Equal(("Welsh", "cy", "cy"), (Preferences.Get("Country", ""), Preferences.Get("CountryCode", ""), AppResources.Culture.Name));

                // "Cymraeg" is not in the list, so nothing is chosen, and Continue must keep this
                // name and the code cy.
                Preferences.Set("Country", "Cymraeg");
                phone.Do("tap Wel");
                Assert.Contains("[1] Cym", phone.Do("tap Continue"));
                Assert.Equal(("Cymraeg", "cy"), (Preferences.Get("Country", ""), Preferences.Get("CountryCode", "")));
            }
            finally
            {
                Preferences.Set("Country", "English");
                Preferences.Set("CountryCode", "");
                AppResources.Culture = CultureInfo.InvariantCulture;
            }
        }

        // Help shows the user guide from the app's server, in the chosen language.
        [Fact]
        public void HelpShowsTheUserGuide()
        {
            var phone = AccountTests.SignIn(TestServer.NewUser());
            // CountryId is set before the guide opens, and it shows up as LanguageID=2 in the URL.
            Preferences.Set("CountryId", "2");
            phone.Do("tap Help");
            // The first Help opens the menu, and the second opens the guide.
            var screen = phone.Do("tap Help");
            Assert.Contains($"web view: {TestServer.Instance.BaseUrl}dornetor/Home/userguideapp?Roleid=44&LanguageID=2&", screen);
        }
    }
}
