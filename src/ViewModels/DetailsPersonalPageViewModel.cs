/*
 * Shows one personal record's details loaded from the web service, and lets the user report it,
 * mark it found, delete it, edit it or open its images. Initialize reads "TID", loads the record
 * as a SaveTackModel, fills the bindable properties and takes up to two images. It sets Report to
 * the Found or Report resource text, depending on whether the record is flagged lost or stolen.
 * The commands branch on that Report value and share the base class's CanExecute flag. Each
 * successful server action ends with an alert whose callback navigates back to the possessions
 * page.
 */
namespace rentaLix.ViewModels
{
    using System;
    using Prism.Commands;
    using Prism.Navigation;
    using Rg.Plugins.Popup.Services;
    using rentaLix.GlobalPopUpAndLoading;
    using rentaLix.Popup;
    using rentaLix.ServiceConfiguration;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using static rentaLix.ServiceConfiguration.Constants;
    using PrisaNex.AppResource;
    using rentaLix.Helpers;
    using PrisaNex.Model;
    using System.Collections.ObjectModel;
    using PrisaNex.ViewModels;

    public class DetailsPersonalPageViewModel : ViewModelBase
    {
        #region Private variables.
        private INavigationService _navigationService;
        private WebServiceManager webServiceManager;
        private ObservableCollection<ImageModel> _TackImage;
        private string _Description;
        private string _UniqueID;
        private string _Make;
        private string _Model;
        private string _IDNumber;
        private string report;
        /// <summary>
        /// Id holds the "TID" parameter and type is set to the personal tool type in Initialize;
        /// the delete call reads both fields.
        /// </summary>
        private int Id;
        private int type;

        #endregion

        #region Public Properties

        /// <summary>
        /// Initialize assigns a new collection once per load and then adds one or two images to it.
        /// </summary>
        public ObservableCollection<ImageModel> TackImage { get { return _TackImage; } set { this.SetProperty(ref _TackImage, value); } }

        /// <summary>
        /// Item is the server record with TackID and RecordType overwritten; EditCommand hands it
        /// to the edit page.
        /// </summary>
        public SaveTackModel Item { get; private set; }
        /// <summary>
        /// TackId equals Id after loading and is the device id sent by the report, transfer and
        /// found calls.
        /// </summary>
        public int TackId { get; private set; }

        public string Description { get { return this._Description; }  set { this.SetProperty(ref this._Description, value); } }

        public string UniqueID { get { return this._UniqueID; }  set { this.SetProperty(ref this._UniqueID, value); } }

        public string Make { get { return this._Make; } set { this.SetProperty(ref this._Make, value); } }

        public string Model { get { return this._Model; } set { this.SetProperty(ref this._Model, value); } }

        public string IDNumber { get { return this._IDNumber; } set { this.SetProperty(ref this._IDNumber, value); } }

        /// <summary>
        /// Report holds either AppResources.Found or AppResources.Report, and the commands compare
        /// it against AppResources.Report by string equality.
        /// </summary>
        public string Report { get => report; set { this.SetProperty(ref report, value); } }
        #endregion Public Properties

        #region Constructors.
        public DetailsPersonalPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            this._navigationService = navigationService;
            webServiceManager = new WebServiceManager();
        }
        #endregion Constructors.


