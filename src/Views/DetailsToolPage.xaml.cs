/*
 * Code-behind for a page whose carousel is moved one item forward or back by two button handlers,
 * each stopping at the ends.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

namespace rentaLix.Views
{
    [XamlFilePath("Views\\DetailsToolPage.xaml")]
    public partial class DetailsToolPage : ContentPage
    {
        public DetailsToolPage()
        {
            InitializeComponent();
        }

        private void Button_Clicked_Next(object sender, EventArgs e)
        {
            // If ItemsSource is not an ICollection, the lifted comparison is false and nothing
            // scrolls; with 5 items, position 4 is not below 4, so the last item stays put.
            if (TheCarousel.Position < (TheCarousel.ItemsSource as System.Collections.ICollection)?.Count - 1)
                TheCarousel.ScrollTo(this.TheCarousel.Position + 1, -1);
        }

        private void Button_Clicked_Prev(object sender, EventArgs e)
        {
            // Math.Max keeps position 0 from becoming -1, so Prev on the first item scrolls to
            // item 0 again.
            TheCarousel.ScrollTo(Math.Max(this.TheCarousel.Position - 1, 0), -1);
        }
    }
}
