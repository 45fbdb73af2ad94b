/*
 * Builds the subscription screen in code on top of the XAML-declared mainStack. The constructor
 * sets a theme-dependent background and a translated title view, then appends a payment
 * confirmation overlay and an access-key entry panel. Neither view holds data of its own: every
 * changing value, the overlay's visibility and both buttons' commands come from bindings resolved
 * against the page's BindingContext, which the children inherit. A binding to a property the
 * context lacks simply leaves that control at its default. Two static helpers supply app resources
 * and translated strings to the builders.
 */
using System;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionPage : ContentPage
    {
        /// <summary>
        /// Shared by the heading and the emphasised spans in the overlay so all highlighted values
        /// use one colour.
        /// </summary>
        private static readonly Color AccentColor = Color.FromHex("#5C1513");

        public SubscriptionPage()
        {
            // Must run first, because it creates mainStack from the XAML and the constructor
            // appends to it at the end.
            InitializeComponent();
            Visual = VisualMarker.Material;
            // The background follows the system light or dark theme, using the app resources keyed
            // "Light" and "Dark".
            this.SetOnAppTheme(BackgroundColorProperty, StaticResource("Light"), StaticResource("Dark"));

            var titleLabel = new Label
            {
                Text = Translate("SubscriptionPage"),
                Style = (Style)StaticResource("NavigationTitle")
            };
            NavigationPage.SetTitleView(this, titleLabel);

            // Both views are appended after whatever the XAML already placed in mainStack, overlay
            // first.
            mainStack.Children.Add(CreatePaymentOverlay());
            mainStack.Children.Add(CreateAccessKeyPanel());
        }

        /// <summary>
        /// The view model shows or hides the whole overlay through IsContentView. Its only
        /// interactive control is the Done button.
        /// </summary>
        private View CreatePaymentOverlay()
        {
            var overlay = new ContentView
            {
                BackgroundColor = Color.FromHex("#A6000000"),
                Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            overlay.SetBinding(IsVisibleProperty, "IsContentView");

            // The middle Auto row takes the frame's natural height and the two equal star rows
            // split the remaining space, so the frame sits vertically centred.
            var overlayGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var frame = new Frame
            {
                BorderColor = Color.LightGray,
                CornerRadius = 3,
                HasShadow = false,
                Visual = VisualMarker.Material,
                Padding = new Thickness(20),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(frame, 1);

            var stack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 6
            };

            stack.Children.Add(new Label
            {
                Text = Translate("PaymentSuccessful"),
                FontSize = 26,
                FontAttributes = FontAttributes.Bold,
                TextColor = AccentColor
            });

            var packageLabel = new Label
            {
                FontSize = 26,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };
            packageLabel.SetBinding(Label.TextProperty, "PackageDisplayName");
            stack.Children.Add(packageLabel);

            var paidAmountSpan = new Span
            {
                TextColor = AccentColor,
                FontSize = 24,
                FontAttributes = FontAttributes.Bold
            };
            paidAmountSpan.SetBinding(Span.TextProperty, "PaidAmount");
            // A single-span formatted label lets the amount take the span's colour, size and
            // weight. The text is whatever PaidAmount converts to.
            stack.Children.Add(new Label { FormattedText = new FormattedString { Spans = { paidAmountSpan } } });

            var subscriptionSpan = new Span
            {
                Text = Translate("Subscriptionup"),
                TextColor = Color.Black,
                FontSize = 20
            };
            var permanentSpan = new Span
            {
                Text = "Permanent",
                TextColor = AccentColor,
                FontSize = 24,
                FontAttributes = FontAttributes.Bold
            };
            // The translated text and the literal "Permanent" sit in one label, each with its own
            // styling.
            stack.Children.Add(new Label { FormattedText = new FormattedString { Spans = { subscriptionSpan, permanentSpan } } });

            var totalToolsSpan = new Span
            {
                Text = Translate("TotalTools"),
                TextColor = Color.Black,
                FontSize = 18
            };
            var toolCountSpan = new Span
            {
                TextColor = AccentColor,
                FontSize = 24,
                FontAttributes = FontAttributes.Bold
            };
            // The bound tool count follows the translated TotalTools text on the same line.
            toolCountSpan.SetBinding(Span.TextProperty, "ToolCanBeAdded");
            stack.Children.Add(new Label { FormattedText = new FormattedString { Spans = { totalToolsSpan, toolCountSpan } } });

            var doneButton = new Button { Text = Translate("Done") };
            // No click handler is attached here. Tapping runs the bound DoneCommand, and that
            // command's CanExecute also governs whether the button is enabled.
            doneButton.SetBinding(Button.CommandProperty, "DoneCommand");
            stack.Children.Add(doneButton);

            frame.Content = stack;
            overlayGrid.Children.Add(frame);
            overlay.Content = overlayGrid;
            return overlay;
        }

        /// <summary>
        /// Stacks four controls in order: a prompt, a framed entry bound to AccessCode, an error
        /// label, and a submit button.
        /// </summary>
        private View CreateAccessKeyPanel()
        {
            var panel = new StackLayout
            {
                Margin = new Thickness(20, 0, 20, 0),
                BackgroundColor = Color.LightGray,
                Padding = new Thickness(15)
            };

            var infoLabel = new Label
            {
                Margin = new Thickness(0, 10, 0, 15),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = "If you bought dorneTor-it online, Enter you Access key below"
            };
            // Uses the theme pair in reverse of the page background, so the text is drawn with the
            // "Dark" resource under the light theme.
            infoLabel.SetOnAppTheme(Label.TextColorProperty, StaticResource("Dark"), StaticResource("Light"));
            panel.Children.Add(infoLabel);

            // The white outer frame with 1 unit of padding shows as a thin white edge around the
            // inner bordered frame.
            var outerFrame = new Frame
            {
                Padding = new Thickness(1),
                BackgroundColor = Color.White,
                HasShadow = false
            };

            var innerFrame = new Frame
            {
                HasShadow = false,
                CornerRadius = 5,
                BorderColor = Color.Black,
                Padding = new Thickness(10, 2)
            };
            innerFrame.SetOnAppTheme(BackgroundColorProperty, StaticResource("Light"), StaticResource("Dark"));

            var accessKeyEntry = new EntryWithoutUnderLine
            {
                Placeholder = "Access Key",
                MaxLength = 12
            };
            // Entry text binds two-way by default, so the typed key flows into AccessCode. Input
            // stops at 12 characters.
            accessKeyEntry.SetBinding(Entry.TextProperty, "AccessCode");

            innerFrame.Content = accessKeyEntry;
            outerFrame.Content = innerFrame;
            panel.Children.Add(outerFrame);

            var messageLabel = new Label
            {
                TextColor = Color.Red,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            messageLabel.SetBinding(Label.TextProperty, "IsAccessCodeMessage");
            // The text comes from IsAccessCodeMessage but is shown only while IsAccessCode is
            // true, so a message can be set without being displayed.
            messageLabel.SetBinding(IsVisibleProperty, "IsAccessCode");
            panel.Children.Add(messageLabel);

            var submitButton = new Button
            {
                Text = "Submit",
                Margin = new Thickness(0, 5, 0, 20)
            };
            // No CommandParameter is set, so the command gets the key from AccessCode rather than
            // from the button.
            submitButton.SetBinding(Button.CommandProperty, "Update_Subscription_ByCode_Command");
            panel.Children.Add(submitButton);

            return panel;
        }

        /// <summary>
        /// Looks the key up in the application-level resource dictionary on every call. A missing
        /// key makes the indexer throw KeyNotFoundException. The result is returned as object, so
        /// callers cast it to Style or pass it straight to SetOnAppTheme.
        /// </summary>
        private static object StaticResource(string key)
        {
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Creates a new TranslateExtension on each call and asks it for its value directly,
        /// passing a null service provider. The cast throws InvalidCastException if the extension
        /// returns anything other than a string.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}
