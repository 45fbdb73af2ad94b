/*
 * Code-behind for a XAML page whose next and previous buttons step a carousel one item at a time,
 * stopping at either end.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailsTackPage : ContentPage
    {
        public DetailsTackPage()
        {
            InitializeComponent();
        }

        void Button_Clicked_Next(object sender, EventArgs e)
        {
            // If ItemsSource is not an ICollection, the count is null and the comparison is false,
            // so nothing scrolls; with three items, position 1 moves to 2, and 2 stays.
            if (TheCarousel.Position < (TheCarousel.ItemsSource as System.Collections.ICollection)?.Count - 1)
                TheCarousel.ScrollTo(TheCarousel.Position + 1);
        }

        void Button_Clicked_Prev(object sender, EventArgs e)
        {
            // Stops at the first item.
            if (TheCarousel.Position > 0)
                TheCarousel.ScrollTo(TheCarousel.Position - 1);
        }
    }
}
