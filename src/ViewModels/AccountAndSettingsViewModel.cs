/*
 * Builds a help-and-support menu of four entries and sends a tapped entry to its page. Entries 2
 * to 4 need the internet: when Constants.Internet is false they show an alert popup instead. Entry
 * 5 opens the language picker popup. It uses the language list cached as JSON in Preferences under
 * "LanguageList", and when that cache is empty it first loads the list through
 * getAppLanguageAsync.
 */
using Acr.UserDialogs;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using PrisaNex.Model;
using System.Collections.ObjectModel;
using PrisaNex.AppResource;
using Prism.Navigation;
using Prism.Commands;
using Xamarin.Essentials;
using Prism;
using Rg.Plugins.Popup.Services;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.ServiceConfiguration;
using System.Collections.Generic;
using Plugin.Multilingual;
using Newtonsoft.Json;

namespace rentaLix.ViewModels
{
    public class AccountAndSettingsViewModel : ViewModelBase
    {
        public INavigationService _navigationService;
        WebServiceManager webServiceManager;
        private ObservableCollection<HelpModel> _HelpList;
        public ObservableCollection<HelpModel> HelpList
        {
            get { return _HelpList; }
            set
            {
                SetProperty(ref _HelpList, value);
            }
        }
        public AccountAndSettingsViewModel(INavigationService navigationService) :
               base(navigationService)
        {
            _navigationService = navigationService;
            webServiceManager = new WebServiceManager();
            Title = AppResources.HelpandSupport;
            HelpList = new ObservableCollection<HelpModel>();
            // Id is the value NextCommand switches on, so each entry's Id must match a case there;
            // the order of the Add calls only sets the display order.
            HelpList.Add(new HelpModel() { Icon = "\uF33E", Name = AppResources.ChangePassword, Id = 2 });
            HelpList.Add(new HelpModel() { Icon = "\uDB80\uDC1D", Name = AppResources.MyAccount, Id = 3 });
            HelpList.Add(new HelpModel() { Icon = "\uF2D7", Name = AppResources.Help, Id = 4 });
            HelpList.Add(new HelpModel() { Icon = "\uF8B0", Name = AppResources.ChangeLanguage, Id = 5 });
        }
        /// <summary>
        /// Expression-bodied, so every read of NextCommand builds a new command; y is the tapped
        /// HelpModel.
        /// </summary>
        public DelegateCommand<HelpModel> NextCommand => new DelegateCommand<HelpModel>(async (y) =>
        {
            if (!Constants.Internet)
            {
                // Only Id 5 gets past this check while offline; with an empty cache it still calls
                // the language service below.
                if (y.Id == 2 || y.Id == 3 || y.Id == 4)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, AppResources.InternetMessage));
                    return;
                }
            }
            switch (y.Id)
            {
                case 2:
                    await _navigationService.NavigateAsync("ChangePassword");
                    break;
                case 3:
                    await _navigationService.NavigateAsync("MyProfilePage");
                    break;
                case 4:
                    await _navigationService.NavigateAsync("HelpPage");
                    break;
                case 5:

                    // An empty string means nothing has been cached yet, either because the list
                    // was never fetched or because the fetch did not succeed.
                    if (Preferences.Get("LanguageList", "") == "")
                    {
                        await getAppLanguageAsync();
                        await PopupNavigation.Instance.PushAsync(new ChangeLanguage(LanguageList, async () =>
                        {
                            // The leading slash makes Prism navigate absolutely, replacing the
                            // navigation stack; this runs as the callback handed to the popup.
                            await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/HomePage");
                        }));
                    }
                    else
                    {
                        // With a cache present no request is made, so later server-side changes to
                        // the language list are not seen here.
                        LanguageList = JsonConvert.DeserializeObject<List<CSelectItem>>(Preferences.Get("LanguageList", ""));
                        await PopupNavigation.Instance.PushAsync(new ChangeLanguage(LanguageList, async () =>
                        {
                            await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/HomePage");
                        }));
                    }
                    break;
            }

        });

        /// <summary>
        /// Fetches the languages for AppNames.PrisaNex into LanguageList; a null Data becomes an
        /// empty list, so the picker always receives a list.
        /// </summary>
        public async Task getAppLanguageAsync()
        {
            IsBusy = true;
            WebServiceResult<List<CSelectItem>> result = await webServiceManager.GetAppLanguageList((int)AppNames.PrisaNex);
            LanguageList = result.Data ?? new List<CSelectItem>();
            IsBusy = false;
            string json = JsonConvert.SerializeObject(LanguageList);
            if (result.IsSuccess) Preferences.Set("LanguageList", json); // a failed answer is not kept, so the next open asks again
        }
    }
}
