/*
 * Shows a popup page listing the given items under a localized "Select" title; tapping an item
 * closes the topmost popup and then hands that item to the callback supplied at construction.
 */
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppResx = PrisaNex.AppResource.AppResources;

namespace rentaLix.GlobalPopUpAndLoading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageListPopup : PopupPage
    {
        private readonly IEnumerable<object> list;
        private readonly Action<object> _action;

        public MessageListPopup(IEnumerable<object> items, Action<object> action, string title)
        {
            InitializeComponent();
            SelectList.ItemsSource = items;
            list = items;
            _action = action;
            // The title combines the localized select text, a space and the caller's title.
            this.title.Text = AppResx.Select + " " + title;
        }

        private async void SelectList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The popup is closed and awaited before the callback runs.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            _action.Invoke(e.SelectedItem);
        }
    }                
}
