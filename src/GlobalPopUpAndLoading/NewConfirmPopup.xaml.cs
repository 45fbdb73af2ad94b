/*
 * Shows a confirmation popup with a heading, a message and two buttons, and hands the user's
 * choice to a caller-supplied callback. The confirm handler closes the popup and runs the
 * callback, storing true under the "Yes" preference unless the message is one of two resource
 * strings. The cancel handler stores false, closes the popup, and runs the same callback only for
 * one specific message. Checking the location box requests a location and passes the result,
 * possibly null, to the location callback.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using rentaLix.DependencyServices;
using rentaLix.Helpers;
using PrisaNex.AppResource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace rentaLix.GlobalPopUpAndLoading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewConfirmPopup : PopupPage
    {
        Action<Tuple<decimal, decimal>> _locationAction;
        Action _Yes;

        private async void Location_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value == true)
            {
                Tuple<decimal, decimal> location = await LocationAPI();
                _locationAction.Invoke(location);
                // Unchecking raises this handler again with a false value, which the check above
                // ignores.
                if (location == null)
                    Location.IsChecked = false;
            }
        }

        private async Task<Tuple<decimal, decimal>> LocationAPI()
        {
            // The box stays visible while the permission prompt and the location lookup are
            // awaited.
            box.IsVisible = true;
            await DependencyService.Get<ILocationPopUp>().LocationPopup();
            var x = await CommanHelper.GetLocationService();
            box.IsVisible = false;
            return x;
        }

        public NewConfirmPopup(string _Heading,string _Message, Action Yes, string CancelButtenText = "", string OkButtenText = "", Action<Tuple<decimal, decimal>> locationAction = null)
        {
            InitializeComponent();
            Heading.Text = _Heading;
            Message.Text = _Message;
            _Yes = Yes;
            location.IsVisible = false; 
            // An empty string keeps the button text set in XAML.
            if (CancelButtenText != "")
            {
                BtnN.Text = CancelButtenText;
            }
            if (OkButtenText != "")
            {
                BtnY.Text = OkButtenText;
            }

            if (locationAction != null)
            {
                _locationAction = locationAction;
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // For these two messages the preference is left unchanged, and only the callback runs.
            if(Message.Text == AppResources.Unabletoidentify || Message.Text == AppResources.Insufficientphonesignal)
            {
                await PopupNavigation.Instance.PopAsync();
                _Yes.Invoke();
            }
            else
            {
                Preferences.Set("Yes", true);
                await PopupNavigation.Instance.PopAsync();
                _Yes.Invoke();
            }


        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            Preferences.Set("Yes", false);
            await PopupNavigation.Instance.PopAsync();
            // Only for this message does cancelling also run the confirm callback.
            if (Message.Text == AppResources.callanotherEmergancy)
            { 
                _Yes.Invoke();
            }
        }
    }
}
