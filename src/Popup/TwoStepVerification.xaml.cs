/*
 * Shows a popup where the user picks how to receive a verification code with radio buttons, then
 * reports the choice as an integer to a callback supplied by the caller and closes itself. The
 * radio handler stores 1, 2 or 3 in Vtype. Button_Clicked passes that value and Button_Clicked_1
 * passes 0.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PrisaNex.AppResource;

namespace rentaLix.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TwoStepVerification : PopupPage
    {
        Action<int> _action;
        /// <summary>
        /// Stays 0 until a radio button with matching content fires, so confirming with no
        /// selection reports 0, the same value Button_Clicked_1 sends.
        /// </summary>
        int Vtype;
        

        public TwoStepVerification(String Alert, Action<int> action)
        {
            InitializeComponent();
            _action = action;
            Heading.Text = Alert;
            Message.Text = AppResources.Select_how_you_would_like_to_receive;
            Note.Text = AppResources.Please_check_your_Mobile_cell_number;
        }

        public async void Button_Clicked_1(System.Object sender, System.EventArgs e)
        {
            _action(0);
            await PopupNavigation.Instance.PopAsync(true);
        }
        public async void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            _action(Vtype);
            await PopupNavigation.Instance.PopAsync(true);
        }

        void RadioButton_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            string Response = (sender as RadioButton).Content.ToString();
            // Content matching none of the three labels leaves Vtype unchanged.
            if (Response== "Mobile")
            {
                Vtype = 1;

            }
            else if (Response == "Email")
            {
                Vtype = 2;

            }
            else if (Response == "Both")
            {
                Vtype = 3;

            }
        }
    }
}
