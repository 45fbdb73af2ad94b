/*
 * A popup that lists the given ModelforList items. Selecting one closes the popup and passes that
 * item's Value to the action supplied at construction.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using PrisaNex.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PossessionsListPopup : PopupPage
    {
        private Action<int> _action;

        public PossessionsListPopup(List<ModelforList> items, Action<int> action)
        {
            InitializeComponent();
            PossessionsList.ItemsSource = items;
            _action = action;
        }

        private async void PossessionsList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as ModelforList;
            // Closing first means any page the action pushes sits above the underlying page rather
            // than above this list.
            await PopupNavigation.Instance.PopAsync(true);
            _action.Invoke(item.Value);
        }
    }
}
