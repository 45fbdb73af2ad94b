/*
 * Drives the login screen: the constructor fills the username and password from device preferences
 * and secure storage, and the Login command then runs a chain of server calls. The chain runs
 * ExecuteLoginCommand, then UserAuthentication, then an optional code popup, then LoginMethod,
 * SaveLogin and AppToken, and ends by navigating to the dashboard or the subscription page. Many
 * steps continue inside popup callbacks, so the awaited call that pushes a popup returns before
 * the next step runs. IsBusy is set and cleared by every step and also decides whether
 * LoginCommand can execute. The language command saves the typed credentials under temporary keys
 * so the constructor can restore them when the login page is built again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.Helpers;
using static rentaLix.Common.Constant;
using Acr.UserDialogs;
using PrisaNex.AppResource;
using PrisaNex.Model;
using Xamarin.Forms;
using rentaLix.ServiceConfiguration;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using static PrisaNex.Model.AppNames;
using System.Linq;
using Prism.Services;
using Rg.Plugins.Popup.Services;
using ZXing;
using Rg.Plugins.Popup.Pages;

namespace rentaLix.ViewModels
{
    public class LoginPageViewModel : ViewModelBase
    {
        private double _ScaleLogo;
        public double ScaleLogo
        {
            get { return _ScaleLogo; }
            set { SetProperty(ref _ScaleLogo, value); }
        }
        /// <summary>
        /// Starts true so the password field opens masked; ExecuteEyeCommand flips it together with
        /// EyeOnOff.
        /// </summary>
        private bool isPassword = true;
        public bool IsPassword
        {
            get { return isPassword; }
            set { SetProperty(ref isPassword, value); }
        }

        /// <summary>
        /// The starting value must be the one that ExecuteEyeCommand pairs with IsPassword = true,
        /// so the first tap unmasks the password.
        /// </summary>
        private string eyeOnOff = "\uF209";
        public string EyeOnOff
        {
            get { return eyeOnOff; }
            set { SetProperty(ref eyeOnOff, value); }
        }

        private string _AppVersion;
        public string AppVersion
        {
            get { return _AppVersion; }
            set { SetProperty(ref _AppVersion, value); }
        }

        private string username;
        public string Username
        {
            get { return username; }
            set { SetProperty(ref username, value); }
        }

        private double _Opecity;
        public double Opecity
        {
            get { return _Opecity; }
            set { SetProperty(ref _Opecity, value); }
        }

        private string password;
        public string Password
        {
            get { return password; }
            set { SetProperty(ref password, value); }
        }
        public bool remenberMe;
        public bool RemenberMe
        {
            // Reads go straight to the preference, with true as the default, so a fresh install
            // counts as remember-me on and the remenberMe field is never read back here.
            get { return Preferences.Get("remenberMe", true); }

            // Setting the flag also saves the current username and password at once; a null
            // password is stored as an empty string.
            set { Preferences.Set("remenberMe", value); Preferences.Set("Username", username);
                SecureStorage.SetAsync("Password", password ?? ""); SetProperty(ref remenberMe, value); }
        }

        INavigationService _navigationService;
        WebServiceManager webServiceManager;
        public LoginPageViewModel(INavigationService navigationService)
        : base(navigationService)
        {
            _navigationService = navigationService;
            webServiceManager = new WebServiceManager();
            string Version;
            // Android reports VersionString and other platforms report BuildString; SaveLogin
            // makes the same choice for the AppVersion it sends.
            if (Device.RuntimePlatform == "Android")
            {
                Version = AppInfo.VersionString;
            }
            else
            {
                Version = AppInfo.BuildString;
            }
            AppVersion = "dorneTor-it version " + Version;
            // A pending language change wins over remember-me. The temporary values are restored,
            // the temporary password is removed and the flag is cleared, so the next open falls
            // back to the remember-me branch.
            if (Preferences.Get("IsChangeLanguage", false))
            {
                Username = Preferences.Get("UsernameTemp", "");
                // Blocks on the secure-storage read because a constructor cannot await.
                Password = SecureStorage.GetAsync("PasswordTemp").Result;
                SecureStorage.Remove("PasswordTemp");
                Preferences.Set("IsChangeLanguage",false);
            }
            else if (RemenberMe)
            {
                Username = Preferences.Get("Username", ""); ;
                Password = SecureStorage.GetAsync("Password").Result; ;
            }
            // A value stored under ChangePassword overrides whatever the branches above loaded and
            // is then removed, so it fills the fields only once.
            var changePassword = SecureStorage.GetAsync("ChangePassword").Result;
            if (!string.IsNullOrEmpty(changePassword))
            {
                Username = Preferences.Get("ChangeUserName", "");
                Password = changePassword;
                SecureStorage.Remove("ChangePassword");
            }
        }
        private DelegateCommand _EyeCommand;
        public DelegateCommand EyeCommand => _EyeCommand ?? (_EyeCommand = new DelegateCommand(ExecuteEyeCommand));
        private void ExecuteEyeCommand()
        {
            // Toggles between the two icon values; any value other than the starting one counts as
            // the unmasked state and switches back to masked.
            if (EyeOnOff == "\uF209")
            {
                EyeOnOff = "\uF208";
                IsPassword = false;
            }
            else
            {
                EyeOnOff = "\uF209";
                IsPassword = true;
            }
        }

        private DelegateCommand<string> _LoginCommand;
        /// <summary>
        /// The string parameter chooses the action: "Login", "Forgot" or "Signup". Any other value
        /// matches no case and does nothing. The can-execute check rejects the command while IsBusy
        /// is true.
        /// </summary>
        public DelegateCommand<string> LoginCommand => _LoginCommand ?? (_LoginCommand = new DelegateCommand<string>(async (name) => await ExecuteLoginCommand(name), (name) => !IsBusy));
        private ObservableCollection<SameUsersForPrisaNex> accountList;

        public ObservableCollection<SameUsersForPrisaNex> AccountList
        {
            get { return accountList; }
            set { SetProperty(ref accountList, value); }
        }

        public async Task ExecuteLoginCommand(string name)
        {
            try
            {

                switch (name)
                {
                    case "Login":
                        // The connectivity flag is checked before the inputs, so an offline user
                        // sees the connection popup even when the fields are empty.
                        if (Constants.Internet)
                        {
                            LoadingText = AppResources.logininprocessing;
                            // Whitespace-only input counts as empty here, but the untrimmed
                            // Username and Password are what gets sent.
                            if (!string.IsNullOrEmpty(Username?.Trim()))
                            {
                                if (!string.IsNullOrEmpty(Password?.Trim()))
                                {
                                    var model = new AccountModelReq
                                    {
                                        Username = Username,
                                        Password = Password,
                                        Platform = Device.RuntimePlatform,
                                        AppName = AppNames.PrisaNex
                                    };
                                    var result = await webServiceManager.UserAuthentication(model);
                                    // ErrorCode 0 means the credentials were accepted. If a
                                    // verification code was sent, OtpMethod takes over and
                                    // returns, and LoginMethod then runs only from the code
                                    // popup's callback.
                                    if (result.ErrorCode == 0)
                                    {
                                        if (result.Data.IsVerificationCodeSent)
                                        {
                                            await OtpMethod(result.Data, model);
                                            return;
                                        }
                                        await LoginMethod(model);
                                    }
                                    else
                                    {
                                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, result.ErrorMessage));
                                    }
                                }
                                else
                                {
                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, AppResources.UsernameandPasswordshould));
                                }
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, AppResources.UsernameandPasswordshould));
                            }
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.NoInternetConnection, AppResources.Checkyourinternetconnection));
                        }
                        break;
                    case "Forgot":
                        // Passes the typed username so the forgot-password page can prefill it.
                        await _navigationService.NavigateAsync(nameof(Pages.ForgotPasswordPage), new NavigationParameters { { "Username", Username } });
                        break;
                    case "Signup":
                        await _navigationService.NavigateAsync(nameof(Pages.RegistrationPage));
                        break;
                }


            }
            catch (Exception e)
            {
                // Exceptions from any branch are only written to the console; the user sees no
                // popup.
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Builds the message that says where the six-digit code went and shows the code popup. Its
        /// callback continues the login with the same request object.
        /// </summary>
        private async Task OtpMethod(TwoStepAuthModel data,AccountModelReq modelReq)
        {
            try
            {
                var Information = "";
                // CodeSentOn 1 names the mobile number and 2 names the email. Any other value
                // names both; for example, 3 produces the email text, the address, the "and mobile
                // number" text and the number.
                if (data.CodeSentOn == 1)
                {
                    Information = AppResources.six_digit_numeric_verification_sent_mobile_number + data.MobileNo;
                }
                else if (data.CodeSentOn == 2)
                {
                    Information = AppResources.six_digit_numeric_verification_sent_email + data.email;
                }
                else
                {
                    Information = AppResources.six_digit_numeric_verification_sent_email + data.email 
                        + AppResources.and_mobile_number+data.MobileNo;
                }
                // The popup is pushed and this method returns at once. LoginMethod runs later,
                // from the callback, if the popup calls it.
                await PopupNavigation.Instance.PushAsync(new Popup.otpPopup(AppResources.Alert, Information, Username, async (y) =>
                { 
                    await LoginMethod(modelReq);
                }));
              
            }
           catch(Exception)
            {

            }
            finally
            {
                // Clears IsBusy as soon as the popup is shown, so the Login command is available
                // again while the code popup is open.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Calls the login endpoint and branches on its error code: 0 saves the session, 6 forces a
        /// password reset, and any other code shows the server's message.
        /// </summary>
        private async Task LoginMethod(AccountModelReq model)
        {
            try
            {
                IsBusy = true;
                var result = await webServiceManager.UserLoginAsync(model);
                IsBusy = false;
                if (result.ErrorCode == 0)
                {
                    // When IsPasswordChanged is false, a hint to change the password is shown
                    // first, and the session is saved only from that alert's callback.
                    if (result.Data.IsPasswordChanged)
                    {
                        await SaveLogin(result);
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, "Go to Help/Change Password if you wish to update your password.", async () =>
                        { await SaveLogin(result); }));
                    }
                }
                else if (result.ErrorCode == 6)
                {
                    // ErrorCode 6 shows the server message and then opens the reset page. The
                    // typed password is passed as OldPassword so the user does not have to enter
                    // it again.
                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, result.ErrorMessage));
                    await _navigationService.NavigateAsync(nameof(Pages.ResetPasswordPage), new NavigationParameters { { "Username", Username }, { "OldPassword", Password } });
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, result.ErrorMessage));
                }
            }
            catch (Exception)
            {
                // Any exception, including one from SaveLogin awaited above, ends in the generic
                // failure popup.
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong));
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task SaveLogin(WebServiceResult<clsAccessToken> result)
        {
            try
            {
                // The session values are written before any branch below, so they stay stored even
                // if the merge or token steps later fail.
                Preferences.Set("access_token", result.Data.access_token);
                Preferences.Set("Username", Username);
                Preferences.Set("UserID", result.Data.User_Idx);
                await SecureStorage.SetAsync("Password", Password);
                Preferences.Set("Name", result.Data.FullName);
                Preferences.Set("RoleID", result.Data.Roleid);
                CommanHelper.EmergencyNo1 = result.Data.EmergencyNo1;
                CommanHelper.EmergencyNo2 = result.Data.EmergencyNo2;
                // Built once and handed to AppToken on every path that reaches it. IsOnProduction
                // is always false here.
                var logOutModel = new LogOutModel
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

                // With several accounts, the list is fetched by username and shown in a picker.
                // The picked name x goes to a confirm popup, where "yes" merges that account and
                // any other answer skips the merge; both answers then call AppToken. The return
                // skips the ShiftToPrisaNex check below.
                if (result.Data.HasMultipleAccount)
                {
                    IsBusy = true;
                    AccountList = (await webServiceManager.GetSameUserWathcItList(username)).Data;
                    IsBusy = false;
                    await PopupNavigation.Instance.PushAsync(new Popup.MultipalAccountPopUp(AccountList.ToList(), async (x) =>
                    {
                        await PopupNavigation.Instance.PushAsync(new ConfirmPopup(AppResources.Confirmation, AppResources.Are_you_want_merge, async (y) =>
                        {
                            if (y== "yes")
                            {
                                var Merge = new SameUsersForPrisaNex
                                {
                                    CreatedBy = Preferences.Get("UserID", 0),
                                    UserName = x
                                };
                                IsBusy = true;
                                var mergeResult= await webServiceManager.MergeSameUserWathcIt(Merge);
                                IsBusy = false;
                                // The merge result only picks which popup to show; AppToken runs
                                // either way.
                                if(mergeResult.ErrorCode==0)
                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.AccountsareMergeed));
                                else
                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, mergeResult.ErrorMessage));

                                AppToken(logOutModel);
                            }
                            else
                            {
                                AppToken(logOutModel);
                            }
                        }, AppResources.Cancel, "Yes, Merge", AppResources.Note_if_you_found_any_data_missed_or_any_issue));
                    }));
                    return;
                }
                // When the data has not been shifted, the user must confirm. Only a "yes" answer
                // merges the current username and calls AppToken; any other answer ends the flow
                // without registering the device or navigating.
                if (!result.Data.ShiftToPrisaNex)
                {
                    await PopupNavigation.Instance.PushAsync(new ConfirmPopup(AppResources.Confirmation, AppResources.We_are_going_to_shift_your_data, async(y) =>
                    {
                        if (y == "yes")
                        {
                            var Merge = new SameUsersForPrisaNex
                            {
                                CreatedBy = Preferences.Get("UserID", 0),
                                UserName = username
                            };
                            IsBusy = true;
                            var mergeResult = await webServiceManager.MergeSameUserWathcIt(Merge);
                            IsBusy = false;
                            if (mergeResult.ErrorCode == 0)
                                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.AccountsareMergeed));
                            else
                                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, mergeResult.ErrorMessage));

                            AppToken(logOutModel);
                        }
                    }, AppResources.Cancel, "Continue", AppResources.Do_you_want_to_continue));
                    return;
                }
                // Reached only when there is neither a multiple-account prompt nor a shift prompt.
                AppToken(logOutModel);
            }
            catch (Exception)
            {
                IsBusy = false;
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong));
            }
            finally
            {
                IsBusy = false;
            }
        }


        /// <summary>
        /// Registers the device, then checks the user's subscription, and only then loads data and
        /// opens the dashboard. As async void it is not awaited by its callers, so it handles its
        /// own exceptions and shows its own failure popup.
        /// </summary>
        private async void AppToken(LogOutModel logOutModel)
        {
            try
            {
                IsBusy = true;
                var tokenResult = await webServiceManager.SavaAppToken(logOutModel);
                IsBusy = false;
                if (tokenResult.ErrorCode == 0)
                {
                    IsBusy = true;
                    // The package lookup uses the UserID stored in preferences by SaveLogin, not
                    // the value in logOutModel.
                    var Package = await webServiceManager.ToolUserBoughtPackageApi(Preferences.Get("UserID", 0));
                    IsBusy = false;
                    if (Package.ErrorCode == 0)
                    {
                        // The expiry text is compared in lower case, so "Expired" and "EXPIRED"
                        // both match.
                        if (Package.Data.strSubscriptionUpto.ToLower().Equals("expired"))
                        {
                            await PopupNavigation.Instance.PushAsync(new VehicleConfirmPopup(AppResources.Alert, AppResources.Your_subscription_has_expired, AppResources.RenewNow,
                                  AppResources.Do_it_later, async (x) =>
                                  {
                                      // The popup is popped before acting on the choice. Only
                                      // RenewNow navigates; any other choice just closes it and
                                      // leaves the user on the login page.
                                      await PopupNavigation.Instance.PopAsync();
                                      if (x == AppResources.RenewNow)
                                      {
                                          await _navigationService.NavigateAsync(nameof(Pages.SubscriptionPage));
                                      }
                                  }));
                            // On the expired path, getDataFromServer does not run and TokenIDx is
                            // not saved.
                            return;
                        }
                        await getDataFromServer();
                        // The token id is saved only after the server data has loaded and only
                        // when the subscription has not expired.
                        Preferences.Set("TokenIDx", tokenResult.Data);
                        // The leading slash makes this an absolute navigation, which replaces the
                        // login page with the dashboard, a navigation page and the home page.
                        await _navigationService.NavigateAsync("/" + nameof(Pages.DashBoardPage) + "/" + nameof(NavigationPage) + "/" + nameof(Pages.HomePage));
                    }
                            
                    else
                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, Package.ErrorMessage));
                            
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, tokenResult.ErrorMessage));
                }
            }
            catch (Exception)
            {
                IsBusy = false;
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong));
            }
        }

        private DelegateCommand _LanguageOptionsCommand;
        public DelegateCommand LanguageOptionsCommand => _LanguageOptionsCommand ?? (_LanguageOptionsCommand = new DelegateCommand(async () =>
                    {
                        try
                        {
                            // Stores the current credentials and sets IsChangeLanguage before
                            // showing the list, so the rebuilt login page's constructor refills
                            // the fields.
                            Preferences.Set("UsernameTemp",username);
                            await SecureStorage.SetAsync("PasswordTemp", password ?? "");
                        Preferences.Set("IsChangeLanguage", true);

                        // An empty stored value means no list has been cached yet, so it is
                        // fetched from the server; otherwise the cached JSON is deserialized.
                        if (Preferences.Get("LanguageList", "") == "")
                        {
                            await getAppLanguageAsync();
                            await PopupNavigation.Instance.PushAsync(new ChangeLanguage(LanguageList, async () =>
                            {
                                if (Device.RuntimePlatform == "Android")
                                {
                                    // On Android the absolute URI replaces the navigation stack
                                    // with a new login page; other platforms navigate to it by
                                    // relative name.
                                    await _navigationService.NavigateAsync("/LoginPage");
                                }
                                else
                                {
                                    await _navigationService.NavigateAsync(nameof(Pages.LoginPage));
                                }
                            }));
                        }
                        else
                        {
                            LanguageList = JsonConvert.DeserializeObject<List<CSelectItem>>(Preferences.Get("LanguageList", ""));
                            await PopupNavigation.Instance.PushAsync(new ChangeLanguage(LanguageList, async () =>
                            {
                                if (Device.RuntimePlatform == "Android")
                                {
                                    await _navigationService.NavigateAsync("/LoginPage");
                                }
                                else
                                {
                                    await _navigationService.NavigateAsync(nameof(Pages.LoginPage));
                                }
                            }));
                        }
                    }
                        catch (Exception e)

                        {
                            Console.WriteLine(e.Message);
                        }



                    }));
        /// <summary>
        /// Fetches the language list for this app id and assigns it to LanguageList whether or not
        /// the call succeeded, then caches it as JSON.
        /// </summary>
        public async Task getAppLanguageAsync()
        {
            IsBusy = true;
            // The app is identified to the server by the numeric value of AppNames.PrisaNex.
            var result = await webServiceManager.GetAppLanguageList((int)AppNames.PrisaNex);
            LanguageList = result.Data;
            IsBusy = false;
           var languageListJson= JsonConvert.SerializeObject(LanguageList);
            if (result.IsSuccess) Preferences.Set("LanguageList", languageListJson); // a failed answer is not kept, so the next open asks again

        }
    }
}
