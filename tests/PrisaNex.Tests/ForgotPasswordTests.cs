/*
 * Drives the forgot-password flow through a scripted phone session against the test server. Each
 * test types a user name on LoginPage, opens the forgot-password page, and moves on to TokenPage
 * and ResetPasswordPage by typing and tapping. Codes come from TestServer.MailedCode for the
 * user's e-mail. Results are checked on the page at the top of the navigation stack, on the text
 * shown after a command, and on the server's user record.
 */
using PrisaNex.AppResource;
using rentaLix.ViewModels;
using rentaLix.Views;
using Xunit;
using Screen = Phone.Screen;

namespace PrisaNex.Tests
{
    public class ForgotPasswordTests
    {
        /// <summary>
        /// The name goes into LoginPage's uname entry before the tap, and the tests rely on it
        /// being carried over: sending a code for "nobody0000" is refused without the name being
        /// typed again.
        /// </summary>
        static Phone.Session OpenForgotPassword(string username)
        {
            var phone = TestServer.StartPhone(out _);
            phone.Do($"type uname {username}");
            phone.Do("tap Forgot Password?");
            return phone;
        }

        // Forgot password -> mailed code -> new password twice -> LoginPage filled in; the new password signs in, the old one no longer does.
        [Fact]
        public void ResetWithTheMailedCodeThenSignIn()
        {
            var user = TestServer.NewUser();
            var phone = OpenForgotPassword(user.UserName);
            phone.Do("tap Send verification code");
            Assert.IsType<TokenPage>(Screen.TopPage(phone.App));
            phone.Do($"type \"Verification code\" {TestServer.MailedCode(user.Email)}");
            phone.Do("tap Next");
            Assert.IsType<ResetPasswordPage>(Screen.TopPage(phone.App));
            phone.Do("type \"New password\" Gallop2026");
            phone.Do("type \"Confirm password\" Gallop2026");
            phone.Do("tap Reset");

            var login = Screen.TopPage(phone.App);
            Assert.IsType<LoginPage>(login);
            // The reset must return LoginPage with both fields already filled, so the view model
            // is read directly.
            var vm = (LoginPageViewModel)login.BindingContext;
            Assert.Equal((user.UserName, "Gallop2026"), (vm.Username, vm.Password));
            // Horses2024 is the user's starting password, so signing in with it after the reset
            // must fail.
            phone.Do("type password Horses2024");
            Assert.Contains(AppResources.Failed, phone.Do("tap Login"));
            phone.Do("tap OK");
            phone.Do("type password Gallop2026");
            phone.Do("tap Login");
            phone.Do("tap OK");
            Assert.IsType<HomePage>(Screen.TopPage(phone.App));
        }

        // The server refuses an unknown user ID, and a wrong code given through "Already have a verification code", with its own message.
        [Fact]
        public void UnknownUserAndWrongCodeAreRefused()
        {
            var user = TestServer.NewUser();
            var phone = OpenForgotPassword("nobody0000");
            Assert.Contains("There is no account with this user ID.", phone.Do("tap Send verification code"));
            phone.Do("tap OK");

            // The existing-code path goes straight to TokenPage without sending a code, so this
            // name replaces "nobody0000" first.
            phone.Do($"type \"Username\" {user.UserName}");
            phone.Do("tap Already have a verification code");
            Assert.IsType<TokenPage>(Screen.TopPage(phone.App));
            phone.Do("type \"Verification code\" 000000");
            Assert.Contains("The user ID or verification code is not correct", phone.Do("tap Next"));
            // A refused code leaves TokenPage on top, so the user can try again.
            Assert.IsType<TokenPage>(Screen.TopPage(phone.App));
        }

        // On ResetPasswordPage a weak password and two that differ are refused with their messages; offline, Cancel still goes back.
        [Fact]
        public void WeakOrDifferentPasswordsAreRefused()
        {
            var user = TestServer.NewUser();
            var phone = OpenForgotPassword(user.UserName);
            phone.Do("tap Send verification code");
            phone.Do($"type \"Verification code\" {TestServer.MailedCode(user.Email)}");
            phone.Do("tap Next");

            phone.Do("type \"New password\" gallop");
            Assert.Contains(AppResources.Passwordistooweak, phone.Do("tap Reset"));
            phone.Do("tap OK");
            phone.Do("type \"New password\" Gallop2026");
            // The mismatch message already shows while the confirmation is typed, before Reset is
            // tapped.
            Assert.Contains(AppResources.ConfirmpasswordSame, phone.Do("type \"Confirm password\" Gallop2025"));
            Assert.Contains(AppResources.PasswordConfirmPassworddonotmatch, phone.Do("tap Reset"));
            phone.Do("tap OK");
            // Neither refusal reached the server, so the starting password is unchanged.
            Assert.Equal("Horses2024", user.Password);

            // Cancel has to work with no connection; online is restored before the check so later
            // commands run normally.
            phone.Do("offline");
            phone.Do("tap Cancel");
            phone.Do("online");
            Assert.IsType<TokenPage>(Screen.TopPage(phone.App));
        }
    }
}
