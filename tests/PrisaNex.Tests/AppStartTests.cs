using System;
using PrisaNex.Model;
using rentaLix;
using rentaLix.Views;
using Xunit;
using Screen = Phone.Screen;

namespace PrisaNex.Tests
{
    public class AppStartTests
    {
        // Started as the phone starts it, with no saved session, the app shows LoginPage.
        [Fact]
        public void TheAppOpensOnTheLoginPage()
        {
            var phone = TestServer.StartPhone(out var screen);

            Assert.IsType<LoginPage>(Screen.TopPage(phone.App));
            Assert.Contains("entry uname", screen);
            Assert.Contains("entry password", screen);
            Assert.Contains("button: Login", screen);
        }

        // Signing in through LoginPage's view model ends on HomePage inside the dashboard, with the type lists stored offline.
        [Fact]
        public void SignInEndsOnHomePage()
        {
            var user = TestServer.NewUser();
            var phone = TestServer.StartPhone(out _);

            phone.Do($"type uname {user.UserName}");
            phone.Do($"type password {user.Password}");
            phone.Do("tap Login");

            Assert.IsType<HomePage>(Screen.TopPage(phone.App));
            Assert.IsType<DashBoardPage>(phone.App.MainPage);
            Assert.True(App.Database.Table<ItemModel>().CountAsync().Result > 0);
        }

        // With two-step sign-in on, a wrong code is refused and the mailed one goes on to HomePage.
        [Fact]
        public void TwoStepSignInNeedsTheMailedCode()
        {
            var user = TestServer.NewUser();
            user.TwoStep = 2;
            var phone = TestServer.StartPhone(out _);
            phone.Do($"type uname {user.UserName}");
            phone.Do($"type password {user.Password}");
            var screen = phone.Do("tap Login");
            Assert.True(screen.Contains("popup otpPopup"), screen);

            phone.Do("type Code 000000");
            screen = phone.Do("tap OK");
            Assert.Contains("Failed", screen);
            Assert.IsType<LoginPage>(Screen.TopPage(phone.App));

            phone.Do("tap OK");
            phone.Do($"type Code {TestServer.MailedCode(user.Email)}");
            phone.Do("tap OK");
            Assert.IsType<HomePage>(Screen.TopPage(phone.App));
        }

        // An expired password (ErrorCode 6) leads to ResetPasswordPage; the new password then signs in.
        [Fact]
        public void ExpiredPasswordIsResetThenSignsIn()
        {
            var user = TestServer.NewUser();
            user.PasswordSetAt = DateTime.Now.AddYears(-2);
            var phone = TestServer.StartPhone(out _);
            phone.Do($"type uname {user.UserName}");
            phone.Do($"type password {user.Password}");
            phone.Do("tap Login");
            Assert.IsType<ResetPasswordPage>(Screen.TopPage(phone.App));

            phone.Do("tap OK");
            phone.Do("type \"New password\" Saddle2026");
            phone.Do("type \"Confirm password\" Saddle2026");
            phone.Do("tap Reset");
            Assert.IsType<LoginPage>(Screen.TopPage(phone.App));
            Assert.Equal("Saddle2026", user.Password);

            phone.Do("type password Saddle2026");
            phone.Do("tap Login");
            Assert.IsType<HomePage>(Screen.TopPage(phone.App));
        }
    }
}
