using System;
using System.IO;
using System.Linq;
using System.Threading;
using rentaLix.ViewModels;
using rentaLix.Views;
using Server;
using Xamarin.Forms;
using Xunit;
using Screen = Phone.Screen;

namespace PrisaNex.Tests
{
    public class MessageTests
    {
        static MessageViewModel Messages(Phone.Session phone) => (MessageViewModel)Screen.TopPage(phone.App).BindingContext;

        /// <summary>
        /// Always from Support to the given user, with the same body.
        /// </summary>
        static Message FromSupport(User user, string title) => TestServer.Instance.Store.Post(Store.Support, user.Id, 3, title, "Registration AB12 CDE.");

        // A support message written on MessageSupportPage, with a picture from the gallery, is then in the sent box.
        [Fact]
        public void SupportMessageIsInTheSentBox()
        {
            var user = TestServer.NewUser();
            // Any file will do as the gallery picture; only that one is attached is checked.
            var picture = Path.GetTempFileName();
            File.WriteAllText(picture, "screenshot");
            var phone = TestServer.SignIn(user);
            phone.Do("tap Message");
            phone.Do("tap 2");
            phone.Do("tap 2");
            phone.Do("tap Issue");
            phone.Do("type 5 the map does not load");
            phone.Do("tap Use existing screenshot");
            phone.Do($"picture {picture}");
            Assert.Contains("Thank you for contacting support.", phone.Do("tap Send"));
            phone.Do("tap OK");
            phone.Do("tap Outbox");

            var sent = Assert.Single(Messages(phone).ItemList);
            Assert.Equal("Issue", sent.Title);
            // Typed in lower case, stored with a capital first letter.
            Assert.Equal("The map does not load", sent.Body);
            Assert.Single(sent.ImagePath);
        }

        // Send stops at the missing subject, then at the blank description, each with its message; nothing reaches the server.
        [Fact]
        public void SupportMessageNeedsSubjectAndText()
        {
            var user = TestServer.NewUser();
            var phone = TestServer.SignIn(user);
            phone.Do("tap Message");
            phone.Do("tap 2");

            Assert.Contains("Please select a subject.", phone.Do("tap Send"));
            phone.Do("tap 2");
            phone.Do("tap feed-back");
            // A description of spaces only counts as blank.
            phone.Do("type 5    ");
            Assert.Contains("Please enter a description.", phone.Do("tap Send"));
            Assert.IsType<MessageSupportPage>(Screen.TopPage(phone.App));
            // No message from this user reached the store by either refusal.
            Assert.DoesNotContain(TestServer.Instance.Store.Messages, m => m.FromId == user.Id);
        }

        // Opening an unread message marks it read on the server; back on the list it is no longer marked, and the menu shows no count.
        [Fact]
        public void OpeningAMessageMarksItRead()
        {
            var user = TestServer.NewUser();
            var message = FromSupport(user, "Suspicious vehicle");
            var phone = TestServer.SignIn(user);
            // The menu entry carries the unread count; it drops to no number once read.
            Assert.Contains("(icon Message) Message 1\n", phone.Do("tap menu"));
            phone.Do("tap Message 1");
            // Unread rows are LightGray, read ones Transparent.
            Assert.Equal(Color.LightGray, Messages(phone).ItemList.Single().BackColor);

            phone.Do("tap 4");
            Assert.IsType<MessageDetailsPage>(Screen.TopPage(phone.App));
            // Marking as read is not awaited by the tap; this waits up to 3 s for the
            // MessageUpdate preference before checking the server.
            SpinWait.SpinUntil(() => Xamarin.Essentials.Preferences.Get("MessageUpdate", false), 3000);
            Assert.True(message.IsRead);
            phone.Do("back");

            Assert.Equal(Color.Transparent, Messages(phone).ItemList.Single().BackColor);
            Assert.Contains("(icon Message) Message\n", phone.Do("tap menu"));
        }

        // Delete on MessageDetailsPage, once confirmed, removes the message from the list and from the user's inbox.
        [Fact]
        public void DeletingAMessageRemovesIt()
        {
            var user = TestServer.NewUser();
            var message = FromSupport(user, "Suspicious vehicle");
            var phone = TestServer.SignIn(user);
            phone.Do("tap Message");
            phone.Do("tap 4");
            phone.Do("tap 2");
            phone.Do("tap Yes");
            // The confirmation appears after Yes, so the screen is read again.
            Assert.Contains("Message has been deleted.", phone.Do("screen"));
            phone.Do("tap OK");

            Assert.Empty(Messages(phone).ItemList);
            Assert.True(message.DeletedByRecipient);
        }

        // A message opened from its notification (the phone hands over its ID) shows its text and the sender's contact number.
        [Fact]
        public void AMessageOpenedFromItsNotificationShowsTheContactNumber()
        {
            var user = TestServer.NewUser();
            var message = TestServer.Instance.Store.Post(TestServer.NewUser().Id, user.Id, 1, "News about your saddle", "It is on sale at the market.");
            message.ContactNo = "07700900999";
            var phone = TestServer.SignIn(user);
            // NotificationClass.Id is static; it is cleared in finally so later tests do not open
            // this message.
            rentaLix.Helpers.NotificationClass.Id = message.MailID.ToString();
            try
            {
                // Navigation is not awaited; the next "screen" shows where it ended.
                _ = new Prism.Navigation.PageNavigationService(Screen.TopPage(phone.App)).NavigateAsync("MessageDetailsPage");
                var screen = phone.Do("screen");
                Assert.Contains("It is on sale at the market.", screen);
                Assert.Contains("07700900999", screen);
            }
            finally { rentaLix.Helpers.NotificationClass.Id = null; }
        }

        // The inbox comes 20 at a time; scrolling to the end of the list loads the next 20.
        [Fact]
        public void ScrollingOnLoadsTheNextPage()
        {
            var user = TestServer.NewUser();
            // 25 messages: one page of 20 and a second of 5.
            for (var i = 0; i < 25; i++) FromSupport(user, "Note " + i);
            var phone = TestServer.SignIn(user);
            phone.Do("tap Message");
            Assert.Equal(20, Messages(phone).ItemList.Count);

            phone.Do("scroll list");
            Assert.Equal(25, Messages(phone).ItemList.Count);
            // Newest first, so the first message posted ends the list once both pages are in.
            Assert.Equal("Note 0", Messages(phone).ItemList.Last().Title);
        }
    }
}
