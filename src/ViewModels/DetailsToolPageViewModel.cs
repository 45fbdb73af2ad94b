/*
 * Shows one tool record owned by the signed-in user and lets them report it, mark it found,
 * transfer it, edit it or delete it. Initialize loads the record named by the "TID" navigation
 * parameter and copies its fields into bindable properties. It then sets Report to the Found label
 * when the item is lost or stolen, and to the Report label otherwise. That label acts as the mode
 * switch: ReportCommand either files a report or confirms a find, and DeleteCommand proceeds only
 * in Report mode. Each successful server action ends with an alert whose close handler resets
 * navigation to the possessions list.
 */
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.Popup;
using rentaLix.ServiceConfiguration;
using static rentaLix.ServiceConfiguration.Constants;
using PrisaNex.AppResource;
using PrisaNex.Model;
using PrisaNex.ViewModels;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.Extensions;
using System.Collections.ObjectModel;
using rentaLix.Helpers;
using Xamarin.Essentials;

namespace rentaLix.ViewModels
{
    /// <summary>
    /// The view model behind the tool details page. Its commands read Id, TackId and type, which
    /// stay zero until Initialize has loaded a record.
    /// </summary>
    public class DetailsToolPageViewModel : ViewModelBase
    {
        #region Private Variable
        private INavigationService _navigationService;
        WebServiceManager webServiceManager;
        /// <summary>
        /// Backing field for TackImage. It stays null until a load succeeds.
        /// </summary>
        ObservableCollection<ImageModel> _TackImage;
        #endregion

