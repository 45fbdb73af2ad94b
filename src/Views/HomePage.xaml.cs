/*
 * Xamarin.Forms page whose layout comes from its paired XAML markup.
 */
using Xamarin.Forms;

namespace rentaLix.Views
{
    public partial class HomePage : ContentPage
    {
        public HomePage()
        {
            // Builds the XAML-defined content; named elements are unset before this.
            InitializeComponent();
        }
    }
}
