/*
 * Page code-behind that starts login as soon as the page shows, by calling its view model's login
 * command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using rentaLix.ViewModels;

namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OneTimeLoginPage: ContentPage
    {
        public OneTimeLoginPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Runs on every appearance, so login runs again whenever the page returns to view.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as OneTimeLoginViewModel).ExecuteLoginCommand();
        }
    }
}