        #region Constructor
        public DetailsToolPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            webServiceManager = new ServiceConfiguration.WebServiceManager();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Holds at most two images, built in Initialize. Each successful load replaces it with a
        /// new collection rather than clearing the old one.
        /// </summary>
        public ObservableCollection<ImageModel> TackImage
        {
            get { return _TackImage; }
            set { SetProperty(ref _TackImage, value); }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The loaded record, passed unchanged to the edit page. It stays null if the load fails,
        /// and EditCommand then sends a null "obj".
        /// </summary>
        public SaveTackModel Item { get; private set; }
        public int TackId { get; private set; }
        string _Description;
        public string Description
        {
            get { return _Description; }
            set { SetProperty(ref _Description, value); }
        }
        string _UniqueID;
        public string UniqueID
        {
            get { return _UniqueID; }
            set { SetProperty(ref _UniqueID, value); }
        }
        string _Make;
        public string Make
        {
            get { return _Make; }
            set { SetProperty(ref _Make, value); }
        }
        string _Model;
        public string Model
        {
            get { return _Model; }
            set { SetProperty(ref _Model, value); }
        }
        string _IDNumber;
        public string IDNumber
        {
            get { return _IDNumber; }
            set { SetProperty(ref _IDNumber, value); }
        }
        /// <summary>
        /// Holds either AppResources.Report or AppResources.Found. The commands compare it only
        /// with the Report label. Any other value, including null before loading, sends
        /// ReportCommand to the found branch and makes DeleteCommand refuse.
        /// </summary>
        string report;
        public string Report
        {
            get { return report; }
            set { this.SetProperty(ref report, value); }
        }
        /// <summary>
        /// Id is the record id from navigation, and type is the Tool value set in Initialize. Both
        /// are zero before Initialize runs.
        /// </summary>
        int Id, type;
        #endregion
        #region Command
        /// <summary>
        /// The property body builds a new command on each read, so the CanExecute flag from the
        /// base class is the only state shared between invocations. The popup callbacks run later,
        /// when the user acts, so this try/catch does not cover exceptions thrown inside them.
        /// </summary>
        public DelegateCommand ReportCommand => new DelegateCommand(async () =>
        {
            try
            {
                CanExecute = false;
                if (Report == AppResources.Report)
                {
                    await PopupNavigation.Instance.PushAsync(new ReportPopup(async (x) =>
                    {
                        // Sold is handled as an ownership transfer to the person entered in the
                        // next popup, not as a report sent to the report API.
                        if (x == ReportType.Sold)
                        {
                            await PopupNavigation.Instance.PushAsync(new TransferOwnershipPopUp(async (Name, Email) =>
                            {
                                // Closes the top popup before the transfer request starts.
                                await PopupNavigation.Instance.PopAsync();

                                IsBusy = true;
                                LoadingText = AppResources.Pleasewait;
                                // The current user is both creator and sender. The UserID
                                // preference falls back to 0 when it is unset.
                                WebServiceResult<bool> Response = await webServiceManager.EmailForTransferOwnershipApi(new TransferOwnershipModel
                                {
                                    CreatedBy = Preferences.Get("UserID", 0),
                                    UserID = Preferences.Get("UserID", 0),
                                    Fname = Name,
                                    Email = Email,
                                    Deviceasset_idx = TackId,
                                    ToolType = GenericToolType.Tool
                                });
                                IsBusy = false;

                                if (Response.ErrorCode == 0)
                                {
                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.Tackownership, async () =>
                                    {
                                        await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/MyPossessionsPage");
                                    }), true);
                                }
                                else
                                {
                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, Response.ErrorMessage), true);
                                }
                            }), true);
                        }
                        else
                        {
                            IsBusy = true;
                            LoadingText = AppResources.Pleasewait;

                            ReportModel reportModel = new ReportModel();
                            reportModel.ReportType = x;
                            reportModel.ToolType = GenericToolType.Tool;
                            // The report API takes a list of ids, and this page always sends
                            // exactly one.
                            reportModel.DeviceIDs = new List<int> { TackId };
                            reportModel.CreatedBy = Preferences.Get("UserID", 0);

                            // LoadingText moves through three stages (wait, getting location,
                            // reporting) while IsBusy stays true.
                            LoadingText = AppResources.GettingLocation;
                            var location = await CommanHelper.GetLocationService();
                            // Without a location the report is dropped silently: busy state is
                            // cleared, no request is made and no alert is shown.
                            if (location == null)
                            {
                                IsBusy = false;
                                return;
                            }
                            reportModel.Latitude = location?.Item1;
                            reportModel.Longitude = location?.Item2;

                            LoadingText = AppResources.Reportingitem;
                            WebServiceResult<bool> Response = await webServiceManager.TackReportApi(reportModel);
                            IsBusy = false;

                            if (Response.ErrorCode == 0)
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.Tool_reported_successfully, async () =>
                                {
                                    await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/MyPossessionsPage");
                                }), true);
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, Response.ErrorMessage), true);
                            }
                        }
                    }, true), true);
                }
                else
                {
                    // In Found mode the popup closes first, and only the YesFound choice sends a
                    // request. Any other answer ends here.
                    await PopupNavigation.Instance.PushAsync(new VehicleConfirmPopup(AppResources.Alert, AppResources.Please_confirm_you_found_Tool, AppResources.YesFound, AppResources.Cancel, async (x) =>
                    {
                        await PopupNavigation.Instance.PopAsync();
                        if (x == AppResources.YesFound)
                        {
                            IsBusy = true;
                            LoadingText = AppResources.Pleasewait;
                            // Uses TackId and type, both set by Initialize. Before a successful
                            // load, TackId is still 0.
                            WebServiceResult<bool> Response = await webServiceManager.SaveToolFoundReport(TackId, type);
                            IsBusy = false;

                            if (Response.ErrorCode == 0)
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.Record_found_successfully, async () =>
                                {
                                    await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/MyPossessionsPage");
                                }), true);
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, Response.ErrorMessage), true);
                            }
                        }
                    }), true);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
            finally
            {
                CanExecute = true;
            }
        }, () =>
        {
            return CanExecute;
        });
        /// <summary>
        /// Opens the image viewer page with the tapped source and a fixed title. CanExecute is
        /// cleared during navigation and restored afterwards.
        /// </summary>
        public DelegateCommand<ImageSource> ImageCommand => new DelegateCommand<ImageSource>(async (x) =>
        {
            try
            {
                CanExecute = false;
                NavigationParameters navigationParameters = new NavigationParameters()
                    {
                        { "Image", x },
                        { "Title", AppResources.TackImage }
                    };
                await _navigationService.NavigateAsync("ImagePage", navigationParameters);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
            finally
            {
                CanExecute = true;
            }
        }, (z) =>
        {
            return CanExecute;
        });
        public DelegateCommand DeleteCommand => new DelegateCommand(async () =>
        {
            try
            {
                // Deletion is allowed only in Report mode, that is when the item is not currently
                // lost or stolen. Otherwise a fixed English alert explains the refusal.
                if (Report == AppResources.Report)
                {
                    // CanExecute is cleared only on this branch. The finally sets it back as soon
                    // as the confirm popup has been pushed, before the user answers.
                    CanExecute = false;
                    await PopupNavigation.Instance.PushAsync(new NewConfirmPopup(AppResources.Confirmation, AppResources.wanttodelete, async () =>
                    {
                        IsBusy = true;
                        LoadingText = AppResources.DeletingTack;

                        // Uses Id rather than TackId. After a successful load both hold the same
                        // value.
                        WebServiceResult<bool> Response = await webServiceManager.DeletePossessionData(Id, (byte)type);
                        IsBusy = false;

                        if (Response.ErrorCode == 0)
                        {
                            // A usage counter kept in preferences is lowered by 2 on each delete:
                            // 6 becomes 4, and an unset value of 0 becomes -2.
                            int TotalToolUsed = Preferences.Get("Totl_Tool_Used", 0);
                            TotalToolUsed = TotalToolUsed - 2;
                            Preferences.Set("Totl_Tool_Used", TotalToolUsed);

                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.ToolIsdeleted, async () =>
                            {
                                await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/MyPossessionsPage");
                            }), true);
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, Response.ErrorMessage), true);
                        }
                    }), true);
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, "You can't delete because you have reported this item as lost or stolen"), true);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
            finally
            {
                CanExecute = true;
            }
        }, () =>
        {
            return CanExecute;
        });
        /// <summary>
        /// Sends the loaded Item to the add/edit page under the key "obj". This command never
        /// clears CanExecute; it only sets it back to true.
        /// </summary>
        public DelegateCommand EditCommand => new DelegateCommand(async () =>
        {
            try
            {
                NavigationParameters navigationParameters = new NavigationParameters()
                    {
                        { "obj", Item }
                    };
                await _navigationService.NavigateAsync("AddToolPage", navigationParameters);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
            finally
            {
                CanExecute = true;
            }
        }, () =>
        {
            return CanExecute;
        });
        #endregion

        /// <summary>
        /// This is async void, so the page is not told when loading ends, and nothing here catches
        /// exceptions from the request or the casts below. Nothing is loaded when no parameters are
        /// passed.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            if (parameters.Count != 0)
            {
                // The value must be a boxed int; anything else makes the unboxing cast throw.
                Id = (int)parameters["TID"];
                type = (int)GenericToolType.Tool;
                IsBusy = true;
                var response = await webServiceManager.MyPossessionTackData(Id, (byte)type);
                IsBusy = false;
                if (response.ErrorCode == 0)
                {
                    Item = response.Data;
                    Item.TackID = Id;
                    Item.RecordType = type;
                    TackId = Id;
                    Make = Item.Maker;
                    Model = Item.Model;
                    Description = Item.Description;
                    IDNumber = Item.IDNumber;
                    UniqueID = Item.UniqueID;
                    TackImage = new ObservableCollection<ImageModel>();
                    // The first image is read unconditionally, so an empty ImageList throws. A
                    // second image is added only when there are exactly two, so a list of three
                    // shows just the first.
                    TackImage.Add(new ImageModel { ImageSource = Item.ImageList[0].ImagePath });
                    if (Item.ImageList.Count == 2)
                    {
                        TackImage.Add(new ImageModel { ImageSource = Item.ImageList[1].ImagePath });
                    }
                    // ReportType is compared with the localized Lost and Stolen labels. A match
                    // switches the page into Found mode, and any other value, including null,
                    // leaves it in Report mode.
                    if (Item.ReportType == AppResources.Lost || Item.ReportType == AppResources.Stolen)
                    {
                        Report = AppResources.Found;
                    }
                    else
                    {
                        Report = AppResources.Report;
                    }
                }
            }
        }
    }
}
