/*
 * Shows a popup with a heading and message that closes on button press or tap; only the button
 * path then runs the optional callback.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace rentaLix.GlobalPopUpAndLoading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertPopUpNew : Rg.Plugins.Popup.Pages.PopupPage
    {
        System.Action _action;
        public AlertPopUpNew(string _Heading, string _Message, System.Action action = null, string BtnTest = null)
        {
            InitializeComponent();

            Heading.Text = _Heading;
            Message.Text = _Message;
            _action = action;
            // Without a label argument the button keeps its XAML-defined text.
            if (BtnTest != null)
                Btn.Text = BtnTest;
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
            // Runs after the animated close finishes, and is skipped when no callback was given.
            _action?.Invoke();
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Closes without invoking the stored callback.
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
