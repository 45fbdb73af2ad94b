/*
 * Shows a heading and an option list as a popup; tapping an option label closes the popup and then
 * passes that label's text to the caller's callback, while the other button only closes it.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.GlobalPopUpAndLoading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmAsync : PopupPage
    {
        private Action<string> _Selected;
        public ConfirmAsync(string Heading , List<string> OptionList, Action<string> Selected)
        {
            InitializeComponent();
            _Selected = Selected;
            ItemView.BindingContext = new PopupModel
            {
                Items = OptionList,
                Heading = Heading
            };
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
            // Runs after PopAsync completes, so the callback sees the popup already closed.
            _Selected.Invoke((sender as Label).Text);
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            // Dismisses without invoking the callback.
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
