using Xamarin.Forms;

namespace rentaLix.Views
{
    public partial class DetailsPetPage : ContentPage
    {

        public DetailsPetPage()
        {
            InitializeComponent();    
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Indicator.Position = 0;
            TheCarousel.Position = 0;
        }
    }
}
