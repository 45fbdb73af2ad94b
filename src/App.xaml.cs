/*
 * Boots the Prism and Xamarin.Forms app. Initialization loads the XAML resources, picks a light or
 * dark theme, opens a local SQLite file and creates its tables, applies the saved language, and
 * then navigates to one of two login pages depending on whether an access token is stored. The
 * SQLite connection is kept in a static field that other code can share once DatabaseInit has run.
 * RegisterTypes maps each page to its view model, so the navigation URIs used during
 * initialization can resolve. The lifecycle overrides only log to the console.
 */
using Prism;
using Prism.Ioc;
using rentaLix.ViewModels;
using rentaLix.Views;
using Xamarin.Forms;
using SQLite;
using PrisaNex.Model;
using System;
using System.IO;
using Xamarin.Essentials;
using Prism.DryIoc;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using rentaLix.Helpers;

namespace rentaLix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
        #region Variables

        /// <summary>
        /// Shared connection. It stays null until DatabaseInit runs and is replaced by a new
        /// connection on each later run.
        /// </summary>
        public static SQLiteAsyncConnection Database;

        protected override void OnSleep()
        {
            base.OnSleep();
            System.Console.WriteLine("sleep");
        }

        protected override void OnStart()
        {
            base.OnStart();
            System.Console.WriteLine("start");
        }

        protected override void OnResume()
        {
            base.OnResume();
            System.Console.WriteLine("resume");
        }

        #endregion 

        #region Constructor

        /// <summary>
        /// Passes a null initializer, so no platform-specific registrations are added to the
        /// container.
        /// </summary>
        public App() : this(null)
        {
        }

        public App(IPlatformInitializer initializer) : base(initializer)
        {

        }

        /// <summary>
        /// Reruns the whole initialization. Each call opens a new database connection, subscribes
        /// HandleConnectivityChanged once more and navigates again.
        /// </summary>
        public void OpeniOS()
        {
            OnInitialized();
        }

        /// <summary>
        /// Prism calls this after RegisterTypes has filled the container. InitializeComponent comes
        /// first so that resources exist. DatabaseInit blocks until the tables are created, so they
        /// exist before navigation starts.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                InitializeComponent();
                DisplayMode();
                DatabaseInit();

                // When no language has been saved, the defaults are an empty country code and
                // "English".
                string CountryCode = Preferences.Get("CountryCode", "");
                string Country = Preferences.Get("Country", "English");
                CommanHelper.LanguageChangeHelper(new LanguageModel() { Country = Country, CountryCode = CountryCode });

                Connectivity.ConnectivityChanged += HandleConnectivityChanged;
                // Enables these experimental Xamarin.Forms controls and features for the pages
                // opened afterwards.
                Device.SetFlags(new[] {
                  "SwipeView_Experimental",
                  "Expander_Experimental",
                  "Shapes_Experimental",
                  "RadioButton_Experimental",
                  "AppTheme_Experimental"
                });

                // A missing or empty token leads to LoginPage, and any stored token leads to
                // OneTimeLoginPage. The leading "/" makes the URI absolute, so the page becomes
                // the root inside a fresh NavigationPage.
                if (string.IsNullOrEmpty(Preferences.Get("access_token", "")))
                {
                    NavigationService.NavigateAsync("/NavigationPage/LoginPage");
                }
                else
                {
                    NavigationService.NavigateAsync("/NavigationPage/OneTimeLoginPage");
                }
            }
            catch (Exception ex)
            {
                // Only the message is written, not the stack trace or the exception type.
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Follows the OS theme when it reports Dark or Light. For any other value, such as
        /// Unspecified, it records IsDisplayMode as "No" and falls back to the saved DisplayMode
        /// preference. For example, if the OS reports Unspecified and DisplayMode holds "Dark", the
        /// app uses Dark. An empty preference or any other value gives Light.
        /// </summary>
        public void DisplayMode()
        {
            string theme = Application.Current.RequestedTheme.ToString();
            if (theme == "Dark")
            {
                Current.UserAppTheme = OSAppTheme.Dark;
            }
            else if (theme == "Light")
            {
                Current.UserAppTheme = OSAppTheme.Light;
            }
            else
            {
                Preferences.Set("IsDisplayMode", "No");
                string DisplayMode = Preferences.Get("DisplayMode", "");
                if (DisplayMode == "Dark")
                {
                    Current.UserAppTheme = OSAppTheme.Dark;
                }
                else
                {
                    Current.UserAppTheme = OSAppTheme.Light;
                }
            }
        }

        void HandleConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
        }

        public void DatabaseInit()
        {
            // The file is AppDB.db3 in the local application data folder. In sqlite-net, the true
            // argument stores DateTime values as ticks.
            Database = new SQLiteAsyncConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AppDB.db3"), true);
            try
            {
                // Each Wait blocks until that table exists; for an existing table,
                // CreateTableAsync adds any missing columns. A failure surfaces as an exception
                // that the empty catch discards, so the tables after the failing one are not
                // created and nothing reports it.
                Database.CreateTableAsync<MyPossessionsListModel>().Wait();
                Database.CreateTableAsync<SaveTackModel>().Wait();
                Database.CreateTableAsync<SaveHorseModel>().Wait();
                Database.CreateTableAsync<ItemModel>().Wait();
                Database.CreateTableAsync<LocalDBIndexModel>().Wait();
            }
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// Each registration keys a page by its type name. A URI segment such as "LoginPage"
        /// therefore resolves to that page, with its paired view model set as the BindingContext.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Registered without a view model because it serves only as the container page in the
            // URIs used during initialization.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<DashBoardPage, DashBoardPageViewModel>();
            containerRegistry.RegisterForNavigation<LoginPage, LoginPageViewModel>();
            containerRegistry.RegisterForNavigation<OneTimeLoginPage, OneTimeLoginViewModel>();
            containerRegistry.RegisterForNavigation<HomePage, HomePageViewModel>();
            containerRegistry.RegisterForNavigation<MyProfilePage, MyProfilePageViewModel>();
            containerRegistry.RegisterForNavigation<RegistrationPage, RegistrationPageViewModel>();
            containerRegistry.RegisterForNavigation<EditUserDetailsPage, EditUserDetailsViewModel>();
            containerRegistry.RegisterForNavigation<ForgotPasswordPage, ForgotPasswordPageViewModel>();
            containerRegistry.RegisterForNavigation<ResetPasswordPage, ResetPasswordPageViewModel>();
            containerRegistry.RegisterForNavigation<SubscriptionPage, SubscriptionPageViewModel>();
            containerRegistry.RegisterForNavigation<TokenPage, TokenPageViewModel>();
            containerRegistry.RegisterForNavigation<AccountAndSettings, AccountAndSettingsViewModel>();
            containerRegistry.RegisterForNavigation<ChangePassword, ChangePasswordViewModel>();
            containerRegistry.RegisterForNavigation<MessagePage, MessageViewModel>();
            containerRegistry.RegisterForNavigation<MessageDetailsPage, MessageDetailsPageViewModel>();
            containerRegistry.RegisterForNavigation<MessageSupportPage, MessageSupportPageViewModel>();
            containerRegistry.RegisterForNavigation<ImagePage, ImageViewModel>();
            containerRegistry.RegisterForNavigation<DodgyGearPage, DodgyGearViewModel>();
            containerRegistry.RegisterForNavigation<DodgyGearDetailsPage, DodgyGearDetailsPageViewModel>();
            containerRegistry.RegisterForNavigation<EmergencyTapPage, EmergencyTapPageViewModel>();
            containerRegistry.RegisterForNavigation<MyPossessionsPage, MyPossessionsPageViewModel>();
            containerRegistry.RegisterForNavigation<HorsesImagePage, HorsesImageViewModel>();
            containerRegistry.RegisterForNavigation<AddToolPage, AddToolViewModel>();
            containerRegistry.RegisterForNavigation<AddHorsePage, AddHorseViewModel>();
            containerRegistry.RegisterForNavigation<AddPetPage, AddPetViewModel>();
            containerRegistry.RegisterForNavigation<AddTackPage, AddTackViewModel>();
            containerRegistry.RegisterForNavigation<HelpPage, HelpPageViewModel>();
            containerRegistry.RegisterForNavigation<PetImagePage, PetImageViewModel>();
            containerRegistry.RegisterForNavigation<DetailsTackPage, DetailsTackPageViewModel>();
            containerRegistry.RegisterForNavigation<DetailsToolPage, DetailsToolPageViewModel>();
            containerRegistry.RegisterForNavigation<DetailsHorsePage, DetailsHorsePageViewModel>();
            containerRegistry.RegisterForNavigation<DetailsPetPage, DetailsPetPageViewModel>();
            containerRegistry.RegisterForNavigation<MapPage, MapPageViewModel>();
            containerRegistry.RegisterForNavigation<EditImagePage, EditImagePageViewModel>();
            containerRegistry.RegisterForNavigation<AddPersonalPage, AddPersonalViewModel>();
            containerRegistry.RegisterForNavigation<DetailsPersonalPage, DetailsPersonalPageViewModel>();
            containerRegistry.RegisterForNavigation<LocalDataPage, LocalDataPageViewModel>();

        }
    }
}
