/*
 * Intercepts the back button on the account and settings page: open popups are closed first,
 * otherwise it navigates home through the view model taken from the binding context when the page
 * appears.
 */
using Rg.Plugins.Popup.Services;
using rentaLix.ViewModels;
using Xamarin.Forms;

namespace rentaLix.Views
{
    public partial class AccountAndSettings : ContentPage
    {
        public AccountAndSettings()
        {
            InitializeComponent();
        }
        protected override bool OnBackButtonPressed()
        {
            if (PopupNavigation.Instance.PopupStack?.Count > 0)
            {
                PopupNavigation.Instance.PopAllAsync(true);
                // Returning true consumes the press, so the page itself stays open.
                return true;
            }
            // ViewModels is set only in OnAppearing, so this needs the page to have appeared
            // first.
            ViewModels._navigationService.NavigateAsync("/DashBoardPage/NavigationPage/HomePage");
            return true;
        }

        public AccountAndSettingsViewModel ViewModels { get; private set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModels = this.BindingContext as AccountAndSettingsViewModel;
        }
    }
}
