/*
 * A popup that lists matching accounts as radio buttons, records the value of whichever one is
 * checked, and on confirm closes itself and passes that value to the caller's callback. Tapping
 * the dismiss gesture closes it without calling back.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using PrisaNex.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using rentaLix.GlobalPopUpAndLoading;
using PrisaNex.AppResource;

namespace rentaLix.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultipalAccountPopUp : PopupPage
    {
        List<SameUsersForPrisaNex> list;
        Action<string> _action;
        /// <summary>
        /// Holds the most recently checked radio button's value; it stays null until the user
        /// checks one.
        /// </summary>
        string value;
        public MultipalAccountPopUp(List<SameUsersForPrisaNex> items, Action<string> action)
        {
            InitializeComponent();
            AccountList.ItemsSource = items;
            list = items;
            _action = action;
        }

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        private async void AccountList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // With no selection, an alert is shown and this popup stays open.
            if (value == null || string.IsNullOrEmpty(value))
            {
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(
                     AppResources.Alert,
                     AppResources.Please_select_user, null, null));
                return;
            }
            // The popup is removed before the callback runs.
            await PopupNavigation.Instance.PopAsync();
            _action.Invoke(value);
        }

        private void RadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Checking a new button also fires this event for the one being unchecked, so events
            // with a false value are ignored.
            if (!e.Value)
                return;
            var radio = sender as RadioButton;
            value = radio.Value.ToString();
        }
    }
}
