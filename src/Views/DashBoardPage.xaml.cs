/*
 * Xamarin.Forms master-detail shell page that refreshes its side-menu view model each time the
 * menu opens, and makes the back button close popups first. OnAppearing stores the binding context
 * as Model, and the menu handler depends on that having run.
 */
using Rg.Plugins.Popup.Services;
using System;
using rentaLix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashBoardPage : MasterDetailPage
    {
        public DashBoardPage()
        {
            InitializeComponent();
            IsPresentedChanged += DashBoardPage_IsPresentedChanged;
        }

        private void DashBoardPage_IsPresentedChanged(object sender, EventArgs e)
        {
            // Only opening the menu acts: it picks the logo for the current theme and reloads the
            // list.
            if ((sender as MasterDetailPage).IsPresented)
            {
                if (Prism.PrismApplicationBase.Current.UserAppTheme == OSAppTheme.Dark)
                {
                    Model.Logo = "DarkModeLogo.png";
                }
                else
                {
                    Model.Logo = "logo.png";
                }

                Model.GetList();
            }
        }
        public DashBoardPageViewModel Model { get; private set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Model stays null if the binding context is another type.
            Model = BindingContext as DashBoardPageViewModel;
            copyRight.Text = "dorneTor 2022- " + DateTime.Now.Year;
        }

        protected override bool OnBackButtonPressed()
        {
            // A null popup stack counts as empty and falls through to the default back handling.
            if (PopupNavigation.Instance.PopupStack?.Count > 0)
            {
                // The pop is not awaited, and returning true consumes the back press so the page
                // stays.
                PopupNavigation.Instance.PopAllAsync();
                return true;
            }

            return base.OnBackButtonPressed();
        }
    }
}
