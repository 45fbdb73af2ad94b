/*
 * Shows the given items in a popup list; tapping the gesture target just closes the popup, while
 * choosing an item closes it and then hands that item's Text to the callback supplied at
 * construction.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using PrisaNex.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WatchOrgPopup
    {
        private List<CSelectItem> list;
        private Action<string> _action;

        public WatchOrgPopup(List<CSelectItem> items, Action<string> action)
        {
            InitializeComponent();
            CountryList.ItemsSource = items;
            list = items;
            _action = action;
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        private async void CountryList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as CSelectItem;
            await PopupNavigation.Instance.PopAsync(true);
            // The callback runs only after the popup has been removed, so it sees the popup
            // already gone.
            _action.Invoke(item.Text);
        }
    }
}
