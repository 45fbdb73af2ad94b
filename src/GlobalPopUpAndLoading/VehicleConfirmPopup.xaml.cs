/*
 * Shows a confirmation popup with a heading, a message and two buttons labelled by the
 * constructor. Tapping either button passes that button's label to the optional callback, then
 * closes the popup with animation.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace rentaLix.GlobalPopUpAndLoading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehicleConfirmPopup : PopupPage
    {
        /// <summary>
        /// Optional callback that receives the tapped button's label; when null, a tap only closes
        /// the popup.
        /// </summary>
        Action<string> _action;
        public VehicleConfirmPopup(string heading, string message, string OkText = "Yes", string CancelText = "No", Action<string> action = null)
        {
            InitializeComponent();

            _action = action;

            Heading.Text = heading;
            Message.Text = message;
            BtnN.Text = CancelText;
            BtnY.Text = OkText;
        }
        public async void Button_Clicked_1(object sender, EventArgs e)
        {
            // The caller identifies the choice by label text (default "No"), so identical labels
            // would be indistinguishable.
            _action?.Invoke(BtnN.Text);
            await PopupNavigation.Instance.PopAsync(true);
        }
        public async void Button_Clicked(object sender, EventArgs e)
        {
            // The callback runs before the pop, so it still runs while the popup is showing.
            _action?.Invoke(BtnY.Text);
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
