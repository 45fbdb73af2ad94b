using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace rentaLix.Views
{
    public partial class DodgyGearDetailsPage : ContentPage
    {
        public DodgyGearDetailsPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            if (PopupNavigation.Instance.PopupStack?.Count > 0)
            {
                PopupNavigation.Instance.PopAllAsync(true);
                return true;
            }
            return base.OnBackButtonPressed();
        }

    }
}
