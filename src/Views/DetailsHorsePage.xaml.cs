/*
 * Shows a carousel of images, each drawn by a template built in code: a loading spinner, a framed
 * cached image and a number label. A position indicator follows the carousel. The constructor sets
 * the template, links position changes to the indicator and sizes the indicator from the view
 * model's image list. It sets the title now and again on every language change event. Next and
 * previous buttons move one item at a time and stop at the ends. Resources are looked up on the
 * page first, then on the application.
 */
using System;
using FFImageLoading.Forms;

using Sharpnado.MaterialFrame;

using rentaLix.Helpers;
using rentaLix.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views\\DetailsHorsePage.xaml")]
    public partial class DetailsHorsePage : ContentPage
    {
        public DetailsHorsePage()
        {
            // This must run first, so that TheCarousel and Indicator exist before they are used
            // below.
            InitializeComponent();

            TheCarousel.ItemTemplate = CreateImageTemplate();

            TheCarousel.PositionChanged += AnimateToNewVisibleImage;

            // The count is read once, here. If the binding context or the image list is still null
            // at this point, the count is 0, and it does not update later.
            Indicator.Count = (BindingContext as DetailsHorsePageViewModel)?.TackImage?.Count ?? 0;

            AppEventsHelper.LanguageChangeEvent += (s) =>
            {
                LanguageChange();
            };
            // Calling it directly sets the title before any language change event fires.
            LanguageChange();
        }

        void LanguageChange()
        {
            Title = PrisaNex.Helpers.TranslateHelper.Translate("MyPossession_Title");
        }

        void AnimateToNewVisibleImage(object sender, PositionChangedEventArgs e)
        {
            Indicator.Position = TheCarousel.Position;
        }

        private void Button_Clicked_Next(object sender, EventArgs e)
        {
            // If ItemsSource is not an ICollection, the count is null, the comparison is false and
            // nothing scrolls. With 3 items it scrolls only while Position is below 2.
            if (TheCarousel.Position < (TheCarousel.ItemsSource as System.Collections.ICollection)?.Count - 1)
                this.TheCarousel
                    .ScrollTo(this.TheCarousel.Position + 1, -1, Xamarin.Forms.ScrollToPosition.MakeVisible, true);
        }

        private void Button_Clicked_Prev(object sender, EventArgs e)
        {
            // Stops at the first item, so Position never goes below 0.
            if (this.TheCarousel.Position <= 0)
                return;
            // A group index of -1 means the items are not grouped.
            this.TheCarousel.ScrollTo(this.TheCarousel.Position - 1, -1, Xamarin.Forms.ScrollToPosition.MakeVisible, true);
        }

        DataTemplate CreateImageTemplate()
        {
            return new DataTemplate(() =>
            {
                var loadingIndicator = new ActivityIndicator
                {
                    Color = GetResource<Color>("Orange"),
                    IsRunning = true,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 30
                };

                var tapGesture = new TapGestureRecognizer();
                // The binding source is the carousel, so the command comes from the page's view
                // model, not from the item. The item's ImageSource is passed as the command
                // parameter.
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

                // The spinner is added before the image in the same cell. The image sits on top,
                // so the spinner shows only until the image is drawn.
                var imageGrid = new Grid();
                imageGrid.Children.Add(loadingIndicator);
                imageGrid.Children.Add(image);

                var materialFrame = new MaterialFrame
                {
                    MaterialTheme = MaterialFrame.Theme.Acrylic,
                    Padding = new Thickness(5),
                    Content = imageGrid
                };
                // The light theme uses a fixed hex colour, and the dark theme uses the "Dark"
                // resource.
                materialFrame.SetOnAppTheme(MaterialFrame.LightThemeBackgroundColorProperty, Color.FromHex("#F1F1F1"), GetResource<Color>("Dark"));

                var imageFrame = new Frame
                {
                    Padding = new Thickness(1),
                    BackgroundColor = Color.White,
                    HasShadow = false,
                    Content = materialFrame
                };
                // Of four equal columns, the image takes columns 1 and 2, so it fills the middle
                // half of the width.
                Grid.SetRow(imageFrame, 0);
                Grid.SetColumn(imageFrame, 1);
                Grid.SetColumnSpan(imageFrame, 2);

                var numberLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    Style = GetResource<Style>("MeadiumLabel"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                numberLabel.SetBinding(Label.TextProperty, "ImageNumber");
                Grid.SetRow(numberLabel, 1);
                // The label spans all four columns in the auto-height second row.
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
                itemGrid.Children.Add(imageFrame);
                itemGrid.Children.Add(numberLabel);

                return itemGrid;
            });
        }

        T GetResource<T>(string key)
        {
            // If the key is in neither dictionary, the application indexer throws. A value of
            // another type fails the cast.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (T)value;
            }

            return (T)Application.Current.Resources[key];
        }
    }
}
