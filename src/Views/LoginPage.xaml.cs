/*
 * Sets up the login screen each time it appears: after a sign-up it fills in the saved username
 * once, then asks for location permission and writes the current year into the footer.
 */
using System;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.Helpers;
using rentaLix.ViewModels;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace rentaLix.Views
{
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            // From sign up 
            if (Preferences.Get("FromSignup", true))
            {
                // The flag reads as true when it was never stored, so a first-ever appearance also
                // comes here.
                uname.Text = Preferences.Get("Username", "");
                password.Text = "";
                password.Focus();
                // Clearing the flag stops later appearances from refilling the fields.
                Preferences.Set("FromSignup", false);
            }

            await CommanHelper.CheckAndRequestPermissionAsync(new Permissions.LocationWhenInUse());

           
                copyRight.Text = "dorneTor 2022- " + DateTime.Now.Year;
        }
    }
}
