/*
 * Collects a name, mobile number and note in a popup, and hands them with a location to the
 * callback given to the constructor. Each text change re-runs CheckValidation, which enables Save
 * only when all three fields are filled and the mobile text colour marks a valid length. The
 * mobile handler sets that colour before validating, so colour acts as the shared validity flag.
 * Checking the location box fetches a location into _location, and Save refuses to call the
 * callback while it is null.
 */
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using System;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.Helpers;
using PrisaNex.AppResource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Popup
{
    public partial class ContactOwnerPopup
    {

        /// <summary>
        /// Receives name, mobile, note, the location checkbox state and the fetched location;
        /// invoked only after Save finds a location.
        /// </summary>
        Action<string,string,string,bool,Tuple<decimal,decimal>> _action;
        /// <summary>
        /// Null until a lookup completes, and reset to null when the box is unchecked.
        /// </summary>
        Tuple<decimal,decimal> _location;
        public ContactOwnerPopup(Action<string, string, string, bool,Tuple<decimal,decimal>> action)
        {
            InitializeComponent();
            _action = action;
            Location.IsChecked = true;
        }
        private void EntryWithoutUnderLine_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckValidation();
        }

        private void EntryWithoutUnderLine_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            // Lengths 7 through 12 count as valid; a 6-digit entry turns red and Save stays
            // disabled. Null text fails every comparison and also turns red.
            if (Mobile.Text?.Length == 7 || Mobile.Text?.Length == 8 || Mobile.Text?.Length == 9 || Mobile.Text?.Length == 10 || Mobile.Text?.Length == 11 || Mobile.Text?.Length == 12)
            {
                // The valid colour follows the theme, so CheckValidation must accept both White
                // and Black.
                if (Application.Current.RequestedTheme.ToString() == "Dark")
                {
                    Mobile.TextColor = Color.White;
                }
                else
                {
                    Mobile.TextColor = Color.Black;
                }
            }
            else
            {
                Mobile.TextColor = Color.Red;
            }
            CheckValidation();
        }
        private void Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckValidation();
        }
        private void CheckValidation()
        {
            if (!string.IsNullOrEmpty(Name.Text?.Trim()))
                {
	                if (!string.IsNullOrEmpty(Mobile.Text?.Trim()))
	                {
	                    // Red here means the mobile handler rejected the length.
	                    if (Mobile.TextColor == Color.Black || Mobile.TextColor == Color.White)
	                    {
	                        if (!string.IsNullOrEmpty(Nots.Text?.Trim()))
	                        {
	                            Save.IsEnabled = true;
	                            return;
	                        }
	                    }
	                    
	                }
                }
                Save.IsEnabled = false;
            
        }
        private async void Save_Clicked(object sender, EventArgs e)
        {

            if (_location == null)
            {
                // Checked but still null means the lookup gave nothing; unchecking lets the user
                // retry by checking again.
                if (Location.IsChecked)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, AppResources.Pleaseturnonyourlocation));
                        Location.IsChecked = false;
                    
                }
                else
                {
                    
                    
                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert,AppResources.Pleaseshareyourlocation));
                }
                return;
            }


            _action.Invoke(Name.Text, Mobile.Text, Nots.Text,Location.IsChecked,_location); 
        }

       

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
           await PopupNavigation.Instance.PopAsync();
        }

        private async void Location_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            
            
            if (e.Value)
            {
                 // Shown only while the location lookup is awaited.
                 box.IsVisible = true;
                 _location = await CommanHelper.GetLocationService();
                 box.IsVisible = false;
            }
            else
            {
                _location = null;
            }
        }

       
    }
}
