/*
 * Loads and shows the signed-in user's profile and subscription package, and offers editing, a
 * subscription change and account deletion. The constructor starts CallApi without awaiting it.
 * CallApi runs the user-details request and the package request in parallel on thread-pool tasks,
 * and each task sets its own bound properties; IsBusy stays set until both have finished. obj and
 * Packageid are filled by those requests, and EditCommand and SubscriptionCommand later pass them
 * to the next page. DeleteAccountCommand chains a confirmation popup, a second popup and the
 * delete request, then clears stored credentials and returns to login.
 */
using Prism.Commands;
using Prism.Navigation;
using System;
using PrisaNex.AppResource;
using Plugin.Multilingual;
using Xamarin.Essentials;
using PrisaNex.Model;
using System.Threading.Tasks;

using Rg.Plugins.Popup.Services;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.ServiceConfiguration;
using static rentaLix.Common.Constant;

namespace rentaLix.ViewModels
{
    public class MyProfilePageViewModel : ViewModelBase
    {

        private string _SubscriptionBtn;
        public string SubscriptionBtn
        {
            get { return _SubscriptionBtn; }
            set { SetProperty(ref _SubscriptionBtn, value); }
        }

        private bool _IsRenewVisible;
        public bool IsRenewVisible
        {
            get { return _IsRenewVisible; }
            set { SetProperty(ref _IsRenewVisible, value); }
        }


        private bool _IsEmergencyNo1;
        public bool IsEmergencyNo1
        {
            get { return _IsEmergencyNo1; }
            set { SetProperty(ref _IsEmergencyNo1, value); }
        }

        private bool _IsEmergencyNo2;
        public bool IsEmergencyNo2
        {
            get { return _IsEmergencyNo2; }
            set { SetProperty(ref _IsEmergencyNo2, value); }
        }

        private INavigationService _navigationService;
        WebServiceManager webServiceManager;

        private bool _IsPackageVisible;
        public bool IsPackageVisible
        {
            get { return _IsPackageVisible; }
            set { SetProperty(ref _IsPackageVisible, value); }
        }

        public MyProfilePageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            webServiceManager = new WebServiceManager();
            // The constructor returns before the data loads, and the properties fill in as each
            // request completes.
            CallApi();
        }

        private string name;
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        string address;
        public string Address
        {
            get { return address; }
            set { SetProperty(ref address, value); }
        }

        private string country;
        public string Country
        {
            get { return country; }
            set { SetProperty(ref country, value); }
        }

        private string postcode;
        public string PostCode
        {
            get { return postcode; }
            set { SetProperty(ref postcode, value); }
        }

        private string email;
        public string Email
        {
            get { return email; }
            set { SetProperty(ref email, value); }
        }

        private string username;
        public string UserName
        {
            get { return username; }
            set { SetProperty(ref username, value); }
        }

        private string phone;
        public string PhoneNo
        {
            get { return phone; }
            set { SetProperty(ref phone, value); }
        }

        private string _EmergencyNo1;
        public string EmergencyNo1
        {
            get { return _EmergencyNo1; }
            set { SetProperty(ref _EmergencyNo1, value); }
        }

        private string _EmergencyNo2;
        public string EmergencyNo2
        {
            get { return _EmergencyNo2; }
            set { SetProperty(ref _EmergencyNo2, value); }
        }

        private string currentplane;
        public string CurrentPlane
        {
            get { return currentplane; }
            set { SetProperty(ref currentplane, value); }
        }

        string stratdate;
        public string StartDate
        {
            get { return stratdate; }
            set { SetProperty(ref stratdate, value); }
        }

        string expirydate;
        public string ExpiryDate
        {
            get { return expirydate; }
            set { SetProperty(ref expirydate, value); }
        }

        private string _WatchOrganizer;
        public string WatchOrganizer
        {
            get { return _WatchOrganizer; }
            set { SetProperty(ref _WatchOrganizer, value); }
        }

        /// <summary>
        /// Holds the raw user details from the last successful load and is handed unchanged to the
        /// edit page; it is null until that load succeeds.
        /// </summary>
        public UserDetailsModel obj;





        public async Task CallApi()
        {
            try
            {
               // Task.Run starts this at once, so its property assignments happen on a thread-pool
               // thread, concurrently with the package task.
               var userDetailsTask= Task.Run(async () =>
                {

                    // The user id comes from the "UserID" preference and is 0 when none is stored.
                    var result = await webServiceManager.GetUserDetails(Preferences.Get("UserID", 0));

                    if (result.ErrorCode == 0)
                    {
                        var resp = result.Data;
                        obj = resp;
                        Name = resp.FName + " " + resp.LName;
                        Address = resp.Address;
                        PostCode = resp.PostCode;
                        Country = resp.CountryName;
                        Email = resp.Email;
                        UserName = resp.UserName;
                        // The phone number and both emergency numbers are shown with the country
                        // code prefix in front, so a prefix "+1" and a number "5550100" give
                        // "+15550100".
                        PhoneNo = resp.CountryCodePreFix + resp.MobileNumber;
                        EmergencyNo1 = resp.CountryCodePreFix + resp.EmergencyNo1;
                        EmergencyNo2 = resp.CountryCodePreFix + resp.EmergencyNo2;                        
                        PhoneNo = resp.CountryCodePreFix + resp.MobileNumber;
                        WatchOrganizer = resp.Organisation;

                        // Visibility is decided from the raw number, not the prefixed property,
                        // because the prefix alone would make the combined string non-empty.
                        if (!string.IsNullOrEmpty(resp.EmergencyNo1))
                        {
                            IsEmergencyNo1 = true;
                        }
                        else
                        {
                            IsEmergencyNo1 = false;
                        }

                        if (!string.IsNullOrEmpty(resp.EmergencyNo2))
                        {
                            IsEmergencyNo2 = true;
                        }
                        else
                        {
                            IsEmergencyNo2 = false;
                        }
                    }
                    else
                    {
                        // A non-zero ErrorCode shows the service's message and leaves the previous
                        // profile values as they are.
                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, result.ErrorMessage, null, null), true);
                    }
                });
               

