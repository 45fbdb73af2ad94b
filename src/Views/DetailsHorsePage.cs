using System;
using Xamarin.Forms.Xaml;

namespace rentaLix.Views
{
    [XamlFilePath("Views\\DetailsHorsePage.xaml")]
    public partial class DetailsHorsePage : Xamarin.Forms.ContentPage
    {
        public DetailsHorsePage()
        {
            this.InitializeComponent();
        }

        private void Button_Clicked_Next(object sender, EventArgs e)
        {
            this.TheCarousel
                .ScrollTo(this.TheCarousel.Position + 1, -1, Xamarin.Forms.ScrollToPosition.MakeVisible, true);
        }

        private void Button_Clicked_Prev(object sender, EventArgs e)
        {
            if (this.TheCarousel.Position <= 0)
                return;
            this.TheCarousel.ScrollTo(this.TheCarousel.Position - 1, -1, Xamarin.Forms.ScrollToPosition.MakeVisible, true);
        }
    }
}
