/*
 * Drives the emergency button screen. SendCommand takes the button's label, fetches the device
 * location, reports it through WebServiceManager.EmergencyAlert and then dials the first emergency
 * number held in CommanHelper. The label "Test Emergency" first runs a profile check. When that
 * check reports a problem, the user is sent to the edit-details page with their current record
 * instead of raising an alert.
 */
using Prism.Navigation;
using System;
using Prism.Commands;
using Prism.Mvvm;
using rentaLix.ServiceConfiguration;
using AppResources = PrisaNex.AppResource.AppResources;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using PrisaNex.Model;
using Xamarin.Forms;
using rentaLix.DependencyServices;
using rentaLix.Helpers;

namespace rentaLix.ViewModels
{
    public class EmergencyTapPageViewModel : ViewModelBase
    {
        public INavigationService _navigationService;
        /// <summary>
        /// Set to 1 after a successful alert and call; nothing in this class reads it.
        /// </summary>
        public int CallAgain;
        public WebServiceManager WebServiceManager { get; }
        #region Constructor
        public EmergencyTapPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            WebServiceManager = new WebServiceManager();
        }
        #endregion
        #region Property 
        /// <summary>
        /// Filled from the alert response; these are plain auto-properties, so bindings are not
        /// notified when they change.
        /// </summary>
        public string GPS { get; set; }
        public string W3W { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        private string _EmergencyIcon = "\uF3F6";
        public string EmergencyIcon
        {
            get { return _EmergencyIcon; }
            set
            {
                SetProperty(ref _EmergencyIcon, value);
            }
        }
        #endregion
        #region Command

        public DelegateCommand<string> SendCommand
        {
            get
            {
                return new DelegateCommand<string>(async x =>
                {
                    try
                    {
                        // Only this label runs the profile check; every other label goes straight
                        // to the alert.
                        if (x == "Test Emergency")
                        {
                            var check = await WebServiceManager.CheckUserProfile();
                            // ErrorCode 1 from the check stops the alert. The popup's callback
                            // loads the user's details by the stored "UserID" and opens
                            // EditUserDetailsPage with them under "obj"; nothing happens there if
                            // that load fails.
                            if (check.ErrorCode == 1)
                            {
                                await PopupNavigation.Instance.PushAsync(new rentaLix.GlobalPopUpAndLoading.AlertPop_Up(AppResources.Alert, check.ErrorMessage,
                                    async () =>
                                    {
                                        var result = await WebServiceManager.GetUserDetails(Preferences.Get("UserID", 0));
                                        if (result.ErrorCode == 0)
                                        {
                                            NavigationParameters param = new NavigationParameters();
                                            param.Add("obj", result.Data);
                                            await _navigationService.NavigateAsync(nameof(Views.EditUserDetailsPage), param);
                                        }
                                    }));
                                return;

                            }
                        }
                        Type = x;
                        IsBusy = true;
                        LoadingText = AppResources.GettingLocation;
                        var tuple = await CommanHelper.GetLocationService();
                        // A null result from the location helper means no position is available,
                        // so the user is told to turn location on and no alert is sent.
                        if (tuple == null)
                        {
                            IsBusy = false;
                            await PopupNavigation.Instance.PushAsync(new rentaLix.GlobalPopUpAndLoading.AlertPop_Up(AppResources.Alert, AppResources.Pleaseturnonyourlocation));
                            return;
                        }
                        LoadingText = AppResources.Pleasewait;
                        var alertResult = await WebServiceManager.EmergencyAlert(tuple.Item1, tuple.Item2);
                        IsBusy = false;
                        if (alertResult.ErrorCode == 0)
                        {
                            GPS = alertResult.Data.GPSLocation;
                            Name = alertResult.Data.Location;
                            W3W = alertResult.Data.W3Word;
                          
                            // Android places the call through the platform IPhoneCall service, and
                            // other platforms open the dialer. The number is the one
                            // EditUserDetailsViewModel stores, with its country prefix, after a
                            // profile update.
                            if(Device.RuntimePlatform=="Android")
                                DependencyService.Get<IPhoneCall>().MakeQuickCall(CommanHelper.EmergencyNo1);
                            else
                                PhoneDialer.Open(CommanHelper.EmergencyNo1);
                            // Records in preferences that a call was started.
                            Preferences.Set("Phone", true);
                            CallAgain = 1;
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new rentaLix.GlobalPopUpAndLoading.AlertPop_Up(AppResources.Alert, alertResult.ErrorMessage));
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception, including one from the location or call steps, clears the
                        // busy state and shows a generic failure popup.
                        IsBusy = false;
                        await PopupNavigation.Instance.PushAsync(new rentaLix.GlobalPopUpAndLoading.AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong));
                    }

                });
            }
        }
        #endregion

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

        }
    }
}
