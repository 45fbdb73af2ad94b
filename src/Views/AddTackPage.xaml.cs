/*
 * Code-behind for a Xamarin.Forms page whose constructor loads the page's XAML-declared layout.
 */
using Prism.Services.Dialogs;
using System;
using Xamarin.Forms;

namespace rentaLix.Views
{
    public partial class AddTackPage : ContentPage
    {
        public AddTackPage()
        {
            try
            {
                // Creates the controls defined in the matching XAML file and attaches them to this
                // page.
                InitializeComponent();
            }
            catch (Exception ex)
            {

            }
        }
    }
}
