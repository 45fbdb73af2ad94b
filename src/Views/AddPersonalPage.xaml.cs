/*
 * Builds a Xamarin.Forms page from its compiled XAML layout when the page is constructed.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddPersonalPage : ContentPage
    {
        public AddPersonalPage()
        {
            // Any exception from loading the layout is caught and discarded, so construction still
            // returns a page.
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
            }
        }
    }
}
