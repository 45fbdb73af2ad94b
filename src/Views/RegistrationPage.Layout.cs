/*
 * Builds the registration form in code, binding every input to the page's binding context through
 * path strings such as "FName" and "IsFName", so that context must expose those names.
 * CreateFieldFrame puts each field in a frame, with an optional error label whose text and
 * visibility are bound. The organisation and access codes use CreateCodeFrame instead. Styles and
 * colors are looked up in the application resources by FindStaticResource. The form and a Loading
 * view share one Grid, so Loading, added last, draws over the form.
 */
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.Helpers;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.Forms;

namespace rentaLix.Views
{
    public partial class RegistrationPage : ContentPage
    {
        private EntryWithoutUnderLine F_NAME, LAST_NAME, birthdate, EMAIL, CountryEntry, POST_CODE, MOBILE;
        private Label LABEL_COUNTRY;

        private void InitializeComponent()
        {
            Visual = VisualMarker.Material;
            this.SetOnAppTheme(BackgroundColorProperty, FindStaticResource("Light"), FindStaticResource("Dark"));

            var titleLabel = new Label
            {
                Text = Translate("RegistrationForm"),
                Style = (Style)FindStaticResource("NavigationTitle")
            };
            NavigationPage.SetTitleView(this, titleLabel);

            var form = new StackLayout
            {
                Spacing = 6d,
                Padding = new Thickness(10d)
            };

            F_NAME = new EntryWithoutUnderLine
            {
                Style = (Style)FindStaticResource("CustomEntry"),
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeWord)
            };
            F_NAME.SetBinding(Entry.TextProperty, "FName");
            F_NAME.Unfocused += EntryWithoutUnderLine_Unfocused;
            form.Children.Add(CreateFieldFrame(F_NAME, CreateErrorLabel("FNameMessage", "IsFName")));

            LAST_NAME = new EntryWithoutUnderLine
            {
                Style = (Style)FindStaticResource("CustomEntry"),
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeWord)
            };
            LAST_NAME.SetBinding(Entry.TextProperty, "LName");
            LAST_NAME.Unfocused += EntryWithoutUnderLine_Unfocused_1;
            form.Children.Add(CreateFieldFrame(LAST_NAME, CreateErrorLabel("LNameMessage", "IsLName")));

            birthdate = new EntryWithoutUnderLine
            {
                Keyboard = Keyboard.Numeric,
                Style = (Style)FindStaticResource("CustomEntry"),
                MaxLength = 8
            };
            birthdate.Unfocused += birthdate_Unfocused;
            birthdate.Focused += birthdate_Focused;
            birthdate.SetBinding(Entry.TextProperty, "DOB");
            form.Children.Add(CreateFieldFrame(birthdate, CreateErrorLabel("DOBMessage", "IsDOB")));

            EMAIL = new EntryWithoutUnderLine
            {
                Style = (Style)FindStaticResource("CustomEntry"),
                Keyboard = Keyboard.Email,
                TextTransform = TextTransform.Lowercase
            };
            EMAIL.SetBinding(Entry.TextProperty, "Email");
            form.Children.Add(CreateFieldFrame(EMAIL, CreateErrorLabel("EmailMessage", "IsEmail")));

            CountryEntry = new EntryWithoutUnderLine
            {
                Style = (Style)FindStaticResource("CustomEntry"),
                IsReadOnly = true
            };
            CountryEntry.SetBinding(IsVisibleProperty, "IsEntryCountry");
            CountryEntry.SetBinding(Entry.TextProperty, "Country");

