/*
 * Calls WebServiceManager directly, without any phone screens. SignupApi registers a user with a
 * unique e-mail, and the password is read from the mail the server sent. UserLoginAsync then runs
 * twice: once with that password plus one extra character, and once with it exactly.
 */
using System;
using System.Threading.Tasks;
using PrisaNex.Model;
using rentaLix.ServiceConfiguration;
using Xunit;

namespace PrisaNex.Tests
{
    public class WebServiceManagerTests
    {
        // Sign up through the app's web service layer, then sign in with the password that the server mailed; a wrong one is refused.
        [Fact]
        public async Task SignUpThenSignInWithTheMailedPassword()
        {
            // Reading Instance starts the shared server, which sets PRISANEX_SERVER before the
            // manager is created.
            _ = TestServer.Instance;
            var manager = new WebServiceManager();
            var email = $"ann.{Guid.NewGuid():N}@example.com";

            var signup = await manager.SignupApi(new SingupModel
            {
                FName = "Ann", LName = "Rider", strDOB = "15031985", Email = email, MobileNumber = "07700900123",
                PostCode = "SP1 2AB", Address = "1 High Street", CountryId = 1, AppName = AppNames.PrisaNex
            });
            Assert.True(signup.IsSuccess, signup.ErrorMessage);
            var password = TestServer.MailedPassword(email);

            var wrong = await manager.UserLoginAsync(new AccountModelReq { Username = signup.Data.Username, Password = password + "x", AppName = AppNames.PrisaNex });
            var login = await manager.UserLoginAsync(new AccountModelReq { Username = signup.Data.Username, Password = password, AppName = AppNames.PrisaNex });

            // A refused login carries an error message, and an accepted one carries an access
            // token.
            Assert.False(wrong.IsSuccess);
            Assert.False(string.IsNullOrEmpty(wrong.ErrorMessage));
            Assert.True(login.IsSuccess, login.ErrorMessage);
            Assert.False(string.IsNullOrEmpty(login.Data.access_token));
        }
    }
}
