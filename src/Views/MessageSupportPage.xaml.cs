/*
 * Code-behind for a XAML content page, with no logic beyond loading its compiled markup.
 */
using Acr.UserDialogs;
using Prism.Mvvm;
using Prism.Navigation;
using rentaLix.GlobalPopUpAndLoading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageSupportPage : ContentPage
    {
        public MessageSupportPage()
        {
            // Builds the controls declared in the page's XAML, so named elements stay null until
            // this runs.
            InitializeComponent();
        }      
    }
}
