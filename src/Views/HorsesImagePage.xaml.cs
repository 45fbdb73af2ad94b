/*
 * Xamarin.Forms page that builds its compiled XAML layout when constructed and keeps the hardware
 * back button from leaving it.
 */
using rentaLix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HorsesImagePage : ContentPage
    {
        public HorsesImagePage()
        {
            InitializeComponent();
        }

         protected override bool OnBackButtonPressed()
        {
           // Returning true marks the back press as handled, so navigation does not pop this page.
           return true;
        }
    }
}
