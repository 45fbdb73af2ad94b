/*
 * Shows one horse's details loaded from the web service, and lets the user report it, mark it
 * found, delete it, edit it or open one of its images. Initialize reads the "TID" navigation
 * parameter and loads the horse record. It copies the record's fields into bindable properties and
 * sets Report to the Found or Report resource text, depending on whether the record is flagged
 * lost or stolen. The commands branch on that Report value and share the base class's CanExecute
 * flag. Each successful server action ends with an alert whose callback navigates back to the
 * possessions page.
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
    using System.Collections.ObjectModel;
    using PrisaNex.ViewModels;

    public class DetailsHorsePageViewModel : ViewModelBase
    {
        #region Private variables.
        private INavigationService _navigationService;
        private WebServiceManager webServiceManager;
        private ObservableCollection<ImageModel> _TackImage;
        private string _HorseType;
        private string _Description;
        private string _UniquedDescription;
        private string _Name;
        private string _Breed;
        private string _Colour;
        private string _EquineID;
        private string report;
        /// <summary>
        /// Id holds the "TID" parameter and type is set to the horse tool type in Initialize; the
        /// delete call reads both fields.
        /// </summary>
        private int Id;
        private int type;

        #endregion

        #region Public Properties

        /// <summary>
        /// Initialize assigns a fresh collection once, which raises one property change for the
        /// binding, and then adds the images to it.
        /// </summary>
        public ObservableCollection<ImageModel> TackImage { get { return _TackImage; } set { this.SetProperty(ref _TackImage, value); } }

        /// <summary>
        /// HorseId is set from the same "TID" value as Id; the report, transfer and found calls
        /// send it as the device id.
        /// </summary>
        public int HorseId { get; private set; }
        /// <summary>
        /// Item is the record returned by the server, with its HorseDetailID overwritten by Id;
        /// EditCommand passes it on unchanged.
        /// </summary>
        public PrisaNex.ViewModels.HorseListModel Item { get; private set; }

        public string HorseType { get { return this._HorseType; } set { this.SetProperty(ref this._HorseType, value); } }

        public string Description { get { return this._Description; } set { this.SetProperty(ref this._Description, value); } }

        public string UniquedDescription { get { return this._UniquedDescription; } set { this.SetProperty(ref this._UniquedDescription, value); } }

        public string Name { get { return this._Name; } set { this.SetProperty(ref this._Name, value); } }

        public string Breed { get { return this._Breed; } set { this.SetProperty(ref this._Breed, value); } }

        public string Colour { get { return this._Colour; } set { this.SetProperty(ref this._Colour, value); } }

        public string EquineID { get { return this._EquineID; } set { this.SetProperty(ref this._EquineID, value); } }


        /// <summary>
        /// Report is only ever set to AppResources.Found or AppResources.Report, and the commands
        /// compare it against AppResources.Report by string equality, so it must come from those
        /// same localized resources.
        /// </summary>
        public string Report { get => report; set { this.SetProperty(ref report, value); } }
        #endregion Public Properties

        #region Constructors.
        public DetailsHorsePageViewModel(INavigationService navigationService) : base(navigationService)
        {
            this._navigationService = navigationService;
            // The view model builds its own WebServiceManager here rather than receiving one
            // through the constructor.
            webServiceManager = new WebServiceManager();
        }
        #endregion Constructors.


        #region Public Command
        /// <summary>
        /// Each read of this property builds a new DelegateCommand, and its can-execute check reads
        /// the CanExecute flag that the other commands also set and reset.
        /// </summary>
        public DelegateCommand ReportCommand
        {
            get
            {

                return new DelegateCommand(async () =>
                {

                    try
                    {
                        // CanExecute is cleared while the popup is pushed, and the finally block
                        // restores it as soon as the push completes, since the user's later choice
                        // runs in a callback after this method has returned.
                        CanExecute = false;

                        // The Report text means the item is not flagged lost or stolen, so the
                        // report menu is offered; any other value falls through to the found
                        // confirmation below.
                        if (Report == AppResources.Report)
                        {
                            await PopupNavigation.Instance.PushAsync(new ReportPopup(async (ReportType x) =>
                            {
                                // Choosing Sold starts an ownership transfer by email instead of
                                // calling the report API.
                                if (x == ReportType.Sold)
                                {
                                    await PopupNavigation.Instance.PushAsync(new TransferOwnershipPopUp(async (string Name, string Email) =>
                                    {
                                        // The transfer popup is closed first, and then the busy
                                        // indicator is shown while the transfer request runs.
                                        await PopupNavigation.Instance.PopAsync();
                                        IsBusy = true;
                                        LoadingText = AppResources.Pleasewait;
                                        // CreatedBy and UserID both come from the stored "UserID"
                                        // preference, which reads as 0 when none is stored; Fname
                                        // and Email are the values the user typed into the popup.
                                        WebServiceResult<bool> result = await webServiceManager.EmailForTransferOwnershipApi(new PrisaNex.Model.TransferOwnershipModel
                                        {
                                            CreatedBy = Preferences.Get("UserID", 0),
                                            UserID = Preferences.Get("UserID", 0),
                                            Fname = Name,
                                            Email = Email,
                                            Deviceasset_idx = HorseId,
                                            ToolType = GenericToolType.Horse
                                        });
                                        IsBusy = false;
                                        // An ErrorCode of 0 counts as success, and any other value
                                        // shows the server's ErrorMessage in a failure alert.
                                        if (result.ErrorCode == 0)
                                        {
                                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.Horseownership, async () =>
                                            {
                                                // The leading slash makes this an absolute
                                                // navigation, which rebuilds the stack as dashboard,
                                                // navigation page and then possessions page.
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
                                    // Every report type other than Sold goes to the report API
                                    // together with the device's current location.
                                    IsBusy = true;
                                    LoadingText = AppResources.Pleasewait;
                                    PrisaNex.Model.ReportModel ReportModel = new PrisaNex.Model.ReportModel();
                                    ReportModel.ReportType = x;
                                    ReportModel.ToolType = GenericToolType.Horse;
                                    // DeviceIDs is a list, but only this one horse id is put in
                                    // it.
                                    ReportModel.DeviceIDs = new System.Collections.Generic.List<int> { HorseId };
                                    ReportModel.CreatedBy = Preferences.Get("UserID", 0);
                                    LoadingText = AppResources.GettingLocation;
                                    // When the location lookup returns null, the flow clears the
                                    // busy state and stops without sending anything.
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
                                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, "Horse is Reported successfully", async () =>
                                        {
                                            // The "IsNewTackSave" preference is set to true before
                                            // navigating; in this class only the report path sets
                                            // it.
                                            Preferences.Set("IsNewTackSave", true);
                                            await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/MyPossessionsPage");
                                        }));
                                    }
                                    else
                                    {
                                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, result.ErrorMessage));
                                    }
                                }
                            }));
                            // This return skips the found confirmation, so only one popup flow
                            // starts per tap.
                            return;
                        }
                        // This point is reached when Report holds the Found text, and the popup
                        // callback receives the caption of the button the user pressed.
                        await PopupNavigation.Instance.PushAsync(new VehicleConfirmPopup(AppResources.Alert, AppResources.Please_confirm_you_have_found_your_Horse, AppResources.YesFound, AppResources.Cancel, async (string x) =>
                        {
                            await PopupNavigation.Instance.PopAsync();
                            // Only the YesFound caption triggers the server call; the Cancel
                            // button just closes the popup.
                            if (x == AppResources.YesFound)
                            {
                                IsBusy = true;
                                LoadingText = AppResources.Pleasewait;
                                // The found report is sent with HorseId and the horse tool type
                                // cast to int.
                                WebServiceResult<bool> result = await webServiceManager.SaveToolFoundReport(HorseId, (int)GenericToolType.Horse);
                                IsBusy = false;
                                if (result.ErrorCode == 0)
                                {
                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, "Record found successfully", async () =>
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
        /// The command opens ImagePage relative to the current page and passes it the tapped image
        /// source and the localized horse-image title; any exception message is written to the
        /// console.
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
                        obj.Add("Title", AppResources.HorseImage);
                        await _navigationService.NavigateAsync("ImagePage", obj);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                    finally
                    {
                        CanExecute = true;
                    }
                }, (x) => { return CanExecute; });
            }
        }

        /// <summary>
        /// Delete is offered only while Report holds the Report text; when the item is flagged lost
        /// or stolen, an alert explains that it cannot be deleted.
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
                                LoadingText = AppResources.DeletingHorse;
                                // The delete uses the Id and type fields set in Initialize, with
                                // type cast to byte.
                                WebServiceResult<bool> result = await webServiceManager.DeletePossessionData(Id, (byte)type);
                                IsBusy = false;
                                if (result.ErrorCode == 0)
                                {
                                    // After a successful delete, 4 is subtracted from the stored
                                    // "Totl_Tool_Used" counter; for example, 10 becomes 6.
                                    int used_total = Preferences.Get("Totl_Tool_Used", 0);
                                    used_total = used_total - 4;
                                    Preferences.Set("Totl_Tool_Used", used_total);
                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.Horseisdeleted, async () =>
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
        /// The command passes Item to AddHorsePage under the key "obj"; Item is set only after
        /// Initialize has loaded a record successfully.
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
                        await _navigationService.NavigateAsync("AddHorsePage", obj);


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
        /// The load runs only when parameters are present, and "TID" must then hold a boxed int or
        /// the cast throws; as an async void override, Initialize is not awaited by its caller.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            if (parameters.Count != 0)
            {
                Id = (int)parameters["TID"];
                type = (int)GenericToolType.Horse;

                IsBusy = true;
                // The horse tool type is sent as a byte, and IsBusy shows the loading state around
                // the request.
                WebServiceResult<HorseListModel> result = await webServiceManager.MyPossessionHorseData(Id, (byte)type);
                IsBusy = false;

                if (result.ErrorCode == 0)
                {

                    Item = result.Data;
                    // Id is written back onto the record, so the edit page receives the id along
                    // with the rest of the data.
                    Item.HorseDetailID = Id;
                    HorseType = Item.HorseType;
                    HorseId = Id;
                    Breed = Item.Breed;
                    Colour = Item.Color;
                    Description = Item.Description;
                    UniquedDescription = Item.UniqueID;
                    EquineID = Item.EquineID;
                    Name = Item.Name;
                    // For example, a ReportType equal to the localized Lost text sets Report to
                    // Found, so ReportCommand offers the found confirmation and DeleteCommand
                    // refuses.
                    if (Item.ReportType == AppResources.Lost || Item.ReportType == AppResources.Stolen)
                    {
                        Report = AppResources.Found;
                    }
                    else
                    {
                        Report = AppResources.Report;
                    }
                    // Every path in HorseImageList becomes a cached UriImageSource; the Uri
                    // constructor throws if a path is not an absolute URI.
                    TackImage = new ObservableCollection<ImageModel>();
                    foreach (var image in Item.HorseImageList)
                    {
                        TackImage.Add(new ImageModel
                        {
                            ImageSource = new UriImageSource()
                            {
                                Uri = new Uri(image.ImagePath),
                                CachingEnabled = true
                            },
                        });
                    }
                }
            }
        }
        #endregion Overrides
    }
}
