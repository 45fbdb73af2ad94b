/*
 * A Xamarin.Forms page built from its compiled XAML, with no logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocalDataPage : ContentPage
    {
        public LocalDataPage()
        {
            // Builds the controls declared in XAML, which cannot be used before this runs.
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
