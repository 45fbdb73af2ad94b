/*
 * Shows one tack possession and drives the same report, found, ownership transfer, delete, edit
 * and image actions as the pet details page, but with the Tack tool type. Initialize loads the
 * tack record named by the "TID" navigation parameter, copies it into bindable properties and sets
 * Report, which is both the button label and the flag that ReportCommand and DeleteCommand branch
 * on. Every command shares the base CanExecute flag. Each command ends by showing an alert whose
 * callback resets navigation to the possessions list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Rg.Plugins.Popup.Services;
using rentaLix.GlobalPopUpAndLoading;
using static rentaLix.ServiceConfiguration.Constants;
using rentaLix.Helpers;
using rentaLix.Popup;
using PrisaNex.AppResource;
using PrisaNex.Model;
using PrisaNex.ViewModels;
using Prism.Commands;
using rentaLix.ServiceConfiguration;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace rentaLix.ViewModels
{
    public class DetailsTackPageViewModel : ViewModelBase
    {
        private INavigationService _navigationService;
        /// <summary>
        /// Built in the constructor; every server call goes through it and returns ErrorCode 0 on
        /// success.
        /// </summary>
        WebServiceManager webServiceManager;
        private ObservableCollection<PrisaNex.ViewModels.ImageModel> _TackImage;
        /// <summary>
        /// Holds at most two images taken from the record's ImageList; it stays null until a load
        /// succeeds.
        /// </summary>
        public ObservableCollection<PrisaNex.ViewModels.ImageModel> TackImage
        {
            get { return _TackImage; }
            set
            {
                SetProperty(ref _TackImage, value);
            }
        }
        /// <summary>
        /// Raw record from the last successful load; EditCommand forwards it to AddTackPage.
        /// </summary>
        public SaveTackModel Item { get; private set; }
        /// <summary>
        /// Equals Id after a successful load, because Initialize writes the requested id into the
        /// record first, and is 0 before one.
        /// </summary>
        public int TackId { get; private set; }

        string _TackType;
        public string TackType
        {
            get
            {
                return _TackType;
            }
            set
            {
                SetProperty(ref _TackType, value);
            }
        }
        string _Description;
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                SetProperty(ref _Description, value);
            }
        }
        string _UniqueID;
        public string UniqueID
        {
            get
            {
                return _UniqueID;
            }
            set
            {
                SetProperty(ref _UniqueID, value);
            }
        }
        string _Make;
        public string Make
        {
            get
            {
                return _Make;
            }
            set
            {
                SetProperty(ref _Make, value);
            }
        }
        string _Model;
        public string Model
        {
            get
            {
                return _Model;
            }
            set
            {
                SetProperty(ref _Model, value);
            }
        }
        string _IDNumber;
        public string IDNumber
        {
            get
            {
                return _IDNumber;
            }
            set
            {
                SetProperty(ref _IDNumber, value);
            }
        }

        string report;
        /// <summary>
        /// Set in Initialize to AppResources.Found for lost or stolen tack and to
        /// AppResources.Report otherwise; the commands branch on equality with these localized
        /// strings.
        /// </summary>
        public string Report
        {
            get { return report; }
            set
            {
                SetProperty(ref report, value);
            }
        }
        /// <summary>
        /// Id is the "TID" navigation value used by DeletePossessionData; type is set to the Tack
        /// tool type in Initialize.
        /// </summary>
        int Id;
        int type;
        public DelegateCommand ReportCommand
        {
            // A new DelegateCommand is built each time the property is read, so its disabled state
            // is carried only by CanExecute.
            get
            {
                return new DelegateCommand(async () =>
                {
                    try
                    {
                        // The finally block enables commands again once the first popup push
                        // returns, before any popup callback runs.
                        CanExecute = false;
                        if (Report == AppResources.Report)
                        {
                            await PopupNavigation.Instance.PushAsync(new ReportPopup(async (ReportType x) =>
                            {
                                // A Sold report becomes an ownership transfer request to the
                                // entered name and email instead of a report.
                                if (x == ReportType.Sold)
                                {
                                    await PopupNavigation.Instance.PushAsync(new TransferOwnershipPopUp(async (Name, Email) =>
                                    {
                                        // The transfer popup is removed before the request so the
                                        // result alert appears alone.
                                        await PopupNavigation.Instance.PopAsync();
                                        IsBusy = true;
                                        LoadingText = AppResources.Pleasewait;
                                        // Reads the stored "UserID" twice, once for CreatedBy and
                                        // once for UserID; both are 0 when nothing is stored.
                                        var res = await webServiceManager.EmailForTransferOwnershipApi(new TransferOwnershipModel
                                        {
                                            CreatedBy = Preferences.Get("UserID",0),
                                            UserID = Preferences.Get("UserID", 0),
                                            Fname = Name,
                                            Email = Email,
                                            Deviceasset_idx = TackId,
                                            ToolType = GenericToolType.Tack
                                        });
                                        IsBusy = false;
                                        if (res.ErrorCode == 0)
                                        {
                                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.Tackownership, async () =>
                                            {
                                                // The leading "/" makes Prism rebuild the stack as
                                                // dashboard, navigation page and possessions list.
                                                await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/MyPossessionsPage");
                                            }), true);
                                        }
                                        else
                                        {
                                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, res.ErrorMessage), true);
                                        }

                                    }), true);
                                }
                                else
                                {
                                    IsBusy = true;
                                    LoadingText = AppResources.Pleasewait;
                                    // Builds a report for this single tack item, with the reporter
                                    // taken from preferences.
                                    var model = new ReportModel();
                                    model.ReportType = x;
                                    model.ToolType = GenericToolType.Tack;
                                    model.DeviceIDs = new List<int> { TackId };
                                    model.CreatedBy = Preferences.Get("UserID", 0);
                                    LoadingText = AppResources.GettingLocation;


                                    // Without a location result the report is abandoned quietly;
                                    // only the busy state is cleared.
                                    var location = await CommanHelper.GetLocationService();
                                    if (location == null)
                                    {
                                        IsBusy = false;
                                        return;
                                    }
                                    // The tuple's first item is the latitude and the second is the
                                    // longitude.
                                    model.Latitude = location?.Item1;
                                    model.Longitude = location?.Item2;
                                    
                                    LoadingText = AppResources.Reportingitem;
                                    // Unlike the pet flow, success here does not set the
                                    // "IsNewTackSave" preference before navigating.
                                    var res = await webServiceManager.TackReportApi(model);
                                    IsBusy = false;
                                    if (res.ErrorCode == 0)
                                    {

                                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.Tack_reported_successfully, async () =>
                                        {
                                            await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/MyPossessionsPage");
                                        }), true);
                                    }
                                    else
                                    {
                                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, res.ErrorMessage), true);
                                    }
                                }
                            }), true);
                        }
                        else
                        {
                            // The callback receives the label of the pressed button, and only the
                            // localized YesFound label continues.
                            await PopupNavigation.Instance.PushAsync(new VehicleConfirmPopup(AppResources.Alert, AppResources.Please_confirm_you_found_Tack, AppResources.YesFound, AppResources.Cancel, async (x) =>
                            {
                                await PopupNavigation.Instance.PopAsync();
                                if (x == AppResources.YesFound)
                                {
                                    IsBusy = true;
                                    LoadingText = AppResources.Pleasewait;
                                    // Marks this tack as found on the server using TackId and the
                                    // Tack tool type.
                                    WebServiceResult<bool> res = await webServiceManager.SaveToolFoundReport(TackId, (int)GenericToolType.Tack);
                                    IsBusy = false;
                                    if (res.ErrorCode == 0)
                                    {
                                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.Record_found_successfully, async () =>
                                        {
                                            await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/MyPossessionsPage");
                                        }), true);
                                    }
                                    else
                                    {
                                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, res.ErrorMessage), true);
                                    }
                                }
                            }), true);
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                    finally
                    {
                        // Runs once the first popup has been pushed or an exception has been
                        // swallowed; the popup callbacks finish later and do not touch CanExecute.
                        CanExecute = true;
                    }

                }, () =>
                {
                    return CanExecute;
                });
            }
        }
        public DelegateCommand<ImageSource> ImageCommand
        {
            get
            {
                // Passes the tapped image and a fixed tack title to ImagePage, which is pushed on
                // top of this page.
                return new DelegateCommand<ImageSource>(async (ImageSource x) =>
                {
                    try
                    {
                        CanExecute = false;
                        NavigationParameters navigation = new NavigationParameters();
                        navigation.Add("Image", x);
                        navigation.Add("Title", AppResources.TackImage);                       
                        await _navigationService.NavigateAsync("ImagePage", navigation);

                    }
                    catch (Exception ex)
                    {

                    }
                    finally
                    {
                        CanExecute = true;
                    }
                }, (ImageSource z) =>
                {
                    return CanExecute;
                });
            }
        }
        public DelegateCommand DeleteCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    try
                    {
                        // Delete is refused with a fixed alert while the tack is reported lost or
                        // stolen.
                        if (Report == AppResources.Report)
                        {

                            CanExecute = false;
                            await PopupNavigation.Instance.PushAsync(new NewConfirmPopup(AppResources.Confirmation, AppResources.wanttodelete,
                            async () =>
                            {
                                IsBusy = true;
                                LoadingText = AppResources.DeletingTack;
                                // Deletes by the navigation id and tack type after the user
                                // confirms the popup.
                                var res = await webServiceManager.DeletePossessionData(Id, (byte)type);
                                IsBusy = false;
                                if (res.ErrorCode == 0)
                                {
                                    var TotalToolUsed = Preferences.Get("Totl_Tool_Used", 0);
                                    // Lowers the stored usage counter by 2 on success, for example
                                    // from 3 to 1; there is no floor at zero.
                                    TotalToolUsed -= 2;
                                    Preferences.Set("Totl_Tool_Used", TotalToolUsed);
                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.TackIsdeleted, async () =>
                                    {
                                        await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/MyPossessionsPage");
                                    }), true);
                                }
                                else
                                {
                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, res.ErrorMessage), true);
                                }
                            }), true);
                        }

                        else
                        {
                            // This path leaves CanExecute unchanged, and the finally block sets it
                            // to true anyway.
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, "You can't delete because you have reported this item as lost or stolen"), true);
                        }

                    }
                    catch (Exception ex)
                    {

                    }
                    finally
                    {
                        CanExecute = true;

                    }
                }, () =>
                {

                    return CanExecute;
                });
            }
        }
        public DelegateCommand EditCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    try
                    {
                        // Sends the loaded record to AddTackPage under "obj"; it is null if
                        // nothing has loaded.
                        NavigationParameters parameters = new NavigationParameters();
                        parameters.Add("obj", Item);
                        await _navigationService.NavigateAsync("AddTackPage", parameters);

                    }
                    catch (Exception ex)
                    {

                    }
                    finally
                    {
                        // Re-enables commands even though this command never disables them.
                        CanExecute = true;

                    }
                }, () =>
                {

                    return CanExecute;
                });
            }
        }
        public DetailsTackPageViewModel(INavigationService navigationService)
           : base(navigationService)
        {
            _navigationService = navigationService;
            // The service manager is created here rather than injected.
            webServiceManager = new WebServiceManager();
        }

        /// <summary>
        /// As an async void override it is not awaited by Prism, so bindings update only when the
        /// load finishes.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {

            // An empty parameter set skips loading and leaves every property at its default.
            if (parameters.Count != 0)
            {
                // The "TID" entry must hold an int, because it is cast directly.
                Id = (int)parameters["TID"];

                type = (int)GenericToolType.Tack;
                IsBusy = true;
                var result = await webServiceManager.MyPossessionTackData(Id, (byte)type);
                IsBusy = false;
                if (result.ErrorCode == 0)
                {
                    Item = result.Data;
                    // Replaces the record's id with the requested one, so TackId and the edit page
                    // use the id the page was opened with.
                    Item.TackID = Id;
                    TackId = Item.TackID;

                    Make = Item.Maker;
                    Model = Item.Model;
                    Description = Item.Description;
                    IDNumber = Item.IDNumber;
                    UniqueID = Item.UniqueID;
                    TackType = Item.TackType;
                    TackImage = new ObservableCollection<PrisaNex.ViewModels.ImageModel>();
                    // Reads ImageList[0] unconditionally, so the record must contain at least one
                    // image or this indexing throws.
                    TackImage.Add(new PrisaNex.ViewModels.ImageModel
                    {
                        ImageSource= Item.ImageList[0].ImagePath
                    });
                    // Only an exact count of 2 adds the second image; with 3 images only the first
                    // is shown, and with 1 only the first.
                    if (Item.ImageList.Count ==2)
                    {
                        TackImage.Add(new PrisaNex.ViewModels.ImageModel
                        {
                            ImageSource = Item.ImageList[1].ImagePath
                        });
                    }
                   
                   
                    // The localized Lost and Stolen strings are compared with the server value;
                    // any other value, including null, yields the Report label.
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
