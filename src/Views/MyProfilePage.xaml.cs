/*
 * Profile page that, each time it appears, takes its view model from the binding context and calls
 * its CallApi only when the stored UserUpdate preference is true.
 */
using System;

using rentaLix.ViewModels;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Views {
    [XamlFilePath("Views\\MyProfilePage.xaml")]
    public partial class MyProfilePage : ContentPage {
        public MyProfilePage() {
            try { InitializeComponent(); } catch (Exception) { }
        }
        public MyProfilePageViewModel ViewModels { get; private set; }

        protected override void OnAppearing() {
            ViewModels = BindingContext as MyProfilePageViewModel;
            if( Preferences.Get( "UserUpdate", false ) ) {
                ViewModels.CallApi( );
                // Clearing the flag means CallApi runs once for each time the flag is set, not on
                // every appearance.
                Preferences.Set( "UserUpdate", false );
            }
        }
    }
}
