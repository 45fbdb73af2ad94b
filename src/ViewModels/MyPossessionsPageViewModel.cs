/*
 * Shows the signed-in user's possessions list and a usage summary line. The constructor starts two
 * loads and does not await them. CallPossessionsList fetches page PageIndex of 20 items from the
 * web service when Constants.Internet is true, or reads the whole locally stored list otherwise,
 * and LoadPicturesUsed fills ItemCountMessage. RefreshCommand resets paging and reloads, and
 * DetailCommand opens a details page chosen by the tapped item's RecordType. The user id comes
 * from the "UserID" preference and is 0 when none is stored.
 */
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using PrisaNex.AppResource;
using PrisaNex.LocalDataHelper;
using PrisaNex.Model;
using Xamarin.Essentials;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.ServiceConfiguration;
using static rentaLix.Common.Constant;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using FFImageLoading.Forms;

namespace rentaLix.ViewModels
{
    public class MyPossessionsPageViewModel : ViewModelBase
    {
        public INavigationService _navigationService;
        WebServiceManager webServiceManager;
        private readonly LocalEnvironmentalHelper localEnvironmentalHelper;

        private string _ItemCountMessage;
        public string ItemCountMessage
        {
            get { return _ItemCountMessage; }
            set { SetProperty(ref _ItemCountMessage, value); }
        }


        private int _PageIndex;
        public int PageIndex
        {
            get { return _PageIndex; }
            set { SetProperty(ref _PageIndex, value); }
        }

        int _TotalCount = 20;
        public int TotalCount
        {
            get { return _TotalCount; }
            set { SetProperty(ref _TotalCount, value); }
        }



        private bool _IsRefresh;
        public bool IsRefresh
        {
            get { return _IsRefresh; }
            set { SetProperty(ref _IsRefresh, value); }
        }

        /// <summary>
        /// Backing field for ItemList. A successful load replaces it with a new list, while
        /// RefreshCommand empties the existing one in place.
        /// </summary>
        List<MyPossessionsListModel> item;
        public List<MyPossessionsListModel> ItemList
        {
            get
            {
                return item;
            }
            set
            {
                SetProperty(ref item, value);
            }
        }

        private bool _IsReport;
        public bool IsReport
        {
            get { return _IsReport; }
            set { SetProperty(ref _IsReport, value); }
        }



        public MyPossessionsPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            webServiceManager = new WebServiceManager();
            localEnvironmentalHelper = new LocalEnvironmentalHelper();
            // Starts empty so the Concat in CallPossessionsList and the Clear in RefreshCommand
            // have a list to work on before the first load finishes.
            ItemList = new List<MyPossessionsListModel>();
            // Neither call is awaited, so the constructor returns at once and both results arrive
            // later through property-change notifications.
            CallPossessionsList();
            LoadPicturesUsed();
        }

        public async Task CallPossessionsList()
        {
            try
            {


                if (Constants.Internet)
                {
                    IsBusy = true;
                    LoadingText = AppResources.Pleasewait;
                    var FilterData = new FilterData()
                    {
                        CreatedBy = Preferences.Get("UserID", 0),
                        UserID = Preferences.Get("UserID", 0),
                        PageIndex = PageIndex,
                        PageSize = 20
                    };

                    var response = await webServiceManager.GetPossessionsList(FilterData);

                    // Both flags are cleared as soon as the call returns and before the result is
                    // inspected, so they are off whether the call succeeded or reported an error.
                    IsBusy = IsRefresh = false;
                    if (response.ErrorCode == 0)
                    {
                        // Page 0 replaces the list, and any later page is appended: 20 items on
                        // screen plus a 20-item second page gives 40. ToList builds a new list, so
                        // SetProperty sees a new reference and raises the change.
                        ItemList = PageIndex == 0 ? response.Data : ItemList.Concat(response.Data).ToList();
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, response.ErrorMessage, null, null), true);
                    }
                }
                else
                {
                    IsBusy = true;
                    LoadingText = AppResources.Pleasewait;
                    var FilterData = new FilterData()
                    {
                        CreatedBy = Preferences.Get("UserID", 0),
                        UserID = Preferences.Get("UserID", 0),
                        PageIndex = PageIndex,
                        PageSize = 20
                    };
                    // The offline path does not page and loads every locally stored possession at
                    // once.
                    var lstResponse = await localEnvironmentalHelper.Get_MyPossessionsList_FromLocalDB();
                    IsBusy = IsRefresh = false;
                    // An empty local result leaves the current list in place instead of clearing
                    // it.
                    if (lstResponse.Count > 0)
                    {
                        ItemList = lstResponse;
                    }
                }

            }
            catch (Exception e)
            {
                // An exception from either path resets both flags and shows a generic failure
                // popup rather than a service message.
                IsBusy = IsRefresh = false;
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong, null, null), true);
            }
        }


        public void LoadPicturesUsed()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => // the count is shown: set it on the main thread
            {

                // If IsSuccess is false, ItemCountMessage keeps its previous value and no error is
                // shown.
                var response = await webServiceManager.UserTotalToolsLeft(Preferences.Get("UserID", 0));
                if (response.IsSuccess)
                {
                    if (response.Data.IsActive)
                    {
                        // The resource label is followed by TotalTool/ToolsCanbeAdded, so 3 and 10
                        // give "<label> 3/10".
                        ItemCountMessage = string.Format("{0} {1}/{2}", AppResources.picturesused, response.Data.TotalTool, response.Data.ToolsCanbeAdded);
                    }
                    else
                    {
                        // An inactive package shows its name and the expired label in place of the
                        // count.
                        ItemCountMessage = response.Data.PackageName + " : " + AppResources.Expired;
                    }
                }
            });
        }

        public DelegateCommand RefreshCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    // Resetting PageIndex to 0 makes CallPossessionsList replace the list rather
                    // than append to it.
                    PageIndex = 0;
                    TotalCount = 20;
                    // Empties the existing list object before the reload, and the null-conditional
                    // skips the Clear if ItemList is null.
                    ItemList?.Clear();
                    await CallPossessionsList();
                });
            }
        }

        public DelegateCommand<MyPossessionsListModel> DetailCommand
        {
            get
            {
                return new DelegateCommand<MyPossessionsListModel>(async x =>
                {
                    // The details page receives the whole item under "obj" and its TackID under
                    // "TID".
                    var navigationParams = new NavigationParameters();
                    navigationParams.Add("obj", x);
                    navigationParams.Add("TID", x.TackID);
                    // RecordType is compared with the GenericToolType values, and a value matching
                    // none of the five cases navigates nowhere.
                    switch (x.RecordType)
                    {
                        case (int)Constants.GenericToolType.Personal:
                            await _navigationService.NavigateAsync(nameof(Pages.DetailsPersonalPage), navigationParams);                            
                            break;
                        case (int)Constants.GenericToolType.Tack:
                            await _navigationService.NavigateAsync(nameof(Pages.DetailsTackPage), navigationParams);                            
                            break;
                        case (int)Constants.GenericToolType.Horse:
                            await _navigationService.NavigateAsync(nameof(Pages.DetailsHorsePage), navigationParams);                            
                            break;
                        case (int)Constants.GenericToolType.Pet:
                            await _navigationService.NavigateAsync(nameof(Pages.DetailsPetPage), navigationParams);                            
                            break;
                        case (int)Constants.GenericToolType.Tool:
                            await _navigationService.NavigateAsync(nameof(Pages.DetailsToolPage), navigationParams);
                            break;
                    }
                });
            }
        }
    }
}
