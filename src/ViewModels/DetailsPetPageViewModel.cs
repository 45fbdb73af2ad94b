/*
 * Shows one pet possession and lets the user report it, mark it found, transfer ownership, delete
 * it, edit it or open one of its images. Initialize reads the record id from the "TID" navigation
 * parameter, loads the pet from the web service and copies its fields into bindable properties. It
 * also sets Report, which is both the button label and the switch that decides which flow
 * ReportCommand and DeleteCommand take. Every command shares the base class CanExecute flag. Each
 * command ends by showing an alert whose callback resets navigation to the possessions list.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.AppModel;
using Prism.Commands;
using PrisaNex.Model;
using PrisaNex.ViewModels;
using rentaLix.ServiceConfiguration;
using static rentaLix.ServiceConfiguration.Constants;
using rentaLix.Helpers;
using PrisaNex.AppResource;
using Xamarin.Essentials;
using rentaLix.GlobalPopUpAndLoading;
using Rg.Plugins.Popup.Services;
using rentaLix.Popup;
using Xamarin.Forms;

namespace rentaLix.ViewModels
{
    public class DetailsPetPageViewModel : ViewModelBase
    {
        private INavigationService _navigationService;
        /// <summary>
        /// Created in the constructor and used for every server call in this view model; each call
        /// returns a result whose ErrorCode 0 means success.
        /// </summary>
        WebServiceManager webServiceManager;
        private ObservableCollection<PrisaNex.ViewModels.ImageModel> _TackImage;
        /// <summary>
        /// Filled in Initialize with one cached UriImageSource per entry of the pet's
        /// HorseImageList; it stays null until a load succeeds.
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
        /// Set from the loaded record, which Initialize overwrites with the navigation id, so it
        /// equals Id after a successful load and stays 0 before one.
        /// </summary>
        public int HorseId { get; private set; }
        /// <summary>
        /// Raw record from the last successful load; EditCommand passes it unchanged to the edit
        /// page.
        /// </summary>
        public HorseListModel Item { get; private set; }

        string _HorseType;
        public string HorseType
        {
            get
            {
                return _HorseType;
            }
            set
            {
                SetProperty(ref _HorseType, value);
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
        string _UniquedDescription;
        /// <summary>
        /// Bound to the record's UniqueID field.
        /// </summary>
        public string UniquedDescription
        {
            get
            {
                return _UniquedDescription;
            }
            set
            {
                SetProperty(ref _UniquedDescription, value);
            }
        }
        string _Name;
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                SetProperty(ref _Name, value);
            }
        }
        string _Breed;
        public string Breed
        {
            get
            {
                return _Breed;
            }
            set
            {
                SetProperty(ref _Breed, value);
            }
        }
        string _Colour;
        public string Colour
        {
            get
            {
                return _Colour;
            }
            set
            {
                SetProperty(ref _Colour, value);
            }
        }
        string _EquineID;
        public string EquineID
        {
            get
            {
                return _EquineID;
            }
            set
            {
                SetProperty(ref _EquineID, value);
            }
        }
        string report;
        /// <summary>
        /// Holds either AppResources.Report or AppResources.Found, chosen in Initialize from the
        /// record's report state; commands compare against these localized strings to choose their
        /// flow, so any other value sends ReportCommand down the found branch.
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
        /// Id comes from the "TID" parameter and is the key sent to DeletePossessionData; both
        /// fields stay 0 until Initialize receives parameters.
        /// </summary>
        int Id;
        /// <summary>
        /// Always set to the Pet tool type in Initialize and cast to byte for the service calls.
        /// </summary>
        int type;
        public DelegateCommand ReportCommand
        {
            // The getter builds a new DelegateCommand on each access, so the command state lives
            // only in the shared CanExecute flag.
            get
            {
                return new DelegateCommand(async () =>
                {
                    try
                    {
                        // Disables commands while the popup opens; the finally block enables them
                        // again once the first push completes, before the user has answered the
                        // popup.
                        CanExecute = false;
                        // Items not reported as lost or stolen are offered a new report; items
                        // already reported go to the "found" confirmation instead.
                        if (Report == AppResources.Report)
                        {
                            await PopupNavigation.Instance.PushAsync(new ReportPopup(async (ReportType x) =>
                            {
                                // A Sold report does not call the report API; it asks for a new
                                // owner's name and email and sends an ownership transfer request
                                // instead.
                                if (x == ReportType.Sold)
                                {
                                    await PopupNavigation.Instance.PushAsync(new TransferOwnershipPopUp(async (Name, Email) =>
                                    {
                                        // Closes the transfer popup before the request, so the
                                        // result alert is not stacked on top of it.
                                        await PopupNavigation.Instance.PopAsync();
                                        IsBusy = true;
                                        LoadingText = AppResources.Pleasewait;
                                        // Both CreatedBy and UserID read the stored "UserID"
                                        // preference, which becomes 0 when nothing has been
                                        // stored.
                                        var res = await webServiceManager.EmailForTransferOwnershipApi(new TransferOwnershipModel
                                        {
                                            CreatedBy = Preferences.Get("UserID", 0),
                                            UserID = Preferences.Get("UserID", 0),
                                            Fname = Name,
                                            Email = Email,
                                            Deviceasset_idx = HorseId,
                                            ToolType = GenericToolType.Pet
                                        });
                                        IsBusy = false;
                                        if (res.ErrorCode == 0)
                                        {
                                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.Horseownership, async () =>
                                            {
                                                // The path starts with "/", so Prism replaces the
                                                // whole navigation stack with the dashboard,
                                                // navigation page and possessions list.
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
                                    // Other report types become a ReportModel for this single pet,
                                    // with the reporter taken from the "UserID" preference.
                                    var model = new ReportModel();
                                    model.ReportType = x;
                                    model.ToolType = GenericToolType.Pet;
                                    model.DeviceIDs = new List<int> { HorseId };
                                    model.CreatedBy = Preferences.Get("UserID", 0);
                                    LoadingText = AppResources.GettingLocation;


                                    // The report needs the device position; if the helper returns
                                    // null, the flow stops silently after clearing the busy state
                                    // and nothing is sent.
                                    var location = await CommanHelper.GetLocationService();
                                    if (location == null)
                                    {
                                        IsBusy = false;
                                        return;
                                    }
                                    // The location tuple carries the latitude first and the
                                    // longitude second.
                                    model.Latitude = location?.Item1;
                                    model.Longitude = location?.Item2;

                                    LoadingText = AppResources.Reportingitem;
                                    // The shared report endpoint is used, and ToolType Pet marks
                                    // the device as a pet.
                                    var res = await webServiceManager.TackReportApi(model);
                                    IsBusy = false;
                                    if (res.ErrorCode == 0)
                                    {
                                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.Pet_Reported_successfully, async () =>
                                        {
                                            // Stores a flag in preferences before leaving the
                                            // page; it is set only after a successful report.
                                            Preferences.Set("IsNewTackSave", true);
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
                            // The popup passes back the text of the button that was pressed, and
                            // the callback compares it against the localized YesFound label.
                            await PopupNavigation.Instance.PushAsync(new VehicleConfirmPopup(AppResources.Alert, AppResources.Please_confirm_you_have_found_your_Pet, AppResources.YesFound, AppResources.Cancel, async (x) =>
                            {
                                // Closes the confirmation first; choosing Cancel then does nothing
                                // more.
                                await PopupNavigation.Instance.PopAsync();
                                if (x == AppResources.YesFound)
                                {
                                    IsBusy = true;
                                    LoadingText = AppResources.Pleasewait;
                                    // Clears the lost or stolen state for this pet on the server.
                                    WebServiceResult<bool> res = await webServiceManager.SaveToolFoundReport(HorseId, (int)GenericToolType.Pet);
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
                        // swallowed, not after the popup callbacks, which run later.
                        CanExecute = true;
                    }

                }, () =>
                {
                    // Evaluated by Prism when it checks the command; changes to CanExecute only
                    // take effect if the base class raises them.
                    return CanExecute;
                });
            }
        }
        public DelegateCommand<ImageSource> ImageCommand
        {
            get
            {
                // Opens the tapped image full screen by pushing ImagePage on top of this page,
                // passing the image under "Image" and a fixed title under "Title".
                return new DelegateCommand<ImageSource>(async (ImageSource x) =>
                {
                    try
                    {
                        CanExecute = false;
                        NavigationParameters navigation = new NavigationParameters();
                        navigation.Add("Image", x);
                        navigation.Add("Title", AppResources.HorseImage);
                        await _navigationService.NavigateAsync("ImagePage", navigation);

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);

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
                        // Deletion is only offered while the item is not reported as lost or
                        // stolen; otherwise the user sees a fixed alert.
                        if (Report == AppResources.Report)
                        {

                            CanExecute = false;
                            // The delete request runs only when the user confirms the popup.
                            await PopupNavigation.Instance.PushAsync(new NewConfirmPopup(AppResources.Confirmation, AppResources.wanttodelete,
                            async () =>
                            {
                                IsBusy = true;
                                LoadingText = AppResources.DeletingHorse;
                                // Uses the navigation id and pet type, not HorseId, to identify
                                // the record.
                                var res = await webServiceManager.DeletePossessionData(Id, (byte)type);
                                IsBusy = false;
                                if (res.ErrorCode == 0)
                                {
                                    var TotalToolUsed = Preferences.Get("Totl_Tool_Used", 0);
                                    // A successful delete lowers the stored usage count by 2, for
                                    // example from 6 to 4; nothing stops it from going below zero.
                                    TotalToolUsed -= 2;
                                    Preferences.Set("Totl_Tool_Used", TotalToolUsed);
                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.Your_Pet_deleted_successfully, async () =>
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
                            // This path never disables CanExecute, but the finally block still
                            // sets it to true.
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
                        // Hands the loaded record to AddPetPage under "obj"; Item is null if no
                        // load has succeeded.
                        NavigationParameters parameters = new NavigationParameters();
                        parameters.Add("obj", Item);
                        await _navigationService.NavigateAsync("AddPetPage", parameters);

                    }
                    catch (Exception ex)
                    {

                    }
                    finally
                    {
                        // Sets the flag back to true even though this command never clears it.
                        CanExecute = true;

                    }
                }, () =>
                {

                    return CanExecute;
                });
            }
        }
        public DetailsPetPageViewModel(INavigationService navigationService)
           : base(navigationService)
        {
            _navigationService = navigationService;
            // Each view model creates its own service manager instead of receiving one from the
            // container.
            webServiceManager = new WebServiceManager();
        }

        /// <summary>
        /// Declared async void, so Prism does not await it; the bound properties fill in later
        /// through SetProperty change notifications.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {

            // With no parameters nothing loads, and every property keeps its default value.
            if (parameters.Count != 0)
            {
                // Casts the "TID" value directly to int, so the caller must pass an int under that
                // key.
                Id = (int)parameters["TID"];

                type = (int)GenericToolType.Pet;
                IsBusy = true;
                var result = await webServiceManager.MyPossessionHorseData(Id, (byte)type);
                IsBusy = false;
                if (result.ErrorCode == 0)
                {
                    Item = result.Data;
                    // Overwrites the id in the returned record with the requested id, so HorseId
                    // and later edits use the id the page was opened with.
                    Item.HorseDetailID = Id;
                    HorseType = Item.HorseType;
                    HorseId = Item.HorseDetailID;
                    Breed = Item.Breed;
                    Colour = Item.Color;
                    Description = Item.Description;
                    UniquedDescription = Item.UniqueID;
                    EquineID = Item.EquineID;
                    Name = Item.Name;
                    // Compares the server's report type with the localized Lost and Stolen
                    // strings, so the choice depends on the server returning text in the app's
                    // language.
                    if (Item.ReportType == AppResources.Lost || Item.ReportType == AppResources.Stolen)
                    {
                        Report = AppResources.Found;
                    }
                    else
                    {
                        Report = AppResources.Report;
                    }
                    // Rebuilds the collection on each load, so images from an earlier load are
                    // replaced rather than added to.
                    TackImage = new ObservableCollection<PrisaNex.ViewModels.ImageModel>();

                    // Each image path must be an absolute URI, because new Uri throws on relative
                    // or empty paths.
                    foreach (var item in Item.HorseImageList)
                    {
                        TackImage.Add(new PrisaNex.ViewModels.ImageModel()
                        {
                            ImageSource = new UriImageSource()
                            {
                                Uri = new Uri(item.ImagePath),
                                CachingEnabled = true
                            }
                        });
                    }

                }

            }

        }
    }
}
