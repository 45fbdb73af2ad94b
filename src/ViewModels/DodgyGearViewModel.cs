/*
 * Loads a paged list of DodgyGearModel records from WebServiceManager.GetDodgyList for the current
 * user and exposes them as ItemList for binding. After the first load in the constructor, every
 * reload path (a non-blank search text, pull-to-refresh, picking a category in the search popup,
 * closing the search) resets PageIndex to 0 and empties ItemList before calling CallDodgyList,
 * because CallDodgyList only appends. Each request uses the search text and Search_Type as
 * filters. Tapping an item opens either an image preview page or DodgyGearDetailsPage with the
 * item's ids.
 */
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using PrisaNex.Model;
using PrisaNex.ViewModels;
using Prism.DryIoc;
using Rg.Plugins.Popup.Services;
using PrisaNex.AppResource;
using rentaLix.Popup;
using rentaLix.ServiceConfiguration;
using rentaLix.GlobalPopUpAndLoading;

namespace rentaLix.ViewModels
{
    public class DodgyGearViewModel : ViewModelBase
    {
        public INavigationService _navigationService;
        private string _SerachIcon = "\xf349";
        string _SerachText;
        int _PageIndex;
        int _TotalCount = 20;
        bool _IsRefresh;
        bool _IsSearch;
        /// <summary>
        /// Category filter sent with each request. Only the SearchCommand popup callback sets it,
        /// and refresh keeps it.
        /// </summary>
        public int Search_Type { get; private set; }
        WebServiceManager webServiceManager;
        public DodgyGearViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            webServiceManager = new WebServiceManager();
            // Starts the first load without awaiting it, so the constructor returns while the
            // request is still running. CallDodgyList handles its own errors.
            CallDodgyList();
        }
        public string SerachText
        {
            get
            {
                return _SerachText;
            }
            set
            {
                // Reloads only when the value really changed and is not blank after trimming.
                // Clearing the text does not reload here, which is why SearchCloseCommand runs
                // RefreshCommand itself. Example: typing "a" then "ab" reloads twice, while
                // setting "  " stores the value but leaves the list alone.
                if (SetProperty(ref _SerachText, value) && !String.IsNullOrEmpty(_SerachText?.Trim()))
                {
                    PageIndex = 0;
                    ItemList?.Clear();
                    CallDodgyList();
                }
            }
        }
        public string SerachIcon
        {
            get
            {
                return _SerachIcon;
            }
            set
            {
                SetProperty(ref _SerachIcon, value);
            }
        }
        public int PageIndex
        {
            get
            {
                return _PageIndex;
            }
            set
            {
                SetProperty(ref _PageIndex, value);
            }
        }
        public int TotalCount
        {
            get
            {
                return _TotalCount;
            }
            set
            {
                SetProperty(ref _TotalCount, value);
            }
        }
        public bool IsRefresh
        {
            get
            {
                return _IsRefresh;
            }
            set
            {
                SetProperty(ref _IsRefresh, value);
            }
        }
        public bool IsSearch
        {
            get
            {
                return _IsSearch;
            }
            set
            {
                SetProperty(ref _IsSearch, value);
            }
        }
        ObservableCollection<DodgyGearModel> item;
        public ObservableCollection<DodgyGearModel> ItemList
        {
            get
            {
                return this.item;
            }
            set
            {
                SetProperty(ref this.item, value);
            }
        }
        /// <summary>
        /// The bound string becomes an ImageSource through Xamarin.Forms' implicit conversion and
        /// is shown on ImagePage. CanExecute is lowered while navigating so repeated taps are
        /// refused. Navigation errors are ignored, and the finally block puts CanExecute back.
        /// </summary>
        public DelegateCommand<string> ImageCommand => new DelegateCommand<string>(async x =>
        {
            try
            {
                CanExecute = false;
                NavigationParameters param = new NavigationParameters();
                param.Add("Image", (ImageSource)x);
                param.Add("Title", AppResources.DodgyImage);
                await _navigationService.NavigateAsync("ImagePage", param);
            }
            catch (Exception)
            {
            }
            finally
            {
                CanExecute = true;
            }
        }, z => CanExecute);