                var packageTask = Task.Run(async () =>
                {
                    var response = await webServiceManager.ToolUserBoughtPackageApi(Preferences.Get("UserID", 0));
                    if (response.IsSuccess)
                    {
                        // The package section is hidden only for PackageID 4 and shown for every
                        // other id.
                        IsPackageVisible = response?.Data?.PackageID == 4 ? false : true;
                        // A subscription-end text equal to "expired" in any letter case maps
                        // Packageid to 1; otherwise the current PackageID is kept. PackageID 3
                        // with "Expired" gives 1, and the next line picks the renew label.
                        Packageid = response?.Data?.strSubscriptionUpto?.ToLower() == "expired" ? 1 : response.Data.PackageID;
                        SubscriptionBtn = response?.Data?.strSubscriptionUpto.ToLower() == "expired" ? AppResources.RenewSubscription : AppResources.UpdateSubscription;
                        ExpiryDate = response.Data.strSubscriptionUpto;
                        StartDate = response.Data.strSubscriptionStart;

                        if (string.IsNullOrEmpty(response.Data.PaymentForPackage))
                        {
                            // With no PaymentForPackage, the plan reads as the upper-cased package
                            // name plus the allowed image count, such as "NAME (10 <Image>)", and
                            // IsExpiry is false.
                            CurrentPlane = string.Format("{0} ({1} {2})", response.Data.DisplayPackageName.ToUpper(), response.Data.ToolCanBeAdded, AppResources.Image);
                            IsExpiry = false;
                        }
                        else
                        {
                            // With a payment value, the name keeps its case and the count shows
                            // payment/allowed, such as "Name (5/10 <Image>)", and IsExpiry becomes
                            // true.
                            CurrentPlane = string.Format("{0} ({1}/{2} {3})", response.Data.DisplayPackageName, response.Data.PaymentForPackage, response.Data.ToolCanBeAdded, AppResources.Image);
                            IsExpiry = true;
                        }
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, response.ErrorMessage, null, null), true);
                    }
                });

                // IsBusy is raised only after both tasks have started, and WhenAll waits for both
                // of them to finish.
                IsBusy = true;
                await Task.WhenAll(new Task[] { userDetailsTask,packageTask});
                IsBusy = false;
            }
            catch (Exception e)
            {
                // An exception thrown inside either task is rethrown by the awaited WhenAll and
                // lands here, which resets IsBusy and shows a generic alert.
                IsBusy = false;
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong));
            }
        }

        /// <summary>
        /// Plain auto-property written by the package task; it does not go through SetProperty, so
        /// assigning it raises no change notification.
        /// </summary>
        public bool IsExpiry { get; private set; }

        public DelegateCommand SubscriptionCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // The navigation is not awaited. Packageid is passed as the "PackageID"
                    // parameter and is still 0 if the package request has not succeeded.
                    _navigationService.NavigateAsync(nameof(Pages.SubscriptionPage), ("PackageID" , Packageid));
                });
            }
        }

        /// <summary>
        /// Package id sent to the subscription page; CallApi sets it to 1 when the subscription has
        /// expired.
        /// </summary>
        public int Packageid { get; set; }

        public DelegateCommand EditCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    var navigationParams = new NavigationParameters();
                    // obj is passed as is and may still be null if the profile has not loaded.
                    navigationParams.Add("obj", obj);
                    await _navigationService.NavigateAsync(nameof(Pages.EditUserDetailsPage), navigationParams);
                });
            }
        }

        public DelegateCommand DeleteAccountCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {

                    // The callback receives the text of the tapped button, and only a match with
                    // the Yes label continues the deletion.
                    await PopupNavigation.Instance.PushAsync(new VehicleConfirmPopup(AppResources.Alert, AppResources.Do_you_want_delete_account, AppResources.Yes, AppResources.No, async x =>
                    {
                        if (x == AppResources.Yes)
                        {
                            // The confirmation popup is popped before the second popup is pushed,
                            // so only one of them is on the popup stack.
                            await PopupNavigation.Instance.PopAsync(true);
                            await PopupNavigation.Instance.PushAsync(new DeleteAccPopup(async () =>
                            {
                                // The delete request runs only when the second popup invokes this
                                // callback.
                                IsBusy = true;
                                var response = await webServiceManager.DeleteAccount(Preferences.Get("UserID", 0));
                                IsBusy = false;
                                if (response.ErrorCode == 0)
                                {
                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, AppResources.Your_account_deleted, null, null), true);
                                    // Clears the saved username, the access token and the
                                    // secure-stored password before leaving the page.
                                    Preferences.Set("Username", "");
                                    SecureStorage.Remove("Password");
                                    Preferences.Set("access_token", "");
                                    // The leading slash makes Prism reset the navigation stack to
                                    // a new NavigationPage holding LoginPage, so there is no back
                                    // navigation to the profile pages.
                                    await _navigationService.NavigateAsync("/NavigationPage/LoginPage");
                                }
                                else
                                {
                                    // On failure the stored credentials are kept and the service's
                                    // message is shown.
                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, response.ErrorMessage, null, null), true);
                                }

                            }), true);
                        }
                    }), true);

                });
            }
        }
    }
}
