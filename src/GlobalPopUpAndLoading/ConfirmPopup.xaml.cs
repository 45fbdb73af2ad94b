/*
 * Shows a popup page with a heading, message and optional note, and reports the user's choice to a
 * caller-supplied callback. Each button first closes the popup, then calls the callback with "no"
 * or "yes".
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;


namespace rentaLix.GlobalPopUpAndLoading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        Action<string> _action;
        public ConfirmPopup(string _Heading, string _Message, Action<string> action, string CancelButtenText = "", string OkButtenText = "", string _Note = null)
        {
            InitializeComponent();
            Heading.Text = _Heading;
            Message.Text = _Message;
            Note.Text = _Note;
            _action = action;
            // Empty or null button texts keep the labels defined in XAML.
            if (!string.IsNullOrEmpty(CancelButtenText))
                BtnN.Text = CancelButtenText;
            if (!string.IsNullOrEmpty(OkButtenText))
                BtnY.Text = OkButtenText;
        }

        private async void BtnN_Clicked(object sender, EventArgs e)
        {
            // Awaiting the pop first means the popup is already gone when the callback runs.
            await PopupNavigation.Instance.PopAsync();
            _action("no");
        }

        private async void BtnY_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
            _action("yes");
        }
    }
}
