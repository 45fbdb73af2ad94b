/*
 * A popup page that explains how the system forms a User ID, and closes itself when its button is
 * clicked by popping the top popup off the plugin's navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.GlobalPopUpAndLoading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public RegistrationPopup()
        {
            InitializeComponent();
            // Set after InitializeComponent, since Label2 exists only once the XAML is loaded.
            Label2.Text = "Your User ID will be created by the system using a combination of a date + 4 random digits. e.g 16 06 1955 xtuw. \n" + "To make your user ID easy to remember \r\nwe suggest you use your date of birth.\r\n";
        }

        /// <summary>
        /// Pops with animation, whichever popup is topmost.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Close the last page if it is a Popup
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }
    }
}
