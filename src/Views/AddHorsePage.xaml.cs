/*
 * Code-behind for a Xamarin.Forms page whose constructor only loads its compiled XAML layout.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using rentaLix.GlobalPopUpAndLoading;
using ZXing.Net.Mobile.Forms;

namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddHorsePage : ContentPage
    {
        public AddHorsePage()
        {
            // Elements declared in the XAML exist only after this call returns.
            InitializeComponent();
        }
    }
}
