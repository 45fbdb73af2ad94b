/*
 * Shows a popup list of languages, pre-checks the one stored under the "Country" preference, and
 * records the radio-button choice in three fields. On confirm, the chosen culture is applied to
 * the app resources and the multilingual plugin and saved to preferences. The popup then closes
 * and the caller's callback runs.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Multilingual;
using PrisaNex.AppResource;
using PrisaNex.Model;
using Rg.Plugins.Popup.Pages;
using System.ComponentModel;
using System.Globalization;

namespace rentaLix.GlobalPopUpAndLoading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeLanguage : PopupPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Seeded from preferences so that confirming without picking anything re-saves the current
        /// values.
        /// </summary>
        string Language = Preferences.Get("Country", "English");
        string Lang_code = Preferences.Get("CountryCode", "");
        string CountryId = Preferences.Get("CountryId", "");

        Action _action;
        public ChangeLanguage(List<CSelectItem> data, Action action)
        {
            InitializeComponent();
            _action = action;
            string lan = Preferences.Get("Country", "English");
            // Only items whose Text equals the stored language end up checked; every other item is
            // explicitly cleared.
            foreach (CSelectItem item in data)
            {
                if (item.Text.Equals(lan))
                {
                    item.chked = true;
                }
                else
                {
                    item.chked = false;
                }
            }
            list.ItemsSource = data;
        }
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }
        public string GetLanguageCode(string Language)
        {
            // Only "Welsh" maps to a code ("cy"); any other name returns "".
            if (Language == "Welsh")
            {
                return "cy";
            }
            return "";
        }
        private async void Button_Clicked(object sender, EventArgs e)
        {
            // With the default empty code, this yields the invariant culture.
            var ci = new CultureInfo(Lang_code);
            AppResources.Culture = ci;
            CrossMultilingual.Current.CurrentCultureInfo = ci;
            Preferences.Set("CountryCode", Lang_code);
            Preferences.Set("Country", Language);
            Preferences.Set("CountryId", CountryId);
            // The popup is removed before the callback runs.
            await PopupNavigation.Instance.PopAsync(true);
            _action.Invoke();
        }

        private void EC_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            CSelectItem country = radioButton.BindingContext as CSelectItem;
            // Unchecking the previous button also raises this event, so only the newly checked one
            // (e.Value true) updates the fields.
            if (country != null && e.Value)
            {
                CountryId = country.SelectedValue;
                Language = radioButton.Value.ToString();
                Lang_code = radioButton.ClassId.ToString();
            }
        }
    }
}
