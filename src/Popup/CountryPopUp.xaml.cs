/*
 * Shows a searchable list of items in a popup. Picking one closes the popup and passes the item's
 * text to the caller's callback, while typing in the search box narrows the list.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PrisaNex.Model;
using Newtonsoft.Json.Linq;


namespace rentaLix.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CountryPopUp 
    {
        /// <summary>
        /// The full, unfiltered list is kept so that each search filters from all items, not from
        /// the previous result.
        /// </summary>
        List<ItemModel> list;
        Action<string> _action; 
        public CountryPopUp(List<ItemModel> items, System.Action<string> action)
        {
            InitializeComponent();
            CountryList.ItemsSource = items;
            list = items;
            _action = action;
        }
        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        async void CountryList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var selectedItem = e.SelectedItem as ItemModel;
            // The popup is closed before the callback runs.
            await PopupNavigation.Instance.PopAsync();

            // Do something with the result.
            _action(selectedItem.Text);
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Case-insensitive substring match. Empty search text matches every item, which
            // restores the full list.
            CountryList.ItemsSource = list.FindAll(x => x.Text.ToLower().Contains(e.NewTextValue.ToLower()));
        }
    }
}
