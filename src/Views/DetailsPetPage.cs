/*
 * Builds a pet details page entirely in code: an image carousel with arrow labels and a dot
 * indicator, a column of caption-and-value labels, a report button and two toolbar icons. Every
 * value and command is bound by property path to the page's BindingContext, which this code never
 * sets. Colours, styles and fonts are read from application resources by key. InitializeComponent
 * must run before anything else here, because the carousel and indicator fields are assigned only
 * there.
 */
using System;
using FFImageLoading.Forms;
using PrisaNex.AppResource;
using Sharpnado.MaterialFrame;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.Helpers;
using rentaLix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailsPetPage : ContentPage
    {
        private CarouselView TheCarousel;
        private IndicatorView Indicator;

        public DetailsPetPage()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Returns both the indicator and the carousel to the first item, so the page opens on the
        /// first image the next time it is shown.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Indicator.Position = 0;
            TheCarousel.Position = 0;
        }

        private void Button_Clicked_Next(object sender, EventArgs e)
        {
            // If ItemsSource is not an ICollection, the count is null and the lifted comparison is
            // false, so nothing scrolls. With 3 items, position 1 moves to 2, and position 2 stays
            // put because 2 < 2 fails.
            if (TheCarousel.Position < (TheCarousel.ItemsSource as System.Collections.ICollection)?.Count - 1)
                TheCarousel.ScrollTo(TheCarousel.Position+1);
        }
        private void Button_Clicked_Prev(object sender, EventArgs e)
        {
            if (TheCarousel.Position > 0)
                TheCarousel.ScrollTo(TheCarousel.Position - 1);
        }

        /// <summary>
        /// Layout has three rows: a fixed 250-unit gallery, the details in the star row, and the
        /// button sized to fit. Loading is added last, so it draws on top of the whole content
        /// grid.
        /// </summary>
        private void InitializeComponent()
        {
            Visual = VisualMarker.Material;
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            Title = "My Possessions";
            this.SetOnAppTheme<object>(BackgroundColorProperty, GetResource<object>("Light"), GetResource<object>("Dark"));

            var titleLabel = new Label
            {
                Text = "Pet possessions",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Style = GetResource<Style>("NavigationTitle")
            };
            NavigationPage.SetTitleView(this, titleLabel);

            ToolbarItems.Add(CreateToolbarItem("DeleteCommand", "\uF1C0", 0));
            ToolbarItems.Add(CreateToolbarItem("EditCommand", "\uF3EB", 1));

            Indicator = new IndicatorView
            {
                StyleId = "Indicator",
                IndicatorsShape = IndicatorShape.Circle,
                IndicatorSize = 20,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 0, 0)
            };
            Indicator.SetOnAppTheme<object>(IndicatorView.IndicatorColorProperty, Color.LightGray, GetResource<object>("Silver"));
            Indicator.SetOnAppTheme<object>(IndicatorView.SelectedIndicatorColorProperty, GetResource<object>("Dark"), GetResource<object>("Light"));
            Grid.SetRow(Indicator, 1);
            Grid.SetColumnSpan(Indicator, 2);

            TheCarousel = new CarouselView
            {
                StyleId = "TheCarousel",
                IndicatorView = Indicator,
                ItemTemplate = new DataTemplate(LoadCarouselItemTemplate)
            };
            TheCarousel.SetBinding(ItemsView.ItemsSourceProperty, "TackImage", BindingMode.TwoWay);
            Grid.SetRow(TheCarousel, 0);
            Grid.SetColumn(TheCarousel, 1);

            var galleryGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            Grid.SetRow(galleryGrid, 0);
            galleryGrid.Children.Add(CreateArrowLabel("\uF141", 0, Button_Clicked_Prev));
            galleryGrid.Children.Add(TheCarousel);
            galleryGrid.Children.Add(CreateArrowLabel("\uF142", 2, Button_Clicked_Next));
            galleryGrid.Children.Add(Indicator);

            var detailsLayout = new StackLayout { Spacing = 10 };
            Grid.SetRow(detailsLayout, 1);
            detailsLayout.Children.Add(CreateDetailLabel("Pet Type", "HorseType"));
            detailsLayout.Children.Add(CreateDetailLabel(Translate("Name"), "Name"));
            detailsLayout.Children.Add(CreateDetailLabel(Translate("Breed"), "Breed"));
            detailsLayout.Children.Add(CreateDetailLabel(Translate("Colour"), "Colour"));
            detailsLayout.Children.Add(CreateDetailLabel(Translate("Description"), "Description"));
            detailsLayout.Children.Add(CreateDetailLabel(Translate("EquineID"), "EquineID"));
            detailsLayout.Children.Add(CreateDetailLabel(Translate("UniquedDescription"), "UniquedDescription"));

            var reportButton = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(30, 0)
            };
            reportButton.SetBinding(Button.TextProperty, "Report");
            reportButton.SetBinding(Button.CommandProperty, "ReportCommand");
            Grid.SetRow(reportButton, 2);

            var contentGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = 250 },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 20,
                Padding = new Thickness(10, 5)
            };
            contentGrid.Children.Add(galleryGrid);
            contentGrid.Children.Add(detailsLayout);
            contentGrid.Children.Add(reportButton);

            var rootGrid = new Grid();
            rootGrid.Children.Add(contentGrid);
            rootGrid.Children.Add(new Loading());

            Content = rootGrid;
        }

        /// <summary>
        /// Called once per carousel item, so each item's BindingContext is one element of
        /// TackImage.
        /// </summary>
        private View LoadCarouselItemTemplate()
        {
            var tap = new TapGestureRecognizer();
            // The item's own context is the image element, so the command is taken from the
            // carousel's BindingContext while the parameter comes from the item.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ImageCommand", source: TheCarousel));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ImageSource");

            var image = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            image.SetBinding(CachedImage.SourceProperty, "ImageSource");
            image.GestureRecognizers.Add(tap);

            var imageGrid = new Grid();
            // The spinner is added before the image, so it sits underneath and shows only until
            // the loaded image covers it.
            imageGrid.Children.Add(new ActivityIndicator
            {
                IsRunning = true,
                Color = Color.FromHex("#FF9100"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 30
            });
            imageGrid.Children.Add(image);

            var materialFrame = new MaterialFrame
            {
                MaterialTheme = MaterialFrame.Theme.Acrylic,
                Padding = new Thickness(5),
                Content = imageGrid
            };
            materialFrame.SetOnAppTheme<object>(MaterialFrame.LightThemeBackgroundColorProperty, Color.FromHex("#F1F1F1"), GetResource<object>("Dark"));

            var imageFrame = new Frame
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(1),
                HasShadow = false,
                Content = materialFrame
            };
            // Columns 1 and 2 of four equal columns place the image in the middle half of the
            // item's width.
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
            // The number label spans all four columns in the second row, centred under the image.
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
        }

        private static ToolbarItem CreateToolbarItem(string commandPath, string glyph, int priority)
        {
            var item = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = priority,
                IconImageSource = new FontImageSource
                {
                    Glyph = glyph,
                    Size = 30,
                    Color = Color.White,
                    FontFamily = "MaterialFontFamily"
                }
            };
            // Binds against the page's context, because the toolbar item takes its BindingContext
            // from the page.
            item.SetBinding(MenuItem.CommandProperty, commandPath);
            return item;
        }

        private static Label CreateArrowLabel(string glyph, int column, EventHandler tapped)
        {
            var label = new Label
            {
                Text = glyph,
                FontSize = 25,
                VerticalOptions = LayoutOptions.Center,
                Style = GetResource<Style>("IconLabel")
            };
            Grid.SetRow(label, 0);
            Grid.SetColumn(label, column);

            var tap = new TapGestureRecognizer();
            // The shared page handlers are wired through a tap gesture, because a Label raises no
            // click event of its own.
            tap.Tapped += tapped;
            label.GestureRecognizers.Add(tap);
            return label;
        }

        /// <summary>
        /// Produces "caption : value" as three spans that share one style. Only the last span is
        /// bound, and it uses the label's BindingContext.
        /// </summary>
        private static Label CreateDetailLabel(string caption, string valuePath)
        {
            var style = GetResource<Style>("LargLabel");

            var valueSpan = new Span { Style = style };
            valueSpan.SetBinding(Span.TextProperty, valuePath);

            var text = new FormattedString();
            text.Spans.Add(new Span { Text = caption, FontAttributes = FontAttributes.Bold, Style = style });
            text.Spans.Add(new Span { Text = " : ", FontAttributes = FontAttributes.Bold, Style = style });
            text.Spans.Add(valueSpan);

            return new Label { FormattedText = text };
        }

        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private static T GetResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }
    }
}
