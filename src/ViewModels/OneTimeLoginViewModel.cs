/*
 * Decides where a returning user lands at startup by replaying the stored credentials.
 * ExecuteLoginCommand reads the saved username and password, checks the device token and the app
 * version online, and then hands off to LoginCheck. Offline, it routes on the stored user id
 * alone. LoginCheck signs in, saves the session values and registers the device, and
 * NavigateAfterLogin then checks the subscription and offers to upload locally stored data before
 * opening the home page. UpdateCommand lets the user either defer an available update, which
 * resumes LoginCheck, or open the store page. Username and Password are shared between these
 * steps, so LoginCheck depends on ExecuteLoginCommand having filled them first.
 */
using System;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using PrisaNex.AppResource;
using PrisaNex.LocalDataHelper;
using PrisaNex.Model;
using PrisaNex.ViewModels;
using rentaLix.Helpers;
using rentaLix.ServiceConfiguration;
using rentaLix.GlobalPopUpAndLoading;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Essentials;




namespace rentaLix.ViewModels
{
    public class OneTimeLoginViewModel: ViewModelBase
    {
        private INavigationService _navigationService;
        private WebServiceManager webServiceManager;
        /// <summary>
        /// Filled from Preferences and SecureStorage in ExecuteLoginCommand. LoginCheck sends both
        /// to the server and writes them back after a successful sign-in.
        /// </summary>
        public string Username { get; private set; }
        public string Password { get; private set; }
        private readonly LocalEnvironmentalHelper localEnvironmentalHelper;
        /// <summary>
        /// Set when the version check reports an available update. While it is set, login stays
        /// paused until UpdateCommand is invoked.
        /// </summary>
        private bool _IsUpdate;
        public bool IsUpdate
        {
            get => _IsUpdate;
            set => SetProperty(ref _IsUpdate, value);
        }

        /// <summary>
        /// Starts true and is cleared only when the server marks the available update as required.
        /// </summary>
        private bool _Isrequired=true;
        public bool Isrequired
        {
            get => _Isrequired;
            set => SetProperty(ref _Isrequired, value);
        }
        public OneTimeLoginViewModel(INavigationService navigationService) : base(navigationService)
        {


            _navigationService = navigationService;
            webServiceManager = new WebServiceManager();
            localEnvironmentalHelper = new LocalEnvironmentalHelper();


        }