        /// <summary>
        /// Pull-to-refresh: resets paging, keeps IsRefresh raised for the whole awaited reload, and
        /// keeps the current search text and Search_Type as filters.
        /// </summary>
        public DelegateCommand RefreshCommand => new DelegateCommand(async () =>
        {
            PageIndex = 0;
            TotalCount = 20;
            IsRefresh = true;
            ItemList?.Clear();
            await CallDodgyList();
            IsRefresh = false;
        });
        public DelegateCommand SearchCommand => new DelegateCommand(async () => {
            // The five possession categories offered as filters. Each Value carries the
            // GenericToolType number that becomes Search_Type.
            List<ModelforList> item = new List<ModelforList>() {
                new ModelforList() { Text = AppResources.Personal, Value = (int)Constants.GenericToolType.Personal },
                new ModelforList() { Text = AppResources.Horse, Value = (int)Constants.GenericToolType.Horse },
                new ModelforList() { Text = AppResources.Tack,Value = (int)Constants.GenericToolType.Tack },
                new ModelforList() { Text = AppResources.Pet, Value = (int)Constants.GenericToolType.Pet },
                new ModelforList() { Text = AppResources.Tool, Value = (int)Constants.GenericToolType.Tool }
            };
            // The popup calls back with the chosen Value. The callback stores it, resets paging
            // and reloads the list under the new category.
            await PopupNavigation.Instance.PushAsync(new PossessionsListPopup(item, async (x) =>
            {
                Search_Type = x;
                PageIndex = 0;
                TotalCount = 20;
                ItemList?.Clear();
                await CallDodgyList();

            }));
        });
        /// <summary>
        /// Does nothing when there is no search text. Setting the text to empty does not reload
        /// through the setter, so a refresh is run here explicitly. Each read of RefreshCommand
        /// builds a new command, which is executed at once.
        /// </summary>
        public DelegateCommand SearchCloseCommand => new DelegateCommand(() =>
        {
            if (!String.IsNullOrEmpty(SerachText))
            {
                SerachText = String.Empty;
                RefreshCommand.Execute();
            }
        });

        /// <summary>
        /// Hands the lost-record id, item type and device asset id to DodgyGearDetailsPage as
        /// strings.
        /// </summary>
        public DelegateCommand<DodgyGearModel> DetailsCommand => new DelegateCommand<DodgyGearModel>(async x =>
        {
            NavigationParameters param = new NavigationParameters();
            param.Add("LostId", x.LostId.ToString());
            param.Add("TypeId", x.Type.ToString());
            param.Add("DeviceId", x.Device_AssetsId.ToString());
            await _navigationService.NavigateAsync("DodgyGearDetailsPage", param);
        });
        /// <summary>
        /// Requests one page of 20 records for the user id in Preferences (0 when none is stored),
        /// at PageIndex, with the current search text and Search_Type. On success the results are
        /// appended to ItemList, which is created on the first success, so a caller starting a new
        /// query must clear it first. A non-zero ErrorCode shows the server's ErrorMessage in an
        /// alert. An exception is logged, clears IsBusy and shows a generic failure alert.
        /// </summary>
        public async Task CallDodgyList()
        {
            try
            {
                IsBusy = true;
                LoadingText = AppResources.Pleasewait;
                var result = await webServiceManager.GetDodgyList(Preferences.Get("UserID", 0), PageIndex, 20, "", _SerachText, Search_Type);
                IsBusy = false;
                if (result.ErrorCode == 0)
                {
                    if (ItemList == null)
                    {
                        ItemList = new ObservableCollection<DodgyGearModel>();
                        ItemList.Clear();
                    };
                    foreach (var info in result?.Data)
                    {
                        ItemList.Add(info);
                    }

                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, result.ErrorMessage, null, null));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                IsBusy = false;
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong));
            }
        }

    }
}
