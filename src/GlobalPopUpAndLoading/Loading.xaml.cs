/*
 * A reusable content view compiled from XAML, whose constructor only loads that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.GlobalPopUpAndLoading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Loading : ContentView
    {
        public Loading()
        {
            // Builds the child elements declared in the XAML markup.
            InitializeComponent();
        }
    }
}
