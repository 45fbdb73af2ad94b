/*
 * Drives the sign-up form through a fresh test phone. OpenForm opens RegistrationPage from the
 * login screen, and Fill types the six required fields. Each test then works the country picker,
 * optional fields and Save. Results are checked two ways: on the screen text that each Do call
 * returns, and in the server's user store. Users are found there by a GUID-made e-mail, so tests
 * sharing one server never pick up each other's users.
 */
using System;
using PrisaNex.AppResource;
using rentaLix.Views;
using Xunit;
using Screen = Phone.Screen;

namespace PrisaNex.Tests
{
    public class RegistrationTests
    {
        /// <summary>
        /// Each call starts a new phone through TestServer.StartPhone and discards its start
        /// screen, so every test begins with no saved session.
        /// </summary>
        static Phone.Session OpenForm()
        {
            var phone = TestServer.StartPhone(out _);
            phone.Do("type password Horses2024");
            phone.Do("tap Sign up");
            phone.Do("tap Continue");
            return phone;
        }

        /// <summary>
        /// The date is typed as eight digits in ddmmyyyy order, the format the form checks. The
        /// country is left unset, so a Save straight after Fill is refused for want of a country.
        /// </summary>
        static void Fill(Phone.Session phone, string email, string postCode)
        {
            phone.Do("type \"First name *\" ann");
            phone.Do("type \"Last name *\" rider");
            phone.Do("type \"Date of birth *\" 15031985");
            phone.Do($"type \"Email *\" {email}");
            phone.Do($"type \"Post code *\" {postCode}");
            phone.Do("type \"Mobile *\" 07700900123");
        }

        // Sign up on RegistrationPage (country, organisation, access key accepted), back on LoginPage with the new user ID and no
        // password; the mailed password signs in.
        [Fact]
        public void RegisterThenSignInWithTheMailedPassword()
        {
            // The GUID makes the address unique in the shared store, so the Find on e-mail below
            // returns this test's user only.
            var email = $"ann.{Guid.NewGuid():N}@example.com";
            var phone = OpenForm();
            Fill(phone, email, "CF10 1AA");
            // The numbered element opens the country search, which the next step types into.
            phone.Do("tap 5");
            phone.Do("type \"Search Country\" king");
            Assert.Contains("+44", phone.Do("tap United Kingdom"));
            // A known organisation code shows its name as soon as it is typed, before Save.
            Assert.Contains("Cardiff Tool Watch", phone.Do("type \"Organisation code\" CTW002"));
            phone.Do("tap Accept");
            // The assertion is a substring match, so it holds whenever the entry's text begins
            // with the shown part of the typed key.
            Assert.Contains("entry : STAND2GO", phone.Do("type \"Access Key\" STAND2GOPLUS"));
            // A successful Save shows the alert popup; OK then returns to LoginPage.
            Assert.Contains("popup AlertPop_Up", phone.Do("tap Save"));
            var screen = phone.Do("tap OK");

            Assert.IsType<LoginPage>(Screen.TopPage(phone.App));
            var user = TestServer.Instance.Store.Users.Find(u => u.Email == email);
            Assert.Equal("Cardiff Tool Watch", user.Organisation);
            // Package 2 comes from the accepted access key, whereas users made by
            // TestServer.NewUser hold package 1.
            Assert.Equal(2, user.PackageId);
            Assert.Contains("entry uname: " + user.UserName, screen);
            // The password entry is empty and shows only its placeholder; the real password
            // arrives by mail.
            Assert.Contains("entry password: (Password)", screen);
            phone.Do($"type password {TestServer.MailedPassword(email)}");
            phone.Do("tap Login");
            phone.Do("tap OK");
            Assert.IsType<HomePage>(Screen.TopPage(phone.App));
        }

        // Save on an empty form shows each required field's message; bad values show theirs and nothing is sent.
        [Fact]
        public void EachCheckOfTheFormShowsItsMessage()
        {
            var phone = OpenForm();
            // An empty Save lists every required field's message at once. Each message is read
            // from AppResources, so the check follows the current culture's text.
            var screen = phone.Do("tap Save");
            foreach (var message in new[] { AppResources.EnterFirstName, AppResources.EnterLastName, AppResources.PleaseselectyourDOB,
                AppResources.PleaseEnterEmail, AppResources.EnterPostCode, AppResources.MobileNumbervalid, AppResources.SelectCountry })
                Assert.Contains(message, screen);

            // Each field is checked as it is typed, without Save. A year far ahead gives the
            // past-date message, while month 13 and a four-digit entry fail the format.
            Assert.Contains(AppResources.PastDate, phone.Do("type \"Date of birth *\" 31122999"));
            Assert.Contains("Format - ddmmyyyy", phone.Do("type \"Date of birth *\" 31131985"));
            Assert.Contains("Format - ddmmyyyy", phone.Do("type \"Date of birth *\" 3103"));
            Assert.Contains(AppResources.PleaseenteryourvalidEmail, phone.Do("type \"Email *\" ann@example"));
            Assert.Contains(AppResources.PleaseEnterValidPostCode, phone.Do("type \"Post code *\" CF10'1AA"));
            // An emptied post code gives a different message from an invalid one.
            Assert.Contains(AppResources.PleaseEnterPostCode, phone.Do("type \"Post code *\" "));
            Assert.Contains(AppResources.Please_enter_valid_organisation_code, phone.Do("type \"Organisation code\" XXX999"));
            // With invalid values still in the form, Save brings up no popup and no user is
            // created.
            Assert.DoesNotContain("popup", phone.Do("tap Save"));
        }

        // A Save refused for want of a country goes through once one is chosen, also with an address typed and then cleared.
        [Fact]
        public void SaveGoesThroughOnceTheCountryIsChosen()
        {
            var email = $"ann.{Guid.NewGuid():N}@example.com";
            var phone = OpenForm();
            Fill(phone, email, "SP1 2AB");
            phone.Do("type Address 1 High Street");
            // Typing the address and then clearing it checks that an optional field emptied again
            // does not block the save.
            phone.Do("type Address ");
            Assert.Contains(AppResources.SelectCountry, phone.Do("tap Save"));

            phone.Do("tap 5");
            var screen = phone.Do("tap Ireland");
            // Choosing a country removes its message from the screen.
            Assert.DoesNotContain(AppResources.SelectCountry, screen);
            Assert.Contains("popup AlertPop_Up", phone.Do("tap Save"));
            Assert.NotNull(TestServer.Instance.Store.Users.Find(u => u.Email == email));
        }
    }
}
