/*
 * Loads more possessions as the list nears its end, using a view model taken from the binding
 * context when the page appears. Back presses navigate to the home page instead of popping.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using rentaLix.ViewModels;

namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyPossessionsPage : ContentPage
    {
        public MyPossessionsPageViewModel ViewModel { get; private set; }

        public MyPossessionsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The view model is read on every appearance, so it is only set once the page has
            // appeared.
            ViewModel = BindingContext as MyPossessionsPageViewModel;
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel._navigationService.NavigateAsync($"/DashBoardPage/NavigationPage/HomePage");

            // Returning true consumes the back press, so the default pop does not also run.
            return true;
        }

        private void list_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Fires when the last visible index is within three of TotalCount; with
                    // TotalCount 20, indexes 17 through 20 trigger a load.
                    if (e.LastVisibleItemIndex == ViewModel?.TotalCount || e.LastVisibleItemIndex == (ViewModel?.TotalCount - 1)
                    || e.LastVisibleItemIndex == (ViewModel?.TotalCount - 2) || e.LastVisibleItemIndex == (ViewModel?.TotalCount - 3))
                    {
                        // Each load raises the expected count by 20 before requesting the next
                        // page.
                        ViewModel.TotalCount = ViewModel.TotalCount + 20;
                        ViewModel.PageIndex++;
                        await ViewModel.CallPossessionsList();
                    }
                });
            }
            catch { }
        }
    }
}
