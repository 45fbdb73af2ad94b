/*
 * Backs a dashboard screen that shows the user's name, the app version, an unread-message count
 * and a fixed menu, and turns menu taps and record-type taps into Prism navigation. The
 * constructor builds the menu and version text, and it stores the instance in a static field so
 * other code can reach it. GetList fetches the message count from the web service only when
 * Constants.Internet is set. NavigateCommand picks a route by comparing the tapped item's
 * localized Title. Logout asks for confirmation, calls the logout API, clears the stored token and
 * then resets to the login page. RecordTypeCommand maps fixed string keys to pages, some of them
 * with a "Type" parameter.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Prism.Commands;
using Prism.Navigation;
using System.Threading.Tasks;
using PrisaNex.Model;
using PrisaNex.AppResource;
using rentaLix.ServiceConfiguration;
using rentaLix.GlobalPopUpAndLoading;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;

namespace rentaLix.ViewModels
{
    public class DashBoardPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the most recently constructed instance, assigned in the constructor, so each new
        /// construction replaces the previous reference.
        /// </summary>
        public static DashBoardPageViewModel Current;
        private string _AppVersion;
        public string AppVersion
        {
            get { return _AppVersion; }
            set { SetProperty(ref _AppVersion, value); }
        }
        private bool IsManualIdentify;

        private ObservableCollection<PageModel> pageList;
        public ObservableCollection<PageModel> PageList
        {
            get { return pageList; }
            set { SetProperty(ref pageList, value); }
        }

        /// <summary>
        /// Both this field and _UserName read Preferences once, when the view model is constructed,
        /// and fall back to an empty string if the key is unset.
        /// </summary>
        private string _Name = Preferences.Get("Name", "");
        public string Name
        {
            get { return _Name; }
            set { SetProperty(ref _Name, value); }
        }

        private string _UserName = Preferences.Get("Username", "");
        public string UserName
        {
            get { return _UserName; }
            set { SetProperty(ref _UserName, value); }
        }

        private string _MessageCount;

        public string MessageCount
        {
            get { return _MessageCount; }
            set { SetProperty(ref _MessageCount, value); }
        }

        private bool _IsMessageCount;

        public bool IsMessageCount
        {
            get { return _IsMessageCount; }
            set { SetProperty(ref _IsMessageCount, value); }
        }

        private bool _IsExpanded;

        /// <summary>
        /// The getter also sets _ArrowIcon to one of two glyphs to match the current state, so
        /// reading IsExpanded decides which icon ArrowIcon returns.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                if (_IsExpanded)
                { _ArrowIcon = "\uF140"; }
                else
                { _ArrowIcon = "\uF143"; }
                return _IsExpanded;
            }
            set { SetProperty(ref _IsExpanded, value); }
        }

        private string _ArrowIcon = "\uF140";

        public string ArrowIcon
        {
            get { return _ArrowIcon; }
            set { SetProperty(ref _ArrowIcon, value); }
        }

        private INavigationService _navigationService;
        private WebServiceManager webServiceManager;

        public DashBoardPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            webServiceManager = new WebServiceManager();
            Current = this;

            // Android shows AppInfo.VersionString, and every other platform shows
            // AppInfo.BuildString.
            string versionNumber = Device.RuntimePlatform == Device.Android ? AppInfo.VersionString : AppInfo.BuildString;
            AppVersion = "dorneTor-it version " + versionNumber;

            // Logout is found later by comparing Title with AppResources.Logout, not by PageName,
            // so the Logout entry's Title must stay that resource string.
            PageList = new ObservableCollection<PageModel>
            {
                new PageModel()
                {
                    Icon = "\uF175",
                    Title = "Local Data",
                    PageName = "LocalDataPage",
                    IsMessage = false
                },
                new PageModel()
                {
                    Icon = "\uDB80\uDD9B",
                    Title = AppResources.Message,
                    PageName = "MessagePage",
                    IsMessage = true
                },
                new PageModel()
                {
                    Icon = "\uF2FC",
                    Title = AppResources.DodgyGear,
                    PageName = "DodgyGearPage",
                    IsMessage = false
                },
                new PageModel()
                {
                    Icon = "\uDB80\uDF9B",
                    Title = AppResources.Help,
                    PageName = "AccountAndSettings",
                    IsMessage =false
                },
                new PageModel()
                {
                    Icon = "\uF343",
                    Title = AppResources.Logout,
                    PageName = "LoginPage",
                    IsMessage =false
                }
            };
        }
        /// <summary>
        /// This is async void, so callers can't await it or observe its exceptions. It does nothing
        /// when offline, leaving the previous count on screen. If "UserID" was never stored, 0 is
        /// sent.
        /// </summary>
        public async void GetList()
        {
            if (Constants.Internet)
            {
                var response = await webServiceManager.MessageCount(Xamarin.Essentials.Preferences.Get("UserID", 0));
                // An empty or null Data leaves both properties unchanged. Data "3" sets
                // IsMessageCount true and MessageCount "3", while "0" sets IsMessageCount false
                // but still shows "0".
                if (!string.IsNullOrEmpty(response.Data))
                {
                    IsMessageCount = Convert.ToInt32(response.Data) > 0;
                    MessageCount = response.Data;
                }
            }
        }

        #region Navigate Commands

        public DelegateCommand<PageModel> NavigateCommand
        {
            get
            {
                // The command is created lazily on first read and then reused.
                return _NavigateCommand ?? (_NavigateCommand = new DelegateCommand<PageModel>(ExecuteNavigateCommand));
            }
        }

        private DelegateCommand<PageModel> _NavigateCommand;
        async void ExecuteNavigateCommand(PageModel SelectedMenuItem)
        {
            // Routes are chosen by the item's localized Title, so these comparisons depend on the
            // resource strings the menu was built with.
            if (SelectedMenuItem.Title == AppResources.Logout)
            {
                // The popup passes the text of the pressed button to the callback, and only a
                // match with AppResources.Yes continues. Any other answer just closes without
                // action.
                await PopupNavigation.Instance.PushAsync(new VehicleConfirmPopup(AppResources.Alert, AppResources.DoYouWantToLogout, AppResources.Yes, AppResources.No, async (x) =>
                {
                    if (x == AppResources.Yes)
                    {
                        if (Constants.Internet)
                        {
                            LoadingText = AppResources.Hangon;
                            LogOutModel logOutModel = new LogOutModel();
                            logOutModel.UserID = Xamarin.Essentials.Preferences.Get("UserID", 0);
                            logOutModel.SerialNo = Xamarin.Essentials.Preferences.Get("SerialNumber", "");
                            // IsBusy is raised only around the API call, and LoadingText is set
                            // before it so the loading indicator shows the right message.
                            IsBusy = true;
                            var response = await webServiceManager.LogOutApi();
                            IsBusy = false;
                            if (response.ErrorCode == 0)
                            {
                                // The stored token is blanked only after the server returns
                                // ErrorCode 0. On any other code the user stays logged in and sees
                                // the server's message.
                                Xamarin.Essentials.Preferences.Set("access_token", "");
                                // The leading slash makes this an absolute Prism navigation, which
                                // replaces the whole stack so the user can't go back to the
                                // dashboard after logging out.
                                await _navigationService.NavigateAsync("/NavigationPage/" + SelectedMenuItem.PageName);
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, response.ErrorMessage, null, null));
                            }
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, "Please check your internet connection", null, null));
                        }
                    }
                }));
            }
            else if (SelectedMenuItem.Title == AppResources.DodgyGear || SelectedMenuItem.Title == AppResources.Message)
            {
                // DodgyGear and Message need a connection, so offline taps show an alert instead
                // of navigating.
                if (Constants.Internet)
                {
                    await _navigationService.NavigateAsync("NavigationPage/" + SelectedMenuItem.PageName);
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, AppResources.InternetMessage, null, null));
                }
            }
            else
            {
                // Every other item navigates relatively, without checking the connection.
                await _navigationService.NavigateAsync("NavigationPage/" + SelectedMenuItem.PageName);
            }
        }

        private DelegateCommand<string> _RecordTypeCommand;
        /// <summary>
        /// The command can't execute while IsBusy is true. The async lambda awaits
        /// ExecuteRecordTypeCommand so that its exceptions reach the catch there.
        /// </summary>
        public DelegateCommand<string> RecordTypeCommand =>
            _RecordTypeCommand ?? (_RecordTypeCommand = new DelegateCommand<string>(async (name) => await ExecuteRecordTypeCommand(name), (name) => !IsBusy));

        public async Task ExecuteRecordTypeCommand(string name)
        {
            try
            {
                NavigationParameters nav = new NavigationParameters();
                // The keys are fixed strings supplied by the view, and an unmatched name falls
                // through the switch without navigating. Personal, Tool, Tack and Pets all open
                // PetImagePage and differ only in the "Type" parameter.
                switch (name)
                {
                    // Only My_Possessions checks Constants.Internet, and the other cases navigate
                    // whether or not there is a connection.
                    case "My_Possessions":
                        if (Constants.Internet)
                        {
                            await _navigationService.NavigateAsync("NavigationPage/MyPossessionsPage");
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, AppResources.InternetMessage, null, null));
                        }
                        break;
                    case "Personal":
                        nav.Add("Type", Constants.GenericToolType.Personal);
                        await _navigationService.NavigateAsync("NavigationPage/PetImagePage", nav);
                        break;
                    case "Tool":
                        nav.Add("Type", Constants.GenericToolType.Tool);
                        await _navigationService.NavigateAsync("NavigationPage/PetImagePage",nav);
                        break;
                    case "Horses":
                        await _navigationService.NavigateAsync("NavigationPage/HorsesImagePage");
                        break;
                    case "Tack":
                        nav.Add("Type", Constants.GenericToolType.Tack);
                        await _navigationService.NavigateAsync("NavigationPage/PetImagePage", nav);
                        break;
                    case "Pets":
                        nav.Add("Type", Constants.GenericToolType.Pet);
                        await _navigationService.NavigateAsync("NavigationPage/PetImagePage", nav);
                        break;
                    case "Home":
                        await _navigationService.NavigateAsync("NavigationPage/HomePage");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Navigation failures are only written to the console, and the user gets no alert.
                Console.WriteLine(ex.Message);
            }
        }
        #endregion

    }

}