        /// <summary>
        /// Because this is async void, callers cannot await it, and exceptions end up only in the
        /// console. Online, the path is token check, then version check (skipped when
        /// Constants.ForTest is set), then LoginCheck. Offline, the stored UserID alone picks
        /// between the dashboard and the login page.
        /// </summary>
        public async void ExecuteLoginCommand()
        {
            try
            {
                Username = Xamarin.Essentials.Preferences.Get("Username", "");
                Password = await SecureStorage.GetAsync("Password");
                // Busy stays on across the hand-off to LoginCheck, whose finally block clears it.
                IsBusy = true;
                LoadingText = AppResources.logininprocessing;
                if (Constants.Internet)
                {
                    // Describes this device so the server can confirm it still holds a registered
                    // token for the stored user. CreatedBy falls back to 0 when no user id has
                    // been saved.
                    DeviceDetailsModel deviceDetailsModel = new()
                    {
                        CreatedBy = Xamarin.Essentials.Preferences.Get("UserID", 0),
                        AppId = AppNames.PrisaNex,
                        DeviceToken = Xamarin.Essentials.Preferences.Get("NotificationToken", ""),
                        Manufacturer = DeviceInfo.Manufacturer,
                        PhoneModel = DeviceInfo.Model,
                        SerialNo = Xamarin.Essentials.Preferences.Get("SerialNumber", "")
                    };
                    var tokenCheck = await webServiceManager.CheckUserTokenAsync(deviceDetailsModel);
                    // A missing reply body or an empty DeviceToken both mean the stored session
                    // can't be reused, so the user is sent to sign in manually. The
                    // null-conditional makes a null Data take this branch instead of throwing.
                    if (string.IsNullOrEmpty(tokenCheck.Data?.DeviceToken))
                    {
                        await _navigationService.NavigateAsync("LoginPage");
                        return;
                    }
                    AppDetails appDetails = new()
                    {
                        CreatedBy = Xamarin.Essentials.Preferences.Get("UserID", 0),
                        AppName = AppNames.PrisaNex,
                        Platform = Device.RuntimePlatform,
                        CurrentVersion = Device.RuntimePlatform == "Android" ? AppInfo.VersionString : AppInfo.BuildString,
                    };
                    if (!Constants.ForTest)
                    {
                        var res = await webServiceManager.CheckLatestAppVersionAsync(appDetails);
                        // Outcomes of the version check: no data or no update both go to
                        // LoginCheck. An available update sets IsUpdate and ends the method
                        // without signing in, whether or not it is required. Only a required
                        // update also clears Isrequired. In the update case, sign-in continues
                        // only through UpdateCommand.
                        if (res.Data != null)
                        {
                            if (res.Data.UpdateAvailable)
                            {
                                IsUpdate = true;
                                if (res.Data.UpdateRequired)
                                {
                                    Isrequired = false;
                                    return;
                                }
                            }
                            else
                            {
                                LoginCheck();
                                return;
                            }
                        }
                        else
                        {
                            LoginCheck();
                            return;
                        }
                    }
                    else
                    {
                        LoginCheck();
                        return;
                    }
                }
                else
                {
                    // Offline, after a one-second pause, any nonzero stored UserID opens the
                    // dashboard without contacting the server. A value of 0 means no sign-in has
                    // been saved on this device.
                    await Task.Delay(1000);
                    if (Preferences.Get("UserID", 0) != 0)
                    {
                        await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/HomePage");
                    }
                    else
                    {
                        await _navigationService.NavigateAsync("LoginPage");
                    }
                }


            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Signs in with the Username and Password fields. On ErrorCode 0 it saves the session,
        /// registers the device through SavaAppToken, checks the subscription package, then calls
        /// NavigateAfterLogin. ErrorCode 6 goes to the password reset page, and any other code or
        /// exception goes to LoginPage. NavigateAfterLogin is not awaited, so its work continues
        /// after the finally block here has cleared IsBusy.
        /// </summary>
        public async void LoginCheck()
        {

            {

                try
                {
                    LoadingText = AppResources.logininprocessing;

                    AccountModelReq accountModelReq = new()
                    {
                        Username = Username,
                        Password = Password,
                        Platform = Device.RuntimePlatform,
                        AppName = AppNames.PrisaNex
                    };

                    WebServiceResult<clsAccessToken> result = await webServiceManager.UserLoginAsync(accountModelReq);
                    if (result.ErrorCode == 0)
                    {

                        // The calls below read UserID back from Preferences, so these values must
                        // be written before SavaAppToken and the package lookup run.
                        Preferences.Set("access_token", result.Data.access_token);
                        Preferences.Set("Username", Username);
                        Preferences.Set("UserID", result.Data.User_Idx);
                        await SecureStorage.SetAsync("Password", Password);
                        Preferences.Set("Name", result.Data.FullName);
                        Preferences.Set("RoleID", result.Data.Roleid);
                        CommanHelper.EmergencyNo1 = result.Data.EmergencyNo1;
                        CommanHelper.EmergencyNo2 = result.Data.EmergencyNo2;
                        // Device registration payload that ties the notification token and the
                        // device details to the signed-in user id. IsOnProduction is always sent
                        // as false.
                        LogOutModel model = new LogOutModel
                        {
                            DeviceToken = Preferences.Get("NotificationToken", ""),
                            DeviceOS = Device.RuntimePlatform,
                            UserID = result.Data.User_Idx,
                            SerialNo = Preferences.Get("SerialNumber", ""),
                            IsOnProduction = false,
                            AppName = AppNames.PrisaNex,
                            AppVersion = Device.RuntimePlatform == "Android" ? AppInfo.VersionString : AppInfo.BuildString,
                            PhoneModel = DeviceInfo.Model,
                            PhoneName = DeviceInfo.Name,
                            Manufacturer = DeviceInfo.Manufacturer,
                            VersionString = DeviceInfo.VersionString,
                            Idiom = DeviceInfo.Idiom.ToString()
                        };

                        WebServiceResult<int> res = await webServiceManager.SavaAppToken(model);
                        if (res.ErrorCode == 0)
                        {

                            IsBusy = true;
                            // Looks up the package using the UserID saved a few lines above.
                            var package = await webServiceManager.ToolUserBoughtPackageApi(Xamarin.Essentials.Preferences.Get("UserID", 0));
                            IsBusy = false;
                            if (package.ErrorCode == 0)
                            {
                                // The match ignores case, so "Expired" counts as expired while a
                                // date string does not. In this case TokenIDx is not saved. The
                                // popup closes itself, then opens SubscriptionPage for RenewNow or
                                // LoginPage for any other choice.
                                if (package.Data.strSubscriptionUpto.ToLower().Equals("expired"))

                                {
                                    await PopupNavigation.Instance.PushAsync(new VehicleConfirmPopup(AppResources.Alert, AppResources.Your_subscription_has_expired, AppResources.RenewNow, AppResources.Do_it_later, async (x) =>
                                      {
                                          await PopupNavigation.Instance.PopAsync();
                                          if (x == AppResources.RenewNow)
                                          {
                                              await _navigationService.NavigateAsync("SubscriptionPage");
                                          }
                                          else
                                          {
                                              await _navigationService.NavigateAsync("LoginPage");
                                          }
                                      }), true);
                                    return;
                                }
                                // res.Data is the integer returned by device registration. It is
                                // stored only once the subscription has passed the expiry check.
                                Preferences.Set("TokenIDx", res.Data);
                                NavigateAfterLogin();
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, package.ErrorMessage), true);
                                await _navigationService.NavigateAsync("LoginPage");
                            }

                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, res.ErrorMessage), true);
                            await _navigationService.NavigateAsync("LoginPage");
                        }
                    }
                    else if (result.ErrorCode == 6)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, result.ErrorMessage), true);
                        // The current credentials travel as the "Username" and "OldPassword"
                        // navigation parameters, so the reset page receives the old password
                        // without asking for it again.
                        await _navigationService.NavigateAsync("ResetPasswordPage", ("Username", Username), ("OldPassword", Password));
                    }
                    else
                    {
                        await _navigationService.NavigateAsync("LoginPage");

                    }
                }
                catch (Exception)
                {
                    await _navigationService.NavigateAsync("LoginPage");
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }


        /// <summary>
        /// Does nothing when NotificationClass.Id is non-empty. Otherwise it repeats the
        /// subscription lookup and shows the same renew-or-later choice when expired. When not
        /// expired, it refreshes data through getDataFromServer and, if online, offers to upload
        /// entries held in the local database before opening the home page.
        /// </summary>
        public async void NavigateAfterLogin()
        {
            if (string.IsNullOrEmpty(NotificationClass.Id))
            {
                var package = await webServiceManager.ToolUserBoughtPackageApi(Xamarin.Essentials.Preferences.Get("UserID", 0));
                if (package.ErrorCode == 0)
                {
                    if (package.Data.strSubscriptionUpto.ToLower().Equals("expired"))

                    {
                        await PopupNavigation.Instance.PushAsync(new VehicleConfirmPopup(AppResources.Alert, AppResources.Your_subscription_has_expired, AppResources.RenewNow, AppResources.Do_it_later, async (x) =>
                        {
                            if (x == AppResources.RenewNow)
                            {
                                await _navigationService.NavigateAsync("SubscriptionPage");
                            }
                            else
                            {
                                await _navigationService.NavigateAsync("LoginPage");
                            }

                        }), true);
                    }
                    else
                    {
                        await getDataFromServer();
                        if (Constants.Internet)
                        {
                            var localIndexList = await localEnvironmentalHelper.Get_Index_FromLocalDB();
                            // Any stored index entry triggers the prompt. Yes runs
                            // DisplayLocalDataMethod and then UploadDataAtServer before
                            // navigating, and No goes straight home. The leading "/" in the route
                            // resets the Prism navigation stack, so the login page is not left
                            // behind it.
                            if (localIndexList.Count > 0)
                            {
                                await PopupNavigation.Instance.PushAsync(new VehicleConfirmPopup(AppResources.Alert, "Local Data found to upload, Do you want to upload it now ?", AppResources.Yes, AppResources.No, async (x) =>
                                {
                                    await PopupNavigation.Instance.PopAsync();
                                    if (x == AppResources.Yes)
                                    {
                                        await DisplayLocalDataMethod();
                                        await UploadDataAtServer();
                                        await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/HomePage");
                                    }
                                    else
                                    {
                                        await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/HomePage");
                                    }


                                }), true);
                            }
                            else
                            {
                                await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/HomePage");
                            }
                        }
                        else
                        {
                            await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/HomePage");
                        }

                    }
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, package.ErrorMessage), true);
                }
            }

        }

        /// <summary>
        /// The command parameter is the text of the chosen button. AppResources.Later clears
        /// IsUpdate, turns busy on and resumes LoginCheck with the credentials already loaded. Any
        /// other value opens the store page, choosing the iOS address on iOS and the other address
        /// elsewhere. CanExecute is false while the body runs, so repeated taps are refused.
        /// </summary>
        public DelegateCommand<string> UpdateCommand => new(async (x) =>
        {
            try
            {
                CanExecute = false;
                if (x == AppResources.Later)
                {
                    IsUpdate = false;
                    IsBusy = true;
                    LoginCheck();
                }
                else
                {
                    await Launcher.OpenAsync(new Uri(Device.RuntimePlatform == "iOS" ? "https://apps.apple.com/us/app/example-app/id0000000000" : "https://play.google.com/store/apps/details?id=com.example.app"));
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                CanExecute = true;
            }

        }, (x) =>
        {
            return CanExecute;
        });




    }
}
