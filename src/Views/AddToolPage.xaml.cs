/*
 * Code-behind for a Xamarin.Forms content page whose layout is compiled from XAML and built when
 * it is constructed.
 */
using System;


using Xamarin.Forms.Xaml;

namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddToolPage : Xamarin.Forms.ContentPage
    {
        public AddToolPage()
        {
            try
            {
                // Builds the XAML-defined visual tree; named elements from the XAML exist only
                // after this call.
                InitializeComponent();
            }
            catch (Exception)
            {
            }
        }
    }
}
