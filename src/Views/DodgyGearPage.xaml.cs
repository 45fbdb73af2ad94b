/*
 * Takes its view model from the binding context when it appears, requests the next page of items
 * as the list nears its end, and replaces the default back action with navigation to a home route.
 */
using Xamarin.Forms;

namespace rentaLix.Views
{
    public partial class DodgyGearPage : ContentPage
    {
        public DodgyGearPage()
        {
            InitializeComponent();
        }
        public ViewModels.DodgyGearViewModel ViewModel { get; private set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ViewModel stays null until the page appears.
            ViewModel = (this.BindingContext as ViewModels.DodgyGearViewModel);
        }
        private void list_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // With TotalCount 20, last visible indexes 18, 19 or 20 trigger a load.
                    if (e.LastVisibleItemIndex == ViewModel?.TotalCount || e.LastVisibleItemIndex == ViewModel?.TotalCount - 1 || e.LastVisibleItemIndex == ViewModel?.TotalCount - 2)
                    {
                        ViewModel.TotalCount = ViewModel.TotalCount + 20;
                        ViewModel.PageIndex = ViewModel.PageIndex + 1;
                        await ViewModel.CallDodgyList();
                    }

                });
            }
            catch
            {
            }

        }
        protected override bool OnBackButtonPressed()
        {
            ViewModel._navigationService.NavigateAsync("/DashBoardPage/NavigationPage/HomePage");
            // Returning true suppresses the default back navigation.
            return true;
        }

    }
}
