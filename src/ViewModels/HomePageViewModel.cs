/*
 * Drives the home screen: the constructor builds the fixed menu in PageList and starts the
 * unread-message request, and NavigateCommand routes a tapped PageModel by comparing its Title
 * with localized resource strings. Menu entries that need the server check Constants.Internet
 * first and show an alert popup when it is false. Initialize runs after navigation, awaits
 * Get_UserTotalToolsLeft and, at most once per app process, calls Check2StepVerification; when
 * that succeeds it may offer to enable two-step verification through a chain of popups. Language
 * choice is handled by a toggle command and an override that applies the language and reloads the
 * home page.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using Prism.Mvvm;
using PrisaNex.ViewModels;
using AppResource = PrisaNex.AppResource;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using PrisaNex.Model;
using Prism.Commands;
using rentaLix.ServiceConfiguration;
using Prism.Navigation;
using Xamarin.Essentials;
using rentaLix.Helpers;
using rentaLix.GlobalPopUpAndLoading;
using Rg.Plugins.Popup.Services;

namespace rentaLix.ViewModels
{
    public class HomePageViewModel : ViewModelBase
    {
        /// <summary>
        /// Points at the most recently constructed instance, because each constructor run
        /// overwrites it.
        /// </summary>
        public static HomePageViewModel Current;

        INavigationService _navigationService;

        WebServiceManager webServiceManager;

        #region [ Bindable Properties ]
        public DelegateCommand<PageModel> NavigateCommand { get; set; }

        private ObservableCollection<PageModel> pageList;
        public ObservableCollection<PageModel> PageList
        {
            get { return pageList; }
            set { SetProperty(ref pageList, value); }
        }
        private string appVersion;

        public string AppVersion
        {
            get { return appVersion; }
            set { SetProperty(ref appVersion, value); }
        }
        #endregion

        private string _MessageCount;
        public string MessageCount
        {
            get
            {
                return _MessageCount;
            }
            set
            {
                SetProperty(ref _MessageCount, value);
            }
        }
        private bool _IsMessageCount;
        public bool IsMessageCount
        { 
            get
            {
                return _IsMessageCount;
            }
            set
            {
                SetProperty(ref _IsMessageCount, value);
            }
        }
        private string _TotalTool;
        public string TotalTool
        {
            get
            {
                return _TotalTool;
            }
            set
            {
                SetProperty(ref _TotalTool, value);
            }
        }

        /// <summary>
        /// Runs as async void, so callers don't wait for it. It fetches the count for the stored
        /// UserID, or 0 when none is saved. When offline or when Data is empty, both properties
        /// stay unchanged. Example: Data "3" gives IsMessageCount true and MessageCount "3", while
        /// Data "0" gives IsMessageCount false but still stores "0".
        /// </summary>
        public async void GetList()
        {
            if (Constants.Internet)
            {
                var result = await webServiceManager.MessageCount(Preferences.Get("UserID", 0));
                if (!string.IsNullOrEmpty(result.Data))
                {
                    // Data must be a numeric string here, because Convert.ToInt32 throws a
                    // FormatException otherwise.
                    IsMessageCount = Convert.ToInt32(result.Data) > 0;
                    MessageCount = result.Data;
                }
            }
        }

        public HomePageViewModel(INavigationService navigationService) : base(navigationService)
        {
            #region Intializations
            _navigationService = navigationService;
            webServiceManager = new WebServiceManager();

            // The lambda awaits ExecuteNavigateCommand, which picks the route from the tapped
            // item's Title.
            NavigateCommand = new DelegateCommand<PageModel>(async (obj) =>
            {
                await ExecuteNavigateCommand(obj);
            });
            Current = this;


            #endregion
            // Titles double as routing keys in ExecuteNavigateCommand. The localized ones must
            // match the same AppResources strings compared there, while "Local Data" and "ANPR"
            // are literals. Only the Message entry sets IsMessage true. The ANPR entry has no
            // PageName because its branch never navigates by PageName.
            PageList = new ObservableCollection<PageModel>
          {
                new PageModel{Icon = "\uf1ba", Title= AppResource.AppResources.My_Possessions, IsMessage= false, PageName="MyPossessionsPage"},
                new PageModel{Icon = "\uf175", Title= "Local Data", IsMessage= false, PageName="LocalDataPage"},
                new PageModel{Icon = "\uf2fc", Title= AppResource.AppResources.DodgyGear, IsMessage= false, PageName="DodgyGearPage"},
                new PageModel{Icon = "\uf026", Title= AppResource.AppResources.Emergency, IsMessage= false, PageName="EmergencyTapPage"},
                new PageModel{Icon = "\uf10b", Title= "ANPR", IsMessage= false, },
                new PageModel{Icon = "\udb80\udf9b", Title= AppResource.AppResources.Help, IsMessage= false, PageName="AccountAndSettings"},
                new PageModel{Icon = "\udb80\udd9b", Title= AppResource.AppResources.Message,IsMessage=true, PageName="MessagePage"},
            };
            // Started without awaiting because a constructor cannot await; the count arrives later
            // through property change notifications.
            GetList();
        }

        /// <summary>
        /// Checks run in order: Logout first, then the three online-only pages (My_Possessions,
        /// DodgyGear, Message), then ANPR. Anything else goes to
        /// /DashBoardPage/NavigationPage/{PageName} without an internet check, which is where Local
        /// Data, Emergency and Help end up.
        /// </summary>
        private async Task ExecuteNavigateCommand(PageModel x)
        {
            if (x.Title == AppResource.AppResources.Logout)
            {
                // Overwrites the stored access token before navigating. The leading slash makes
                // the route absolute, so Prism resets the stack to NavigationPage/{PageName}.
                Preferences.Set("access_token", "");
                await _navigationService.NavigateAsync($"/NavigationPage/{x.PageName}");
            }
            else if (x.Title == AppResource.AppResources.My_Possessions || x.Title == AppResource.AppResources.DodgyGear || x.Title == AppResource.AppResources.Message)
            {
                if (Constants.Internet)
                {
                    await _navigationService.NavigateAsync($"/DashBoardPage/NavigationPage/{x.PageName}");
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new GlobalPopUpAndLoading.AlertPop_Up(AppResource.AppResources.Alert, AppResource.AppResources.InternetMessage));
                }
            }
            else if(x.Title == "ANPR")
            {
                if (Constants.Internet)
                {
                    // VehiclePopup defaults to true, so the popup shows until that preference is
                    // stored as false. Either way NewPlateRecognizerHelper is the next step; in
                    // the first case it is handed to the popup as its callback.
                    if (Preferences.Get("VehiclePopup", true))
                    {
                        await PopupNavigation.Instance.PushAsync(new GlobalPopUpAndLoading.DontShowAgainPopup(async () =>
                        {
                            await NewPlateRecognizerHelper();
                        }));
                    }
                    else
                    {
                        await NewPlateRecognizerHelper();
                    }
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new GlobalPopUpAndLoading.AlertPop_Up(AppResource.AppResources.Alert, AppResource.AppResources.InternetMessage));
                }
            }
            else
            {
                await _navigationService.NavigateAsync($"/DashBoardPage/NavigationPage/{x.PageName}");
            }
        }

        private DelegateCommand _LanguageOptionsCommand;
        public DelegateCommand LanguageOptionsCommand => _LanguageOptionsCommand
            ?? (_LanguageOptionsCommand = new DelegateCommand(() =>
            {
                // Flips LastIsLanguage and copies the new value into IsLanguageVisible in one
                // assignment chain.
                LastIsLanguage = IsLanguageVisible = !LastIsLanguage;
            }));
        bool LastIsLanguage;

        /// <summary>
        /// Applies the chosen language, reloads the home page with an absolute route, and only then
        /// hides the language list.
        /// </summary>
        public override async void ExecuteLanguageCommand(LanguageModel x)
        {
            CommanHelper.LanguageChangeHelper(x);
            await _navigationService.NavigateAsync($"/DashBoardPage/NavigationPage/HomePage");
            IsLanguageVisible = false;
        }
        /// <summary>
        /// Shows a confirm popup. Choosing the Enableit button pops it and opens the code-entry
        /// popup. That popup's callback sends a nonzero code y, with the stored UserID, to
        /// Enable2StepVerificationCode and reports either success or the server's ErrorMessage in
        /// an alert. A code of 0 does nothing.
        /// </summary>
        private async Task TwoStepVerificationMethod(AccountModelReq model)
        {
            try
            {
                await PopupNavigation.Instance.PushAsync(new VehicleConfirmPopup(AppResource.AppResources.two_step_verification, AppResource.AppResources.two_step_verification_not_enabled, AppResource.AppResources.Enableit, AppResource.AppResources.Do_it_later, async (x) =>
                {

                    await PopupNavigation.Instance.PopAsync();
                    // The callback receives the chosen button's text, so this comparison depends
                    // on the same localized Enableit string that labels the button.
                    if (x == AppResource.AppResources.Enableit)
                    {
                        await PopupNavigation.Instance.PushAsync(new Popup.TwoStepVerification(AppResource.AppResources.Alert, async (y) =>
                        {
                            if (y != 0)
                            {

                                IsBusy = true;
                                var result = await webServiceManager.Enable2StepVerificationCode(Preferences.Get("UserID", 0), y);
                                IsBusy = false;
                                if (result.IsSuccess)
                                {
                                    await PopupNavigation.Instance.PushAsync(new GlobalPopUpAndLoading.AlertPop_Up(AppResource.AppResources.Success, AppResource.AppResources.Two_step_verification_enabled_successfully));
                                }
                                else
                                {
                                    await PopupNavigation.Instance.PushAsync(new GlobalPopUpAndLoading.AlertPop_Up(AppResource.AppResources.Failed, result.ErrorMessage));
                                }
                            }
                        }));
                    }
                }));
            }
            catch (Exception)
            {
            }
            finally
            {
                // Clears the busy flag even when pushing the popup throws; the exception itself is
                // swallowed.
                IsBusy = false;
            }
        }
        /// <summary>
        /// Static, so the two-step check in Initialize runs at most once per process across all
        /// instances.
        /// </summary>
        public static bool IsFisrtTime { get; set; }
        public override async void Initialize(INavigationParameters parameters)
        {
            // Awaited before the check, so the tools figure loads first.
            await Get_UserTotalToolsLeft();
            if (!IsFisrtTime)
            {
                if (Constants.Internet)
                {
                    // Set before the request, so a failed or unsuccessful check is not retried.
                    // While offline the flag stays false, and the next Initialize tries again.
                    IsFisrtTime = true;
                    IsBusy = true;
                    var result = await webServiceManager.Check2StepVerification(Preferences.Get("Username", ""));
                    IsBusy = false;
                    if (result.IsSuccess)
                    {
                        // Username comes from Preferences and Password from SecureStorage; AppName
                        // is fixed to AppNames.PrisaNex.
                        var model = new AccountModelReq
                        {
                            Username = Preferences.Get("Username", ""),
                            Password = await SecureStorage.GetAsync("Password"),
                            Platform = Device.RuntimePlatform,
                            AppName = AppNames.PrisaNex
                        };
                        await TwoStepVerificationMethod(model);
                    }
                }
            }
        }
    }
}
