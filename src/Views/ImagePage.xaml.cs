/*
 * Builds the page from its compiled XAML, catching and ignoring any exception raised while loading
 * it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImagePage : ContentPage
    {
        public ImagePage()
        {
            try
            {
                InitializeComponent();
            }
            catch (System.Exception)
            {
            }
        }
    }
}
