/*
 * Shows a popup with a heading, a message and one button; pressing the button animates the topmost
 * popup closed and then runs the optional callback given to the constructor.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms.Xaml;

namespace rentaLix.GlobalPopUpAndLoading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertPop_Up : Rg.Plugins.Popup.Pages.PopupPage
    {
        Action _action;
        public AlertPop_Up(string _Heading, string _Message, Action action = null, string BtnTest = null)
        {
            InitializeComponent();
            Heading.Text = _Heading;
            Message.Text = _Message;
            _action = action;
            // A null caption leaves the button's text as the XAML sets it.
            if (BtnTest != null)
            {
                Btn.Text = BtnTest;
            }
        }
    
        async void Button_Clicked(object sender, EventArgs e)
        {
            // The pop is awaited before the callback runs, so the callback starts only once the
            // popup is gone.
            await PopupNavigation.Instance.PopAsync(true);
            _action?.Invoke();
        }
    }
}
