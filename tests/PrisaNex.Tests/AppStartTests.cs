using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using PrisaNex.Model;
using rentaLix;
using rentaLix.Views;
using Xamarin.Essentials;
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

        // Signing in through LoginPage's view model ends on HomePage inside the dashboard, with the type lists stored offline;
        // the password is kept in secure storage, not in the preferences, also when "Remember me" is touched.
        [Fact]
        public void SignInEndsOnHomePage()
        {
            var user = TestServer.NewUser();
            var phone = TestServer.StartPhone(out _);

            phone.Do($"type uname {user.UserName}");
            phone.Do($"type password {user.Password}");
            // Touching Remember me twice goes through both of its states; the password must still
            // stay out of the preferences.
            phone.Do("tap 6");
            phone.Do("tap 6");
            phone.Do("tap Login");

            Assert.IsType<HomePage>(Screen.TopPage(phone.App));
            Assert.IsType<DashBoardPage>(phone.App.MainPage);
            Assert.True(App.Database.Table<ItemModel>().CountAsync().Result > 0);
            // Expected: empty in the preferences, and the password in secure storage.
            Assert.Equal(("", user.Password), (Preferences.Get("Password", ""), SecureStorage.GetAsync("Password").Result));
        }

        // Reopened with its session, the app signs in again with the password that it keeps, also when the server
        // answers the version check with no data.
        [Fact]
        public void ReopenedAppSignsInWhenTheVersionCheckFails()
        {
            var user = TestServer.NewUser();
            var phone = TestServer.SignIn(user);
            phone.Do("close");
            // Disposing the listener at the end of the test makes GetContextAsync throw, which
            // ends the relay loop.
            using var server = ServerFailingTheVersionCheck(out var url);
            Environment.SetEnvironmentVariable("PRISANEX_SERVER", url);
            try
            {
                phone.Do("reopen");
            }
            finally { Environment.SetEnvironmentVariable("PRISANEX_SERVER", TestServer.Instance.BaseUrl); }

            Assert.IsType<HomePage>(Screen.TopPage(phone.App));
            Assert.Equal(("", user.Password), (Preferences.Get("Password", ""), SecureStorage.GetAsync("Password").Result));
        }

        // A server in front of the stand-in that passes every call on, but answers the version check as a failing server does.
        static HttpListener ServerFailingTheVersionCheck(out string url)
        {
            // Port 0 asks the system for a free port. It is released at once so HttpListener can
            // bind it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            url = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/";
            free.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var client = new HttpClient();
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext ctx;
                    try { ctx = await listener.GetContextAsync(); } catch (Exception) { return; }
                    byte[] body = System.Text.Encoding.UTF8.GetBytes("{\"ErrorCode\":3,\"ErrorMessage\":\"The server could not do this\",\"Data\":null}");
                    if (!ctx.Request.Url.AbsolutePath.EndsWith("/CheckLatestAppVersionAsync"))
                    {
                        var request = new HttpRequestMessage(new HttpMethod(ctx.Request.HttpMethod), TestServer.Instance.BaseUrl.TrimEnd('/') + ctx.Request.Url.PathAndQuery);
                        if (ctx.Request.HasEntityBody)
                            request.Content = new StreamContent(ctx.Request.InputStream);
                        request.Headers.TryAddWithoutValidation("Authorization", ctx.Request.Headers["Authorization"]);
                        var response = await client.SendAsync(request);
                        body = await response.Content.ReadAsByteArrayAsync();
                        ctx.Response.ContentType = response.Content.Headers.ContentType?.ToString();
                    }
                    await ctx.Response.OutputStream.WriteAsync(body);
                    ctx.Response.Close();
                }
            });
            return listener;
        }

        // With two-step sign-in on, a wrong code is refused and the mailed one goes on to HomePage.
        [Fact]
        public void TwoStepSignInNeedsTheMailedCode()
        {
            var user = TestServer.NewUser();
            // 2 is the value that HomePageOffersTwoStepSignIn sees set after choosing e-mail.
            user.TwoStep = 2;
            var phone = TestServer.StartPhone(out _);
            phone.Do($"type uname {user.UserName}");
            phone.Do($"type password {user.Password}");
            var screen = phone.Do("tap Login");
            // The screen is passed as the failure message, so a missing popup shows what was on
            // screen.
            Assert.True(screen.Contains("popup otpPopup"), screen);

            phone.Do("type Code 000000");
            screen = phone.Do("tap OK");
            Assert.Contains("Failed", screen);
            Assert.IsType<LoginPage>(Screen.TopPage(phone.App));

            // Dismisses the failure alert; the code popup is then used again.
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
            // A password set two years ago counts as expired, so sign-in answers with ErrorCode 6.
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

            // The user name is still filled in, so only the new password is typed.
            phone.Do("type password Saddle2026");
            phone.Do("tap Login");
            Assert.IsType<HomePage>(Screen.TopPage(phone.App));
        }
    }
}
