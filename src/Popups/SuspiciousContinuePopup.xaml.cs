/*
 * Shows a popup whose three button handlers each pass a fixed choice string ("save", "continue" or
 * "cancel") to the callback the caller supplied, which decides what follows.
 */
using System;
using Rg.Plugins.Popup.Pages;
using rentaLix.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrisaNex.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SuspiciousContinuePopup : PopupPage
    {
        private Action<string> _action;

        public SuspiciousContinuePopup(Action<string> action)
        {
            InitializeComponent();
            // The action must be non-null, because every click handler invokes it without a check.
            _action = action;
        }

        private void Save_Clicked(object sender, EventArgs e)
        {
            _action.Invoke("save");
        }
        private void Continue_Clicked(object sender, EventArgs e)
        {
            _action.Invoke("continue");
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            _action.Invoke("cancel");
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning false does not mark the back press as handled.
            return false;
        }
    }
}
