/*
 * Loads a user guide web page into a web view, with the current theme and saved country in its
 * query, and shows a loader during navigation.
 */
using System;
using rentaLix.ServiceConfiguration;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPage : ContentPage
    {
        public HelpPage()
        {
            InitializeComponent();
            string isInDarkMode = Xamarin.Forms.Application.Current.RequestedTheme == OSAppTheme.Dark ? "true" : "false";
            // The v value is the clock's minutes and seconds, so 12:05:09 gives 0509 and the
            // address usually changes between openings; a missing CountryId sends 0.
            url.Source = Constants.ImageUrl + "dornetor/Home/userguideapp?Roleid=" + 44 + "&LanguageID=" + Preferences.Get("CountryId", "0")
                + "&IsInDarkMode="+ isInDarkMode + "&v=" + DateTime.Now.ToString("mmss");
            url.Navigating += (s, e) => Loader.IsVisible = true;
            url.Navigated += (s, e) => Loader.IsVisible = false;
        }
    }
}
