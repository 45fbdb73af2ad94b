/*
 * A popup that lists the given KeywordModel items. Selecting one closes the popup and passes that
 * item to the action supplied at construction.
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
    public partial class OccupationPopUp : PopupPage
    {
        private Action<KeywordModel> _action;

        public OccupationPopUp(List<KeywordModel> items, Action<KeywordModel> action)
        {
            InitializeComponent();
            OccupationList.ItemsSource = items;
            _action = action;
        }

        private async void OccupationList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as KeywordModel;
            // The popup leaves the stack before the action runs, so anything the action pushes
            // lands above the underlying page.
            await PopupNavigation.Instance.PopAsync(true);
            _action.Invoke(item);
        }
    }
}
