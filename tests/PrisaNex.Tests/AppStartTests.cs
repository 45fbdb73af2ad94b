using Phone;
using rentaLix.Views;
using Xunit;

namespace PrisaNex.Tests
{
    public class AppStartTests
    {
        // Started as the phone starts it, with no saved session, the app shows LoginPage.
        [Fact]
        public void TheAppOpensOnTheLoginPage()
        {
            _ = TestServer.Instance;
            var phone = new Session();

            var screen = phone.Start();

            Assert.IsType<LoginPage>(Screen.TopPage(phone.App));
            Assert.Contains("entry uname", screen);
            Assert.Contains("entry password", screen);
            Assert.Contains("button: Login", screen);
        }
    }
}
