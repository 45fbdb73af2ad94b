/*
 * Xamarin.Forms page, built from compiled XAML, that ignores the hardware back button.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditImagePage : ContentPage
    {
        public EditImagePage() => InitializeComponent();

        /// <summary>
        /// Returning true marks back handled, so the page stays open.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;
    }
}
