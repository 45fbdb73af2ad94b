/*
 * Shows a centred horizontal row with a running activity indicator and a label. The label's text
 * binds to LoadingText, so the message comes from whatever BindingContext the view is given.
 */
using Xamarin.Forms;

namespace rentaLix.GlobalPopUpAndLoading
{
    public class PopUpLoading : ContentView
    {
        public PopUpLoading()
        {
            var text = new Label { VerticalOptions = LayoutOptions.Center };
            text.SetBinding(Label.TextProperty, "LoadingText");
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Children = { new ActivityIndicator { IsRunning = true }, text }
            };
        }
    }
}
