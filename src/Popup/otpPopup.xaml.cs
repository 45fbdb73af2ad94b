/*
 * A popup that asks for a six-digit code for the user given to its constructor. The server checks
 * the code; on success the popup closes and the code goes to the callback. On failure an alert
 * opens over it and the popup stays open for another try.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using PrisaNex.AppResource;
using PrisaNex.Model;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.ServiceConfiguration;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class otpPopup : PopupPage
    {
        Action<string> _action;
        string _username;
        public otpPopup(string heading, string message, string Username, Action<string> action)
        {
            InitializeComponent();
            _action = action;
            _username = Username;
            Heading.Text = heading;
            Message.Text = message;
        }
        private void Code_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Code.Text is null before any typing, so the null length makes the comparison false
            // and the button stays off.
            BtnY.IsEnabled = Code.Text?.Length == 6 && Code.Text.All(char.IsDigit);
        }
        public async void Button_Clicked_1(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }
        public async void Button_Clicked(object sender, EventArgs e)
        {
            var result = await new WebServiceManager().ForgotPasswordVerifyToken(new PasswordResetModel { UserName = _username, VerificationCode = Code.Text, AppName = (byte)Constants.AppName });
            if (!result.IsSuccess)
            {
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, result.ErrorMessage));
                return;
            }
            // Popping before the callback runs keeps any popup the callback pushes from being the
            // one removed.
            await PopupNavigation.Instance.PopAsync(true);
            _action?.Invoke(Code.Text);
        }
    }
}
