/*
 * Title-cases the first name, last name and address on the bound view model when their entries
 * lose focus, and closes any open popups before leaving on back press. The view model is read from
 * BindingContext in OnAppearing, which the unfocus handlers rely on.
 */
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using System;
using System.Globalization;
using rentaLix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Views
{
    public partial class EditUserDetailsPage : ContentPage
    {
        EditUserDetailsViewModel viewModel;
        public EditUserDetailsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Read on each appearance so the handlers below use the current binding context.
            viewModel = this.BindingContext as EditUserDetailsViewModel;
            base.OnAppearing();
        }
        protected override bool OnBackButtonPressed()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                // Popups are closed without awaiting, and returning true consumes the back press
                // so the page stays.
                PopupNavigation.Instance.PopAllAsync();
                return true;
            }
            return base.OnBackButtonPressed();
        }
        private void EntryWithoutUnderLine_Unfocused(object sender, FocusEventArgs e)
        {
            viewModel.FName = FirstLetterToUpper(viewModel.FName);
        }

        private void EntryWithoutUnderLine_Unfocused_1(object sender, FocusEventArgs e)
        {
            viewModel.LName = FirstLetterToUpper(viewModel.LName);
        }
        private void EntryWithoutUnderLine_Unfocused_2(object sender, FocusEventArgs e)
        {
            viewModel.Address = FirstLetterToUpper(viewModel.Address);
        }
        public string FirstLetterToUpper(string str)
        {
            if (str == null)
                return null;

            // Lowering first matters because ToTitleCase leaves all-caps words unchanged: "JOHN
            // smith" becomes "John Smith".
            if (str.Length > 1)
                return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str.ToLower());
            // A one-letter value such as "a" becomes "A".
            return str.ToUpper();
        }
    }
}
