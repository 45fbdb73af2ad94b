/*
 * Xamarin.Forms page code-behind; its layout comes entirely from the paired XAML.
 */
namespace rentaLix.Views {
    
    
    /// <summary>
    ///FrogotPasswordPage
    /// </summary>
    public partial class ForgotPasswordPage : global::Xamarin.Forms.ContentPage {
        
        public ForgotPasswordPage() {
            // Builds the XAML-declared elements; anything added here must come after this call.
            this.InitializeComponent();
        }
    }
}
