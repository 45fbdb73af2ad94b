/*
 * Base Prism view model that holds the bindable UI state derived pages share and the workflows
 * they call. The constructor subscribes to connectivity changes, which drive the no-internet
 * banner until Destroy detaches the handler. Pending offline records listed in a local index are
 * loaded by DisplayLocalDataMethod. UploadDataAtServer sends them to the server, deletes each one
 * locally once it succeeds, and then reloads the index. getDataFromServer refreshes the cached
 * possessions list and fetches the type lists only for types not yet cached.
 * NewPlateRecognizerHelper takes a photo and sends it for plate recognition, and the resulting
 * popup's callback saves the vehicle report through getLocationAndSave.
 */
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using rentaLix.DependencyServices;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.Helpers;
using rentaLix.Popup;
using rentaLix.ServiceConfiguration;
using PrisaNex.AppResource;
using PrisaNex.LocalDataHelper;
using PrisaNex.Model;
using PrisaNex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace rentaLix.ViewModels
{
    /// <summary>
    /// Implements the Prism lifecycle interfaces with empty virtual hooks, so derived view models
    /// override only the ones they need. Destroy is the only hook with a body, and it must run to
    /// release the connectivity subscription.
    /// </summary>
    public class ViewModelBase : BindableBase, IInitialize, INavigationAware, IDestructible
    {
        /// <summary>
        /// Local database gateway used by the upload, index-display and server-refresh workflows to
        /// read, insert and delete cached records.
        /// </summary>
        private readonly LocalEnvironmentalHelper localEnvironmentalHelper;
        public ViewModelBase(INavigationService navigationService)
        {
            // Reads the saved "Country" preference and falls back to "English". The LanguageType
            // getter exposes only its first three characters.
            LanguageType = Preferences.Get("Country", "English");
            NavigationService = navigationService;
            webServiceManager = new WebServiceManager();
            OrganizationList = new List<CSelectItem>();
            localEnvironmentalHelper = new LocalEnvironmentalHelper();
            // Connectivity.ConnectivityChanged is a static event, so it keeps this instance
            // reachable until Destroy removes the handler.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }
        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // The handler ignores the event arguments and reads Constants.Internet when the event
            // fires, so the banner shows exactly when that flag is false.
            if (Constants.Internet)
            {
                IsNoInternet = false;
            }
            else
            {
                IsNoInternet = true;
            }
        }
        protected INavigationService NavigationService { get; private set; }

        private string title;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        /// <summary>
        /// Starts as the localized please-wait text. UploadDataAtServer replaces it with
        /// "Uploading", and getLocationAndSave switches it to a location message and then back to
        /// please-wait.
        /// </summary>
        private string _LoadingText = AppResources.Pleasewait;
        public string LoadingText
        {
            get { return _LoadingText; }
            set { SetProperty(ref _LoadingText, value); }
        }

        private string _Logo;
        public string Logo
        {
            // The getter recomputes the image on every read from the test flag and the current
            // theme, so a value given to the setter is overwritten on the next read. For example,
            // with the test flag off and a dark theme, it returns the dark-theme image.
            get
            {
                if (Constants.ForTest)
                    _Logo = "uprisanex_test.jpg";
                else
                    _Logo = Xamarin.Essentials.AppInfo.RequestedTheme == AppTheme.Dark ? "uprisanex.png" : "uprisanexday.png";
                return _Logo;
            }
            set { SetProperty(ref _Logo, value); }
        }


        /// <summary>
        /// Bindable command-enable flag that starts as true.
        /// </summary>
        private bool _CanExecute = true;

        public bool CanExecute
        {
            get { return _CanExecute; }
            set { SetProperty(ref _CanExecute, value); }
        }

        private bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }
        private bool isNoInternet;
        public bool IsNoInternet
        {
            get { return isNoInternet; }
            set { SetProperty(ref isNoInternet, value); }
        }

        private string _OrganizationCode;

        public string OrganizationCode
        {
            // Reading the code also updates the error flag. An empty or whitespace-only value such
            // as "   " trims to empty and sets IsOrganizationCode to true, while "ABC123" sets it
            // to false. A null code leaves the flag unchanged.
            get
            {
                if (_OrganizationCode != null)
                {
                    if (string.IsNullOrEmpty(_OrganizationCode.Trim()))
                    {
                        IsOrganizationCode = true;
                    }
                    else
                    {
                        IsOrganizationCode = false;
                    }
                }
                return _OrganizationCode;
            }
            set { SetProperty(ref _OrganizationCode, value); }
        }

        private bool _IsOrganizationCode;

        public bool IsOrganizationCode
        {
            get { return _IsOrganizationCode; }
            set { SetProperty(ref _IsOrganizationCode, value); }
        }
        private string _IsOrganizationCodeMessage;

        public string IsOrganizationCodeMessage
        {
            get { return _IsOrganizationCodeMessage; }
            set { SetProperty(ref _IsOrganizationCodeMessage, value); }
        }
        /// <summary>
        /// Plain property with no change notification. OrganisationCommand fills it when a code
        /// matches a list entry and clears it otherwise.
        /// </summary>
        public string OrganizationName { get; set; }
        private DelegateCommand _NoInternetCommand;
        /// <summary>
        /// Created on first access and then cached. Running it only hides the no-internet banner by
        /// clearing IsNoInternet.
        /// </summary>
        public DelegateCommand NoInternetCommand => _NoInternetCommand ?? (_NoInternetCommand = new DelegateCommand(ExecuteNoInternetCommand));

        void ExecuteNoInternetCommand()
        {
            IsNoInternet = false;
        }

        /// <summary>
        /// Empty virtual Prism navigation hooks; derived classes override them to read parameters.
        /// </summary>
        public virtual void Initialize(INavigationParameters parameters)
        {
        }
        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }
        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }
        public virtual void Destroy()
        {
            // Overrides of Destroy need to call this base version, or the static connectivity
            // event keeps the view model alive and keeps invoking its handler.
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }
        public List<CSelectItem> OrganizationList { get; set; }

        /// <summary>
        /// Nullable and passed unchanged to GetOrganizationList when the organisation list is first
        /// fetched.
        /// </summary>
        public int? countryId;

        /// <summary>
        /// Calls the server only while the cached list is empty, so a successful fetch is reused by
        /// later lookups. If the response is not successful, the list stays empty, the caller gets
        /// an empty list and the next call tries the server again.
        /// </summary>
        private async Task<List<CSelectItem>> GetWatchOrganization()
        {
            if (OrganizationList.Count == 0)
            {
                IsBusy = true;
                var response = await webServiceManager.GetOrganizationList(countryId);
                IsBusy = false;
                if (response.IsSuccess)
                {
                    OrganizationList = response.Data;
                }
            }
            return OrganizationList;
        }

        /// <summary>
        /// The getter builds a new DelegateCommand on every read, unlike NoInternetCommand, which
        /// is cached.
        /// </summary>
        public DelegateCommand OrganisationCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    try
                    {

                        // Only a code of exactly six characters triggers the lookup. A null code
                        // throws here, and the catch below only logs it.
                        if (OrganizationCode.Length == 6)
                        {
                            var organizationList = await GetWatchOrganization();
                            // Linear scan with ordinal string equality. Each non-matching entry
                            // clears OrganizationName, so if nothing matches, the name ends empty.
                            // For example, with entries "111111" and "222222" and the code
                            // "222222", the first entry clears the name and the second sets it,
                            // shows the confirmation and stops the loop.
                            foreach (var s in organizationList)
                            {
                                if (s.Value == OrganizationCode)
                                {
                                    OrganizationName = s.Text;
                                    // The callback receives the label of the pressed button. Any
                                    // answer other than "Accept" clears both the code and the
                                    // name, and clearing the code raises a change notification to
                                    // the view.
                                    await PopupNavigation.Instance.PushAsync(new VehicleConfirmPopup(AppResources.Confirm, "Organization Name \n" + OrganizationName + "\n\n", "Accept", AppResources.Cancel, x =>
                                    {
                                        if (x == "Accept")
                                        {

                                        }
                                        else
                                        {
                                            OrganizationCode = "";
                                            OrganizationName = "";
                                        }
                                    }), true);
                                    break;
                                }
                                else
                                {
                                    OrganizationName = "";
                                }
                            }
                            // An empty name here means no entry matched. That includes an empty
                            // list after a failed fetch, or a matching entry whose Text is empty.
                            if (string.IsNullOrEmpty(OrganizationName))
                            {
                                IsOrganizationCode = true;
                                IsOrganizationCodeMessage = AppResources.Please_enter_valid_organisation_code;
                            }
                        }
                        else
                        {
                            // Other lengths are errors: for example, "ABC12" (five characters) or
                            // a seven-character code. An empty code instead clears the error and
                            // its message.
                            if (OrganizationCode.Length == 0)
                            {
                                IsOrganizationCode = false;
                                IsOrganizationCodeMessage = "";
                                return;
                            }
                            IsOrganizationCode = true;
                            IsOrganizationCodeMessage = "Please enter valid organisation code";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are only written to the console, and the user sees no
                        // message.
                        Console.WriteLine(ex.Message);
                    }
                });
            }
        }
        /// <summary>
        /// Public field with no change notification.
        /// </summary>
        public List<CSelectItem> LanguageList = new List<CSelectItem>();

        private bool _IsLanguageVisible;
        public bool IsLanguageVisible
        {
            get { return _IsLanguageVisible; }
            set { SetProperty(ref _IsLanguageVisible, value); }
        }

        string _LanguageType = "English";
        public string LanguageType
        {
            // The null-conditional keeps a null value null. Otherwise only the first three
            // characters are returned, so "English" becomes "Eng".
            get { return _LanguageType?.Substring(0, 3); }
            set { SetProperty(ref _LanguageType, value); }
        }

        /// <summary>
        /// NavigateAsync is not awaited, so IsLanguageVisible is cleared right away, before
        /// navigation to LoginPage finishes.
        /// </summary>
        public virtual void ExecuteLanguageCommand(LanguageModel x)
        {
            CommanHelper.LanguageChangeHelper(x);
            NavigationService.NavigateAsync("LoginPage");
            IsLanguageVisible = false;
        }

        /// <summary>
        /// Created in the constructor and shared by every server call in this class.
        /// </summary>
        private WebServiceManager webServiceManager;

        private bool _IsUploadBtn;
        public bool IsUploadBtn
        {
            get { return _IsUploadBtn; }
            set { SetProperty(ref _IsUploadBtn, value); }
        }



        /// <summary>
        /// The getter returns a new command on each read; running it awaits the whole upload
        /// workflow.
        /// </summary>
        public DelegateCommand UploadAllCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    await UploadDataAtServer();
                });
            }
        }
        /// <summary>
        /// Public backing field; writing to it directly skips the PropertyChanged notification that
        /// the IndexItemList setter raises.
        /// </summary>
        public ObservableCollection<LocalDBIndexModel> _IndexItemList;
        public ObservableCollection<LocalDBIndexModel> IndexItemList
        {
            get { return _IndexItemList; }
            set { SetProperty(ref _IndexItemList, value); }
        }
        /// <summary>
        /// A non-empty index shows the upload button and replaces the bound collection. An empty
        /// index sets the collection to null and hides the button. UploadDataAtServer relies on
        /// that null to skip its loop. Exceptions are swallowed and leave the previous state, and
        /// IsBusy is cleared in every case.
        /// </summary>
        public async Task DisplayLocalDataMethod()
        {
            try
            {
                List<LocalDBIndexModel> localdata = await localEnvironmentalHelper.Get_Index_FromLocalDB();
                if (localdata.Count > 0)
                {
                    IsUploadBtn = true;
                    IndexItemList = new ObservableCollection<LocalDBIndexModel>(localdata);
                }
                else
                {
                    IndexItemList = null;
                    IsUploadBtn = false;
                }
            }
            catch (Exception)
            {
                IsBusy = false;
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Public field that is rebuilt for each uploaded record and holds the images of the last
        /// one processed.
        /// </summary>
        public List<ImagePathList> ToolImages;
        /// <summary>
        /// Requires Constants.Internet. Pending records are dispatched by their index Type, and
        /// only a response with ErrorCode 0 deletes the local record and its index row. Records
        /// that fail stay stored for a later attempt. An exception stops the remaining records and
        /// shows the generic failure popup, but records already uploaded stay deleted.
        /// </summary>
        public async Task UploadDataAtServer()
        {
            try
            {

                if (Constants.Internet)
                {
                    IsBusy = true;
                    LoadingText = "Uploading";

                    if (IndexItemList != null)
                    {
                        // Deleting rows from the database does not change this in-memory
                        // collection, so the enumeration is not disturbed. DisplayLocalDataMethod
                        // replaces the collection afterwards.
                        foreach (var item in IndexItemList)
                        {
                            // The Tool, Tack and Personal types share one path: they are read from
                            // the tack table and sent through SaveTack.
                            if (item.Type == (int)Constants.GenericToolType.Tool || item.Type == (int)Constants.GenericToolType.Tack || item.Type == (int)Constants.GenericToolType.Personal)
                            {
                                var data = await localEnvironmentalHelper.Search_Tack_FromLocalDB(item.PrimaryID);

                                if (data != null)
                                {
                                    data.AppName = AppNames.PrisaNex;
                                    ToolImages = new List<ImagePathList>();
                                    // Images are stored as JSON text of a byte array, which
                                    // Json.NET writes as a base64 string and reads back to bytes
                                    // here. The first image is added in every case.
                                    ToolImages.Add(new ImagePathList { ImageData = JsonConvert.DeserializeObject<byte[]>(data.FirstImageStr) });
                                    if (data.SecondImageStr != null) // null when it was saved with one picture
                                    ToolImages.Add(new ImagePathList { ImageData = JsonConvert.DeserializeObject<byte[]>(data.SecondImageStr) });
                                    // ToList copies the list, so the payload does not share the
                                    // instance held in the ToolImages field.
                                    data.ImageList = ToolImages.ToList();
                                    var response = await webServiceManager.SaveTack(data);
                                    // A non-zero error code keeps the tack record without any
                                    // popup, unlike the pet and horse branches.
                                    if (response.ErrorCode == 0)
                                    {
                                        await localEnvironmentalHelper.Delete_Tack_FromLocalDB(item.PrimaryID);
                                        await localEnvironmentalHelper.Delete_IndexRow_FromLocalDB(item.PrimaryID);
                                    }
                                }
                            }
                            else if (item.Type == (int)Constants.GenericToolType.Pet)
                            {

                                // The Pet and Horse types are both read from the pet table and
                                // sent through SaveHorseDetails. A pet sends two images and a
                                // horse sends four.
                                var data = await localEnvironmentalHelper.Search_Pet_FromLocalDB(item.PrimaryID);

                                if (data != null)
                                {
                                    data.AppName = PrisaNex.Model.AppNames.PrisaNex;
                                    ToolImages = new List<ImagePathList>();
                                    ToolImages.Add(new ImagePathList { ImageData = JsonConvert.DeserializeObject<byte[]>(data.FirstImageStr) });
                                    ToolImages.Add(new ImagePathList { ImageData = JsonConvert.DeserializeObject<byte[]>(data.SecondImageStr) });
                                    data.HorseImageList = ToolImages.ToList();
                                    var response = await webServiceManager.SaveHorseDetails(data);
                                    if (response.ErrorCode == 0)
                                    {
                                        await localEnvironmentalHelper.Delete_Pet_FromLocalDB(item.PrimaryID);
                                        await localEnvironmentalHelper.Delete_IndexRow_FromLocalDB(item.PrimaryID);
                                    }
                                    else
                                    {
                                        // Shows one alert per failed record, and the loop then
                                        // continues with the next record.
                                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, response.ErrorMessage, null, null), true);
                                    }

                                }
                            }
                            else if (item.Type == (int)Constants.GenericToolType.Horse)
                            {
                                // Same lookup as the Pet branch, but four stored images are packed
                                // into the payload.
                                var data = await localEnvironmentalHelper.Search_Pet_FromLocalDB(item.PrimaryID);

                                if (data != null)
                                {
                                    data.AppName = PrisaNex.Model.AppNames.PrisaNex;
                                    ToolImages = new List<ImagePathList>();
                                    ToolImages.Add(new ImagePathList { ImageData = JsonConvert.DeserializeObject<byte[]>(data.FirstImageStr) });
                                    ToolImages.Add(new ImagePathList { ImageData = JsonConvert.DeserializeObject<byte[]>(data.SecondImageStr) });
                                    ToolImages.Add(new ImagePathList { ImageData = JsonConvert.DeserializeObject<byte[]>(data.ThirdImageStr) });
                                    ToolImages.Add(new ImagePathList { ImageData = JsonConvert.DeserializeObject<byte[]>(data.ForthImageStr) });
                                    data.HorseImageList = ToolImages.ToList();

                                    var response = await webServiceManager.SaveHorseDetails(data);
                                    if (response.ErrorCode == 0)
                                    {
                                        await localEnvironmentalHelper.Delete_Pet_FromLocalDB(data.PrimaryID);
                                        await localEnvironmentalHelper.Delete_IndexRow_FromLocalDB(data.PrimaryID);
                                    }
                                    else
                                    {
                                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, response.ErrorMessage, null, null), true);
                                    }
                                }
                            }
                        }
                        // Refreshes the stored tool counts after the loop, so the quota reflects
                        // the uploaded records.
                        await Get_UserTotalToolsLeft();
                        IsBusy = false;
                    }

                    // Runs even when there was no index list, so the upload button and list are
                    // always recomputed from the database.
                    await DisplayLocalDataMethod();


                }
                else
                {
                    // When offline, only the alert is shown; nothing is sent or deleted.
                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, AppResources.Checkyourinternetconnection, null, null), true);
                }

            }
            catch (Exception) { IsBusy = false; await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong, null, null), true); }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Does nothing when offline. On ErrorCode 0 it stores both counts in preferences, and any
        /// other result keeps the previous values. A missing UserID preference is sent as 0.
        /// </summary>
        public async Task Get_UserTotalToolsLeft()
        {
            if (Constants.Internet)
            {
                var userTotalToolsLeft = await webServiceManager.UserTotalToolsLeft(Preferences.Get("UserID", 0));

                if (userTotalToolsLeft.ErrorCode == 0)
                {
                    Preferences.Set("Totl_Tool_Used", userTotalToolsLeft.Data.TotalTool);
                    Preferences.Set("Totl_Tool_inPkg", userTotalToolsLeft.Data.ToolsCanbeAdded);
                }
            }
        }

        /// <summary>
        /// Replaces the cached possessions list with the server's first page. The pet, tack and
        /// horse type lists are then fetched only when the local cache has none of that type, so
        /// each type is fetched at most once while it stays cached.
        /// </summary>
        public async Task getDataFromServer()
        {
            try
            {
                if (Constants.Internet)
                {
                    IsBusy = true;
                    // Requests page index 0 with a page size of 40, and sends the stored user id
                    // as both the creator and the user.
                    FilterData filterData = new FilterData()
                    {
                        CreatedBy = Preferences.Get("UserID", 0),
                        UserID = Preferences.Get("UserID", 0),
                        PageIndex = 0,
                        PageSize = 40,
                    };
                    WebServiceResult<System.Collections.Generic.List<MyPossessionsListModel>> result = await webServiceManager.GetPossessionsList(filterData);
                    // The busy indicator is cleared here, so the type-list requests below run
                    // without it.
                    IsBusy = false;
                    if (result.ErrorCode == 0)
                    {
                        // Deletes before adding, so the cache holds only the latest server list
                        // rather than a merge with older rows.
                        await localEnvironmentalHelper.Delete_MyPossessionsList_FromLocalDB();
                        await localEnvironmentalHelper.Add_MyPossessionsList_InLocalDb(result.Data);
                    }


                    //Pet Type
                    var dataOfflineGetPossessionsType = await localEnvironmentalHelper.Search_offline_GetPossessionsType((int)Constants.GenericToolType.Pet);
                    // Count <= 0 means no pet types are cached yet, so they are fetched from the
                    // server.
                    if (dataOfflineGetPossessionsType.Count <= 0)
                    {
                        var PossessionsType = await webServiceManager.PetTypeList((int)Constants.GenericToolType.Pet);
                        IsBusy = false;
                        if (PossessionsType.ErrorCode == 0)
                        {
                            // Every fetched item is tagged with its type because all three type
                            // lists go into one local table. Search_offline_GetPossessionsType
                            // filters that table by this same value.
                            foreach (var p in PossessionsType.Data)
                                p.Type = (int)Constants.GenericToolType.Pet;

                            await localEnvironmentalHelper.Add_PetTypeList_InLocalDb(PossessionsType.Data);
                        }
                    }

                    //Tack Type
                    var dataOfflineGetTackType = await localEnvironmentalHelper.Search_offline_GetPossessionsType((int)Constants.GenericToolType.Tack);
                    if (dataOfflineGetTackType.Count <= 0)
                    {
                        var PossessionsType = await webServiceManager.PetTypeList((int)Constants.GenericToolType.Tack);
                        IsBusy = false;
                        if (PossessionsType.ErrorCode == 0)
                        {
                            foreach (var p in PossessionsType.Data)
                                p.Type = (int)Constants.GenericToolType.Tack;

                            await localEnvironmentalHelper.Add_PetTypeList_InLocalDb(PossessionsType.Data);
                        }
                    }

                    //Horse Type
                    var dataOfflineGetHorseType = await localEnvironmentalHelper.Search_offline_GetPossessionsType((int)Constants.GenericToolType.Horse);
                    if (dataOfflineGetHorseType.Count <= 0)
                    {
                        // Horse types come from a separate endpoint, but they are tagged and
                        // stored the same way as the other type lists.
                        var PossessionsType = await webServiceManager.HorseTypeList();
                        IsBusy = false;
                        if (PossessionsType.ErrorCode == 0)
                        {
                            foreach (var p in PossessionsType.Data)
                                p.Type = (int)Constants.GenericToolType.Horse;

                            await localEnvironmentalHelper.Add_PetTypeList_InLocalDb(PossessionsType.Data);
                        }
                    }
                }
            }
            catch (Exception) { IsBusy = false; }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Set by getLocationAndSave from the completeness of the returned details, and sent with
        /// the report.
        /// </summary>
        bool IsDVLAChecked;
        public byte[] NewImageData { get; private set; }
        /// <summary>
        /// False when recognition returned a plate and true when recognition failed. If recognition
        /// succeeds but returns no plate, the previous value is kept.
        /// </summary>
        private bool IsManualIdentify;
        private DVLAModel dvlaModedl;
        /// <summary>
        /// Asks for camera permission and takes a photo. A null result returns quietly, while a
        /// null image resets navigation to the dashboard. Otherwise the photo is resized, sent for
        /// recognition, and the plate popup opens, prefilled on success or empty after the failure
        /// alert. The popup's callback performs the save.
        /// </summary>
        public async Task NewPlateRecognizerHelper()
        {
            try
            {
                await CommanHelper.CheckAndRequestPermissionAsync(new Permissions.Camera());
                var CameraSourceData = await CommanHelper.CameraService(false);

                if (CameraSourceData == null)
                {
                    return;
                }

                NewImageData = CameraSourceData.Item1;

                if (NewImageData == null)
                {
                    await NavigationService.NavigateAsync("/DashBoardPage/NavigationPage/DashBoardPage");
                    return;
                }
                // The resized bytes replace the captured ones, so getLocationAndSave uploads this
                // resized image as well.
                NewImageData = DependencyService.Get<ILocationPopUp>().ImageResizer(NewImageData, 512f, 1024f);
                VehiclModel vehicleModel = new VehiclModel()
                {
                    CreatedBy = Preferences.Get("UserID", 0),
                    upload = Convert.ToBase64String(NewImageData), 
                    regions = new List<string>() 
                };
                IsBusy = true;
                var response = await webServiceManager.GetNumberPlate(vehicleModel);
                IsBusy = false;

                // Cleared before each recognition so an earlier plate is never reused; after a
                // failed recognition the manual popup opens empty.
                NumberPlate = "";
                if (response.ErrorCode == 0)
                {
                    string NumberPlatData = response.Data;
                    if (!(NumberPlatData is null))
                    {
                        IsManualIdentify = false;
                        NumberPlate = NumberPlatData;
                    }
                    // The popup's callback forwards its arguments unchanged to getLocationAndSave.
                    await PopupNavigation.Instance.PushAsync(new NumberPlatePopup(NumberPlate, async (vehicleplate, Notes, w3w, dvlaModel, data, lat, lon) =>
                    {
                        await getLocationAndSave(vehicleplate, Notes, w3w, dvlaModel, data, lat, lon);
                    }), true);
                }
                else
                {
                    IsManualIdentify = true;
                    // The alert's action opens the same plate popup with an empty plate, so the
                    // user can type it in.
                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, "Unable to identify registration number", async () =>
                        {
                            await PopupNavigation.Instance.PushAsync(new NumberPlatePopup(NumberPlate, async (vehicleplate, Notes, w3w, dvlaModel, data, lat, lon) =>
                            {
                                await getLocationAndSave(vehicleplate, Notes, w3w, dvlaModel, data, lat, lon);
                            }), true);
                        }, null), true);

                }

            }
            catch (Exception) { IsBusy = false; }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// getLocationAndSave has parameters with these same names, so inside it they hide these
        /// fields, and the assignments there change only the parameters.
        /// </summary>
        private string w3w;
        private decimal lat;
        private decimal lon;
        private string NumberPlate = "";
        /// <summary>
        /// Gets the device location when a coordinate is missing. It marks the details as checked
        /// only when make, model and colour are all present, then saves the report with the resized
        /// photo. On success it optionally opens the dialer and then shows the saved popup. A null
        /// details object throws and leads to the generic failure popup.
        /// </summary>
        private async Task getLocationAndSave(string vehicleplate,string notes,string w3w,DVLAModel dVLAModel,string data,decimal lat,decimal lon)
        {
            try
            {
                IsBusy = true; 
                WebServiceResult<bool> response;
                // Either coordinate being zero triggers the lookup; for example, lat 51.5 with lon
                // 0 replaces both values with the device location.
                if (lat == 0 || lon == 0)
                {
                    LoadingText = AppResources.GettingLocation;
                    (lat, lon) = await CommanHelper.GetLocationService();
                }
                // For example, Make "X" and Model "Y" with a null Color gives false; all three
                // must be non-null for true.
                if (dVLAModel.Color != null && dVLAModel.Model != null && dVLAModel.Make != null)
                {
                    IsDVLAChecked = true;
                }
                else
                {
                    IsDVLAChecked = false;
                }
                LoadingText = AppResources.Pleasewait;
                response = await webServiceManager.SaveDodgyVichal(new DodgyVehicleModel()
                {
                    IsDVLAChecked= IsDVLAChecked,
                    Model = dVLAModel.Model,
                    MOT = dVLAModel.MOT,
                    SORN = dVLAModel.SORN,
                    TAX = dVLAModel.TAX,
                    Make = dVLAModel.Make,
                    Color = dVLAModel.Color,
                    IsManualIdentify = IsManualIdentify,
                    RegistrationNumber = vehicleplate,
                    CreatedBy = Preferences.Get("UserID", 0),
                    Notes = notes,
                    Vehicleimage = NewImageData,
                    UserID = Preferences.Get("UserID", 0),
                    Latitude = lat,
                    Longitude = lon
                });
                IsBusy = false;
                if (response.ErrorCode == 0)
                {
                    // The popup passes "call" to ask for the dialer after a successful save.
                    // Dialer exceptions are swallowed, so the saved popup below still appears.
                    if (data == "call")
                    {
                        try
                        {
                            PhoneDialer.Open("0");
                        }
                        catch (ArgumentNullException)
                        {
                            // Number was null or white space

                        }
                        catch (FeatureNotSupportedException)
                        {
                            // Phone Dialer is not supported on this device.

                        }
                        catch (Exception)
                        {
                            // Other error has occurred.
                        }
                    }
                    // The saved popup is given an empty callback, so closing it triggers nothing
                    // further.
                    await PopupNavigation.Instance.PushAsync(new SVehicleSavePopup(vehicleplate, notes, w3w,dVLAModel,IsDVLAChecked, () =>
                    {
                    }), true);
                }
                else
                {
                    // A non-zero error code shows the server's own message in the alert.
                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, response.ErrorMessage, null, null), true);
                }

            }
            catch (Exception) { IsBusy = false; await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong, null, null), true); }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
