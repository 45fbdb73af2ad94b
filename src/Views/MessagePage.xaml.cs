/*
 * Code-behind for a message list screen with inbox and outbox tabs that loads more messages as the
 * list nears its end. On each appearance the view model is read from the binding context, and a
 * saved preference flag triggers one refresh. Tap handlers swap the two frames' highlight colors
 * and run the matching view-model command. The back button goes to the home route instead.
 */
using System;
using rentaLix.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagePage : ContentPage
    {
        public MessagePage()
        {
            InitializeComponent();
            // The inbox starts highlighted, with the same colors as the inbox tap handler.
            FrameInbox.BackgroundColor = Color.FromHex("#5c1513");
            FrameOutBox.BackgroundColor = Color.FromHex("#a8aaab");
        }



        public MessageViewModel ViewModels { get; private set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // If the binding context is not a MessageViewModel, ViewModels is null.
            ViewModels = BindingContext as MessageViewModel;
            if (Preferences.Get("MessageUpdate", false))
            {
                ViewModels.RefreshCommand.Execute();
                // The flag is cleared so later appearances skip the refresh until it is set to
                // true again.
                Preferences.Set("MessageUpdate", false);
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            FrameInbox.BackgroundColor = Color.FromHex("#5c1513");
            FrameOutBox.BackgroundColor = Color.FromHex("#a8aaab");
            ViewModels.InboxCommand.Execute();
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            FrameInbox.BackgroundColor = Color.FromHex("#a8aaab");
            FrameOutBox.BackgroundColor = Color.FromHex("#5c1513");
            ViewModels.OutboxCommand.Execute();
        }

    

        private void list_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            try
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    // For example, with TotalCount 20, indexes 17 to 20 match. TotalCount then
                    // becomes 40 and PageIndex goes up, so the next load starts near index 37.
                    if (e.LastVisibleItemIndex == (ViewModels?.TotalCount) || e.LastVisibleItemIndex == (ViewModels?.TotalCount - 1) ||
                      e.LastVisibleItemIndex == (ViewModels?.TotalCount - 2) || e.LastVisibleItemIndex == (ViewModels?.TotalCount - 3))
                    {
                        ViewModels.TotalCount = ViewModels.TotalCount + 20;
                        ViewModels.PageIndex++;
                        await ViewModels.LoadMessages();
                    }

                });
            }
            catch (Exception ex)
            {
            }
        }
        protected override bool OnBackButtonPressed()
        {
            ViewModels._navigationService.NavigateAsync($"/{nameof(DashBoardPage)}/{nameof(NavigationPage)}/{nameof(HomePage)}");
            // Returning true stops the default back navigation.
            return true;
        }
    }
}
