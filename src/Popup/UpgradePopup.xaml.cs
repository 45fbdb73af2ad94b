/*
 * Shows a popup with a message and an optionally visible upgrade label; either button closes the
 * popup, and only the confirm button then runs the callback given to the constructor.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpgradePopup : PopupPage
    {
        private Action _action;

        public UpgradePopup(bool IsUpgrade,string message,Action action,string Title = null)
        {
            InitializeComponent();
            UpgradeView.IsVisible = IsUpgrade;
            // A null Title falls back to the localized Upgrade text; the text is set even when the
            // label is hidden.
            UpgradeView.Text = Title != null ? Title : PrisaNex.AppResource.AppResources.Upgrade;
            Message.Text = message;
            _action = action;
        }

        async void Button_Clicked_1(object sender, System.EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }

        async void BtnY_Clicked(object sender, System.EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            // Runs only after the popup has finished closing. The action must not be null.
            _action.Invoke();
        }
    }
}