        #region Public Command
        /// <summary>
        /// Each read builds a new DelegateCommand, whose can-execute check reads the CanExecute
        /// flag shared with the other commands.
        /// </summary>
        public DelegateCommand ReportCommand
        {
            get
            {

                return new DelegateCommand(async () =>
                {

                    try
                    {
                        // The finally block restores CanExecute once the popup push returns,
                        // before the user has chosen anything in the popup.
                        CanExecute = false;

                        // Only a record that is not flagged lost or stolen gets the report menu;
                        // otherwise the found confirmation below is shown.
                        if (Report == AppResources.Report)
                        {
                            await PopupNavigation.Instance.PushAsync(new ReportPopup(async (ReportType x) =>
                            {
                                // A Sold report opens the ownership transfer popup and sends an
                                // email request instead of calling the report API.
                                if (x == ReportType.Sold)
                                {
                                    await PopupNavigation.Instance.PushAsync(new TransferOwnershipPopUp(async (string Name, string Email) =>
                                    {
                                        // The transfer popup is closed before the busy indicator
                                        // is shown for the request.
                                        await PopupNavigation.Instance.PopAsync();
                                        IsBusy = true;
                                        LoadingText = AppResources.Pleasewait;
                                        // Both user fields come from the "UserID" preference,
                                        // which reads as 0 when none is stored, and ToolType marks
                                        // the record as personal.
                                        WebServiceResult<bool> result = await webServiceManager.EmailForTransferOwnershipApi(new PrisaNex.Model.TransferOwnershipModel
                                        {
                                            CreatedBy = Preferences.Get("UserID", 0),
                                            UserID = Preferences.Get("UserID", 0),
                                            Fname = Name,
                                            Email = Email,
                                            Deviceasset_idx = TackId,
                                            ToolType = GenericToolType.Personal
                                        });
                                        IsBusy = false;
                                        // An ErrorCode of 0 means success; any other value shows
                                        // the server's ErrorMessage in a failure alert.
                                        if (result.ErrorCode == 0)
                                        {
                                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.Tackownership, async () =>
                                            {
                                                await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/MyPossessionsPage");
                                            }));
                                        }
                                        else
                                        {
                                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, result.ErrorMessage));
                                        }
                                    }));
                                }
                                else
                                {
                                    // Report types other than Sold are posted to the report API
                                    // together with the current location.
                                    IsBusy = true;
                                    LoadingText = AppResources.Pleasewait;
                                    PrisaNex.Model.ReportModel ReportModel = new PrisaNex.Model.ReportModel();
                                    ReportModel.ReportType = x;
                                    ReportModel.ToolType = GenericToolType.Personal;
                                    ReportModel.DeviceIDs = new System.Collections.Generic.List<int> { TackId };
                                    ReportModel.CreatedBy = Preferences.Get("UserID", 0);
                                    LoadingText = AppResources.GettingLocation;
                                    // When the location lookup returns null, the busy state is
                                    // cleared and nothing is sent.
                                    var latlon = await CommanHelper.GetLocationService();
                                    if (latlon == null)
                                    {
                                        IsBusy = false;
                                        return;
                                    }
                                    ReportModel.Latitude = latlon?.Item1;
                                    ReportModel.Longitude = latlon?.Item2;
                                    LoadingText = AppResources.Reportingitem;
                                    WebServiceResult<bool> result = await webServiceManager.TackReportApi(ReportModel);
                                    IsBusy = false;
                                    if (result.ErrorCode == 0)
                                    {
                                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, "Reported successfully", async () =>
                                        {
                                            // Unlike the horse page, this success path does not
                                            // set the "IsNewTackSave" preference before
                                            // navigating.
                                            await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/MyPossessionsPage");
                                        }));
                                    }
                                    else
                                    {
                                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, result.ErrorMessage));
                                    }
                                }
                            }));
                            // Returning here keeps the found confirmation from opening as well.
                            return;
                        }
                        // The callback receives the caption of the pressed button, and the popup
                        // is popped before that caption is checked.
                        await PopupNavigation.Instance.PushAsync(new VehicleConfirmPopup(AppResources.Alert, AppResources.Please_confirm_you_have_found_your_personal_record, AppResources.YesFound, AppResources.Cancel, async (string x) =>
                        {
                            await PopupNavigation.Instance.PopAsync();
                            // Only the YesFound caption sends the found report; Cancel just closes
                            // the popup.
                            if (x == AppResources.YesFound)
                            {
                                IsBusy = true;
                                LoadingText = AppResources.Pleasewait;
                                // The found report is sent with TackId and the personal tool type
                                // cast to int.
                                WebServiceResult<bool> result = await webServiceManager.SaveToolFoundReport(TackId, (int)GenericToolType.Personal);
                                IsBusy = false;
                                if (result.ErrorCode == 0)
                                {
                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.Record_found_successfully, async () =>
                                    {
                                        await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/MyPossessionsPage");
                                    }));
                                }
                                else
                                {
                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, result.ErrorMessage));
                                }
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                    }
                    finally
                    {
                        CanExecute = true;
                    }
                }, () => { return CanExecute; });
            }
        }

        /// <summary>
        /// The command opens ImagePage with the tapped image source and the localized tack-image
        /// title; any exception is swallowed without being logged.
        /// </summary>
        public DelegateCommand<ImageSource> ImageCommand
        {
            get
            {
                return new DelegateCommand<ImageSource>(async (x) =>
                {
                    try
                    {
                        CanExecute = false;
                        NavigationParameters obj = new NavigationParameters();
                        obj.Add("Image", x);
                        obj.Add("Title", AppResources.TackImage);
                        await _navigationService.NavigateAsync("ImagePage", obj);
                    }
                    catch (Exception ex)
                    {

                    }
                    finally
                    {
                        CanExecute = true;
                    }
                }, (x) => { return CanExecute; });
            }
        }

        /// <summary>
        /// Deletion is offered only while Report holds the Report text; when the record is flagged
        /// lost or stolen, an alert is shown instead.
        /// </summary>
        public DelegateCommand DeleteCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    try
                    {
                        if (Report == AppResources.Report)
                        {
                            CanExecute = false;

                            await PopupNavigation.Instance.PushAsync(new NewConfirmPopup(AppResources.Confirmation, AppResources.wanttodelete, async () =>
                            {
                                IsBusy = true;
                                LoadingText = AppResources.DeletingTack;
                                // The delete uses the Id and type fields from Initialize, with
                                // type sent as a byte.
                                WebServiceResult<bool> result = await webServiceManager.DeletePossessionData(Id , (byte)type);
                                IsBusy = false;
                                if (result.ErrorCode == 0)
                                {
                                    // After a successful delete, 2 is subtracted from the stored
                                    // "Totl_Tool_Used" counter; for example, 5 becomes 3.
                                    int used_total = Preferences.Get("Totl_Tool_Used", 0);
                                    used_total = used_total - 2;
                                    Preferences.Set("Totl_Tool_Used", used_total);
                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.Deleted_successfully, async () =>
                                    {
                                        await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/MyPossessionsPage");
                                    }));
                                }
                                else
                                {
                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, result.ErrorMessage));
                                }
                            }));
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, "You can't delete because you have reported this item as lost or stolen"));
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    finally
                    {
                        CanExecute = true;
                    }
                },
                () =>
                { return CanExecute; });
            }
        }

        /// <summary>
        /// The command passes Item under the key "obj" to AddPersonalPage; Item is set only after a
        /// successful load.
        /// </summary>
        public DelegateCommand EditCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    try
                    {
                        NavigationParameters obj = new NavigationParameters();
                        obj.Add("obj", Item);
                        await _navigationService.NavigateAsync("AddPersonalPage", obj);
                    }
                    catch (Exception ex)
                    {
                    }
                    finally
                    {
                        CanExecute = true;
                    }
                }, () => { return CanExecute; });
            }
        }
        #endregion Public Command


        #region Overrides

        /// <summary>
        /// The load runs only when parameters are present, and "TID" must then be a boxed int; as
        /// an async void override, the caller does not await it.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            if (parameters.Count != 0)
            {
                Id = (int)parameters["TID"];
                type = (int)GenericToolType.Personal;

                IsBusy = true;
                WebServiceResult<SaveTackModel> result = await webServiceManager.MyPossessionTackData(Id , (byte)type);
                IsBusy = false;

                if (result.ErrorCode == 0)
                {

                    Item = result.Data;
                    // TackID and RecordType are written back onto the record so that the edit page
                    // receives them.
                    Item.TackID = Id;
                    Item.RecordType = type;
                    TackId = Id;
                    Make = Item.Maker;
                    Model = Item.Model;
                    Description = Item.Description;
                    IDNumber = Item.IDNumber;
                    UniqueID = Item.UniqueID;
                    TackImage = new ObservableCollection<ImageModel>();
                    // The first entry of ImageList is always read, and its ImagePath is assigned
                    // directly as the ImageSource.
                    TackImage.Add(new ImageModel
                    {
                        ImageSource = Item.ImageList[0].ImagePath,
                    });
                    // A second image is added only when ImageList holds exactly two entries, so a
                    // list of three shows only the first.
                    if (Item.ImageList.Count == 2)
                    {
                        TackImage.Add(new ImageModel
                        {
                            ImageSource = Item.ImageList[1].ImagePath,
                        });
                    }
                    
                    // For example, a ReportType equal to the localized Stolen text sets Report to
                    // Found, which switches ReportCommand to the found flow and blocks
                    // DeleteCommand.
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

        #endregion Overrides
    }
}
