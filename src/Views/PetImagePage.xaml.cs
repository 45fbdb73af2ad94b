/*
 * Content page built from its XAML layout that ignores the device back button.
 */
namespace rentaLix.Views {
    
    
    public partial class PetImagePage : global::Xamarin.Forms.ContentPage {
        
        public PetImagePage() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Returning true marks the press handled, so the back button cannot close this page.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;
    }
}
