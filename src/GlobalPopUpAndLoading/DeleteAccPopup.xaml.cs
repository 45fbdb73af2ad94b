/*
 * Shows a permanent-deletion warning; one handler runs the caller's callback and then closes the
 * popup, while the other only closes it.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.GlobalPopUpAndLoading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeleteAccPopup
    {
        /// <summary>
        /// Callback supplied by the creator and invoked only from the confirming handler.
        /// </summary>
        Action _action;
        public DeleteAccPopup(Action action)
        {
            InitializeComponent();
            _action = action;
            Message.Text = "After delete this account, all data will be deleted permanently from server and you will not be able to recover it again";
        }

        public async void Button_Clicked_1(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }
        public async void Button_Clicked(object sender, EventArgs e)
        {
            // Runs before PopAsync, so the callback executes while this popup is still displayed.
            _action();
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
