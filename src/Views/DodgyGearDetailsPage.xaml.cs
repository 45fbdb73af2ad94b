/*
 * Builds a detail page whose carousel item views are made in code rather than XAML. The
 * constructor installs a factory that builds one card per item: a cached image drawn over a
 * loading spinner, with a number label below bound to the item's ImageNumber. Tapping an image
 * runs ImageCommand on the carousel's BindingContext, passing the item's ImageSource. The back
 * button closes any open popups before it lets the page go back.
 */
using FFImageLoading.Forms;
using Prism.Events;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using Sharpnado.MaterialFrame;
using rentaLix.Helpers;
using rentaLix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DodgyGearDetailsPage : ContentPage
    {
        public DodgyGearDetailsPage()
        {
            InitializeComponent();
            // Set after InitializeComponent, because TheCarousel is only assigned by that call.
            TheCarousel.ItemTemplate = new DataTemplate(CreateImageItemTemplate);
        }

        protected override bool OnBackButtonPressed()
        {
            // With a null stack the comparison is false, so the normal back handling runs.
            if (PopupNavigation.Instance.PopupStack?.Count > 0)
            {
                // The pop is not awaited; returning true consumes the back press, so the page
                // stays while the popups close.
                PopupNavigation.Instance.PopAllAsync(true);
                return true;
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Page resources take precedence over application ones. A key missing from both yields
        /// null, and the callers' type checks then leave their defaults in place.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var pageValue))
                return pageValue;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                return appValue;
            return null;
        }

        private View CreateImageItemTemplate()
        {
            var loadingIndicator = new ActivityIndicator
            {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 30d
            };
            if (FindResource("Orange") is Color orange)
                loadingIndicator.Color = orange;

            var tapGesture = new TapGestureRecognizer();
            // The source is the carousel because each item view's BindingContext is the item, not
            // the page's view model.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ImageCommand", source: TheCarousel));
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ImageSource");

            var image = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            image.SetBinding(CachedImage.SourceProperty, "ImageSource");
            image.GestureRecognizers.Add(tapGesture);

            var imageGrid = new Grid();
            imageGrid.Children.Add(loadingIndicator);
            // The image is added after the indicator, so it draws on top and hides the spinner
            // once loaded.
            imageGrid.Children.Add(image);

            var materialFrame = new MaterialFrame
            {
                MaterialTheme = MaterialFrame.Theme.Acrylic,
                Padding = new Thickness(5d),
                Content = imageGrid
            };
            // If Dark is missing, the dark-theme value falls back to Color.Default.
            var darkColor = FindResource("Dark") is Color dark ? dark : Color.Default;
            materialFrame.SetAppThemeColor(MaterialFrame.LightThemeBackgroundColorProperty, Color.FromHex("#F1F1F1"), darkColor);

            var frame = new Frame
            {
                Padding = new Thickness(1d),
                BackgroundColor = Color.White,
                HasShadow = false,
                Content = materialFrame
            };
            // With four equal star columns, spanning columns 1 to 2 centres the card across the
            // middle half of the width.
            Grid.SetRow(frame, 0);
            Grid.SetColumn(frame, 1);
            Grid.SetColumnSpan(frame, 2);

            // The style is null if MeadiumLabel is not found, since the `as` cast gives null for a
            // missing key.
            var numberLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                Style = FindResource("MeadiumLabel") as Style,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            numberLabel.SetBinding(Label.TextProperty, "ImageNumber");
            // The label spans all four columns in the auto-sized second row, under the card.
            Grid.SetRow(numberLabel, 1);
            Grid.SetColumnSpan(numberLabel, 4);

            var itemGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            itemGrid.Children.Add(frame);
            itemGrid.Children.Add(numberLabel);

            return itemGrid;
        }
    }
}