            LABEL_COUNTRY = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = 20d,
                TextColor = Color.Gray
            };
            LABEL_COUNTRY.SetBinding(IsVisibleProperty, "IsLabelCountry");

            var countryIcon = new Label
            {
                Text = "\uF35D",
                Style = (Style)FindStaticResource("IconLabel"),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(countryIcon, 0);
            Grid.SetColumnSpan(countryIcon, 2);

            var countryTap = new TapGestureRecognizer();
            countryTap.SetBinding(TapGestureRecognizer.CommandProperty, "CountryCommand");
            var countryOverlay = new Grid();
            countryOverlay.GestureRecognizers.Add(countryTap);

            var countryContent = new Grid();
            countryContent.Children.Add(CountryEntry);
            countryContent.Children.Add(LABEL_COUNTRY);
            countryContent.Children.Add(countryIcon);
            countryContent.Children.Add(countryOverlay);

            var countryFrame = CreateFieldFrame(countryContent, CreateErrorLabel("CountryMessage", "IsCountry"));
            var countryFrameTap = new TapGestureRecognizer();
            countryFrameTap.SetBinding(TapGestureRecognizer.CommandProperty, "CountryCommand");
            countryFrame.GestureRecognizers.Add(countryFrameTap);
            form.Children.Add(countryFrame);

            var addressEntry = new EntryWithoutUnderLine
            {
                Style = (Style)FindStaticResource("CustomEntry"),
                Placeholder = Translate("Address"),
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeWord)
            };
            addressEntry.SetBinding(Entry.TextProperty, "Address");
            addressEntry.Unfocused += EntryWithoutUnderLine_Unfocused_2;
            form.Children.Add(CreateFieldFrame(addressEntry, null));

            POST_CODE = new EntryWithoutUnderLine
            {
                MaxLength = 10,
                Style = (Style)FindStaticResource("CustomEntry"),
                TextTransform = TextTransform.Uppercase
            };
            POST_CODE.SetBinding(Entry.TextProperty, "PostCode");
            form.Children.Add(CreateFieldFrame(POST_CODE, CreateErrorLabel("PostCodeMessage", "IsPostCode")));

            var countryCodeLabel = new Label
            {
                Padding = new Thickness(10d),
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                BackgroundColor = Color.LightGray
            };
            countryCodeLabel.SetBinding(Label.TextProperty, "CountryCode");
            countryCodeLabel.SetBinding(IsVisibleProperty, "IsCountryCode");

            MOBILE = new EntryWithoutUnderLine
            {
                Style = (Style)FindStaticResource("CustomEntry"),
                MaxLength = 14,
                Keyboard = Keyboard.Telephone,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            MOBILE.SetBinding(Entry.TextProperty, "Mobile");

            var mobileRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            mobileRow.Children.Add(countryCodeLabel);
            mobileRow.Children.Add(MOBILE);
            form.Children.Add(CreateFieldFrame(mobileRow, CreateErrorLabel("MobileMessage", "IsMobile")));

            var organisationEntry = new EntryWithoutUnderLine
            {
                Placeholder = Translate("OrganisationCode"),
                TextTransform = TextTransform.Uppercase,
                MaxLength = 6
            };
            organisationEntry.SetBinding(Entry.TextProperty, "OrganizationCode");
            var organisationBehavior = new EventToCommandBehavior { EventName = "Unfocused" };
            organisationBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "OrganisationCommand");
            organisationEntry.Behaviors.Add(organisationBehavior);
            form.Children.Add(CreateCodeFrame(organisationEntry));
            form.Children.Add(CreateCodeMessageLabel("IsOrganizationCodeMessage", "IsOrganizationCode"));

            var accessCodeEntry = new EntryWithoutUnderLine
            {
                Placeholder = "Access Key",
                MaxLength = 8
            };
            accessCodeEntry.SetBinding(Entry.TextProperty, "AccessCode");
            form.Children.Add(CreateCodeFrame(accessCodeEntry));
            form.Children.Add(CreateCodeMessageLabel("IsAccessCodeMessage", "IsAccessCode"));

            var buttons = new Grid
            {
                ColumnSpacing = 20d,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var saveButton = new Button { Text = Translate("Save") };
            Grid.SetColumn(saveButton, 1);
            saveButton.SetBinding(Button.CommandProperty, "SignupCommand");
            buttons.Children.Add(saveButton);

            var backButton = new Button
            {
                Text = Translate("Back"),
                BackgroundColor = (Color)FindStaticResource("Gray")
            };
            Grid.SetColumn(backButton, 0);
            backButton.SetBinding(Button.CommandProperty, "CancelCommand");
            buttons.Children.Add(backButton);

            form.Children.Add(buttons);

            var root = new Grid();
            root.Children.Add(form);
            root.Children.Add(new Loading());

            Content = new ScrollView { Content = root };
        }

        /// <summary>
        /// The field goes in row 0 and the error label in row 1. With a null label, row 1 has no
        /// children, so its Auto height adds no space.
        /// </summary>
        private static Frame CreateFieldFrame(View field, Label errorLabel)
        {
            var grid = new Grid { RowSpacing = 0d };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Grid.SetRow(field, 0);
            grid.Children.Add(field);

            if (errorLabel != null)
            {
                Grid.SetRow(errorLabel, 1);
                grid.Children.Add(errorLabel);
            }

            return new Frame
            {
                Style = (Style)FindStaticResource("FrameEntry"),
                BorderColor = Color.Gray,
                Content = grid
            };
        }

        private static Label CreateErrorLabel(string messagePath, string visiblePath)
        {
            var label = new Label { Style = (Style)FindStaticResource("ErrorStyle") };
            label.SetBinding(Label.TextProperty, messagePath);
            label.SetBinding(IsVisibleProperty, visiblePath);
            return label;
        }

        /// <summary>
        /// The outer frame's padding of 1 on a white background shows as a thin white border around
        /// the themed inner frame.
        /// </summary>
        private static Frame CreateCodeFrame(View entry)
        {
            var inner = new Frame
            {
                HasShadow = false,
                CornerRadius = 5f,
                BorderColor = Color.Black,
                Padding = new Thickness(10d, 2d),
                Content = entry
            };
            inner.SetOnAppTheme(BackgroundColorProperty, FindStaticResource("Light"), FindStaticResource("Dark"));

            return new Frame
            {
                Padding = new Thickness(1d),
                BackgroundColor = Color.White,
                HasShadow = false,
                Content = inner
            };
        }

        private static Label CreateCodeMessageLabel(string messagePath, string visiblePath)
        {
            var label = new Label
            {
                TextColor = Color.Red,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            label.SetBinding(Label.TextProperty, messagePath);
            label.SetBinding(IsVisibleProperty, visiblePath);
            return label;
        }

        /// <summary>
        /// Runs the translation extension directly with no service provider, returning the text for
        /// the key.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        /// Returns null when the application, its resources or the key is absent. A (Style) cast
        /// then gives null, while a (Color) cast throws.
        /// </summary>
        private static object FindStaticResource(string key)
        {
            object value = null;
            Application.Current?.Resources?.TryGetValue(key, out value);
            return value;
        }
    }
}
