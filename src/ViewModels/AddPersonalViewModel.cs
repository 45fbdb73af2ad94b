/*
 * The view model backs a form for one personal item: a description, a maker, a serial number, a
 * unique ID and up to two images. Initialize fills the form in one of two ways: from an existing
 * SaveTackModel passed as "obj", or from captured images passed as "ImageDta". The commands scan a
 * QR code into SerialNo, open the image editor or go back, and save. SaveCommand checks the
 * required fields and builds a SaveTackModel from the form and the TackImage slots. It then sends
 * the model to the web service when Constants.Internet is set, and otherwise stores it plus an
 * index entry in the local database.
 */
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.Helpers;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PrisaNex.AppResource;
using PrisaNex.LocalDataHelper;
using PrisaNex.Model;
using PrisaNex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;
using Permissions = Xamarin.Essentials.Permissions;
using PermissionStatus = Xamarin.Essentials.PermissionStatus;
using System;
using System.Collections.ObjectModel;
using rentaLix.ServiceConfiguration;

namespace rentaLix.ViewModels
{
    /// <summary>
    /// IsBusy, LoadingText and CanExecute are not declared in this class and come from
    /// ViewModelBase; every command here is gated by the shared CanExecute flag.
    /// </summary>
    public class AddPersonalViewModel : ViewModelBase
    {
        #region Private variables.        
        /// <summary>
        /// Used only on the offline save path, to store the record and then its index entry.
        /// </summary>
        private readonly LocalEnvironmentalHelper localEnvironmentalHelper;
        private INavigationService _navigationService;
        /// <summary>
        /// Collects the images handed to the save model; SaveCommand appends to it and then copies
        /// it into the model's ImageList.
        /// </summary>
        private List<ImagePathList> _Image = new List<ImagePathList>();
        /// <summary>
        /// Starts as Save; Initialize switches it to Update when an existing record has a nonzero
        /// RecordType.
        /// </summary>
        private string _ButtonText = AppResources.Save;
        /// <summary>
        /// Used only on the online save path.
        /// </summary>
        private WebServiceManager webServiceManager;
        #endregion

        #region Constructor
        public AddPersonalViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            _navigationService = navigationService;
            webServiceManager = new WebServiceManager();
            localEnvironmentalHelper = new LocalEnvironmentalHelper();
            // Two empty placeholder slots, primary with ImageID 0 and secondary with ImageID 1, so
            // the form always shows two image positions; Initialize either fills these in place or
            // rebuilds them.
            this.TackImage = new ObservableCollection<ImageModel>(
           new ImageModel[]
           {
                    new ImageModel() {
                     Icon="ﻸ",
                    IsEdit=false,
                    IsImage=false,
                    ImageData=null,
                    ImageID=0,
                    ImageNumber=AppResources.PrimaryImage,
                    IsRemove=false},
                    new ImageModel() {
                     Icon="ﻸ",
                    IsEdit=false,
                    IsImage=false,
                    ImageData=null,
                    ImageID=1,
                    ImageNumber=AppResources.SecondaryImage,
                    IsRemove=false}
           });
        }
        #endregion
        /// <summary>
        /// Index 0 is the primary image and index 1 the secondary; Initialize and SaveCommand index
        /// these positions directly, so the collection must hold at least two slots.
        /// </summary>
        public ObservableCollection<ImageModel> TackImage
        {
            get => _TackImage;
            set => SetProperty(ref _TackImage, value);
        }

        public List<ImagePathList> Image
        {
            get { return _Image; }
            set { SetProperty(ref _Image, value); }
        }
        /// <summary>
        /// Gets or sets tools model
        /// </summary>
        public SaveTackModel toolModel { get; set; }
        /// <summary>
        /// Gets or sets tools Description.
        /// </summary>
        public string Description
        {
            get
            {
                // Reading the property also refreshes IsDescription: it becomes true when the
                // stored text is empty or only whitespace, and a null value leaves the flag as it
                // was.
                if (_Description != null)
                {
                    IsDescription = string.IsNullOrEmpty(_Description.Trim()) ? true : false;
                   
                }
                // The view gets a title-cased copy while the backing field keeps what was typed,
                // e.g. stored "cordless drill" is shown as "Cordless drill".
                return ToTitleCase(_Description);
            }
            set { SetProperty(ref _Description, value); }
        }
        private ObservableCollection<ImageModel> _TackImage;
        private string _Keyword;
        private string _Description;
        private bool _IsMake;
        /// <summary>
        /// Set to true to mark the maker as missing, either by the Make getter or by SaveCommand.
        /// </summary>
        public bool IsMake
        {
            get { return _IsMake; }
            set { SetProperty(ref _IsMake, value); }
        }
        private bool _IsDescription;
        public bool IsDescription
        {
            get { return _IsDescription; }
            set { SetProperty(ref _IsDescription, value); }
        }
        private string _UniqueID;
        private bool _IsUniqueID;
        public string UniqueID
        {
            get
            {
                // Same flag refresh as Description, but the value is returned unchanged rather
                // than title-cased.
                if (_UniqueID != null)
                {
                    IsUniqueID = string.IsNullOrEmpty(_UniqueID.Trim()) ? true : false;
                }
                return _UniqueID;
            }
            set { SetProperty(ref _UniqueID, value); }
        }
        public bool IsUniqueID
        {
            get { return _IsUniqueID; }
            set { SetProperty(ref _IsUniqueID, value); }
        }
        private string _Make;
        public string Make
        {
            get
            {
                // Refreshes IsMake the same way; a null maker leaves the flag untouched and
                // returns null.
                if (_Make != null)
                {
                    IsMake = string.IsNullOrEmpty(_Make.Trim()) ? true : false;
                }
                return ToTitleCase(_Make);
            }
            set { SetProperty(ref _Make, value); }
        }
        /// <summary>
        /// Gets or sets tools Id.
        /// </summary>
        public int TackID { get; private set; }
        /// <summary>
        /// Taken from the source record, with 0 when that record had none; it only decides the
        /// button caption.
        /// </summary>
        public int RecordType { get; private set; }

        private string _SerialNo;
        /// <summary>
        /// ImageID given to the empty second slot when an edited record has only one image;
        /// SaveCommand turns it back into 0 if that slot is then filled.
        /// </summary>
        private int RemoveImageID;
        /// <summary>
        /// True when the page was reached with captured images, false when editing an existing
        /// record; ViewEditImageCommand uses it to choose between going back and opening
        /// EditImagePage.
        /// </summary>
        public bool IsPersonalCreated;
        /// <summary>
        /// Gets or sets tools serial number.
        /// </summary>
        public string SerialNo
        {
            get { return _SerialNo; }
            set { SetProperty(ref _SerialNo, value); }
        }
        /// <summary>
        /// Gets or sets Save button text.
        /// </summary>
        public string ButtonText
        {
            get { return _ButtonText; }
            set { SetProperty(ref _ButtonText, value); }
        }
        #region Override Methods
        /// <summary>
        /// Initialize of when app intialized.
        /// </summary>
        /// <param name="parameters">Parameters.</param>
        public override void Initialize(INavigationParameters parameters)
        {
            // "obj" is checked before "ImageDta"; with no parameters the constructor's two empty
            // slots stay as they are.
            if (parameters.Count != 0)
            {
                if (parameters["obj"] != null)
                {
                    var tool = parameters["obj"] as SaveTackModel;
                    // Kept so ViewEditImageCommand can write the edited fields back into the same
                    // instance before passing it on.
                    toolModel = parameters["obj"] as SaveTackModel;
                    IsPersonalCreated = false;
                    Description = tool.Description;
                    Make = tool.Maker;
                    SerialNo = tool.IDNumber;
                    UniqueID = tool.UniqueID;
                    TackID = tool.TackID;
                    RecordType = tool.RecordType.HasValue ? tool.RecordType.Value : 0;
                    // e.g. RecordType 2 gives Update, while a missing RecordType becomes 0 and
                    // gives Save.
                    ButtonText = RecordType != 0 ? AppResources.Update : AppResources.Save;
                    // Existing records replace the placeholders: the first stored image always
                    // fills the primary slot, which is editable but not removable.
                    TackImage.Clear();
                    TackImage.Add(new ImageModel()
                    {
                        Icon = "ﻸ",
                        IsEdit = true,
                        IsImage = true,
                        ImageData = tool?.ImageList[0]?.ImageData,
                        ImageSource = !string.IsNullOrEmpty(tool?.ImageList[0]?.ImagePath) ? (ImageSource)tool?.ImageList[0]?.ImagePath : tool?.ImageList[0]?.ImageSource,
                        ImageID = tool.ImageList[0].ImageID,
                        ImageNumber = AppResources.PrimaryImage,
                        IsRemove = false,
                    });
                    // Highest stored ImageID, e.g. a record with images {7} gives 7, so an empty
                    // second slot gets 8 and does not clash with an ID already in use.
                    var MaxImage = (from a in tool.ImageList select a.ImageID).Max();
                    // With one stored image the second slot is left empty; otherwise the second
                    // stored image fills it and is marked removable.
                    if (tool.ImageList?.Count == 1)
                    {
                        RemoveImageID = MaxImage + 1;
                        TackImage.Add(new ImageModel()
                        {
                            Icon = "ﻸ",
                            IsEdit = false,
                            IsImage = false,
                            ImageData = null,
                            ImageID = RemoveImageID,
                            ImageNumber = "",
                            IsRemove = false
                        });
                    }
                    else
                    {
                        TackImage.Add(new ImageModel()
                        {
                            Icon = "ﻸ",
                            IsEdit = true,
                            IsImage = true,
                            ImageData = tool?.ImageList[1]?.ImageData,
                            ImageSource = !string.IsNullOrEmpty(tool?.ImageList[1]?.ImagePath) ? (ImageSource)tool?.ImageList[1]?.ImagePath : tool?.ImageList[1]?.ImageSource,
                            ImageID = tool.ImageList[1].ImageID,
                            ImageNumber = "",
                            IsRemove = true,
                        });
                    }
                }
                else if (parameters["ImageDta"] != null)
                {
                    // Captured images fill the existing placeholder slots in place, keeping IDs 0
                    // and 1, rather than rebuilding the collection.
                    var ListVal = (List<ImagePathList>)parameters["ImageDta"];
                    IsPersonalCreated = true;
                    if (ListVal[0] != null)
                    {
                        TackImage[0].IsImage = true;
                        TackImage[0].IsEdit = true;
                        TackImage[0].ImageData = ListVal[0].ImageData;
                        TackImage[0].ImageSource = ListVal[0].ImageSource;
                        TackImage[0].ImageID = 0;
                        TackImage[0].ImageNumber = AppResources.PrimaryImage;
                    }
                    // The secondary slot is filled only when exactly two images were passed and
                    // the second is not null.
                    if (ListVal.Count == 2)
                    {
                        if (ListVal[1] != null)
                        {
                            TackImage[1].IsImage = true;
                            TackImage[1].IsEdit = true;
                            TackImage[1].ImageData = ListVal[1].ImageData;
                            TackImage[1].ImageSource = ListVal[1].ImageSource;
                            TackImage[1].ImageID = 1;
                            TackImage[1].ImageNumber = AppResources.SecondaryImage;
                            TackImage[1].IsRemove = true;
                        }

                    }
                }
            }
        }
        #endregion

        #region Public Command
        /// <summary>
        /// A new command is built on every read of the property. It asks for camera permission
        /// through CommanHelper, and if permission is refused it shows an alert whose action opens
        /// the app's settings page.
        /// </summary>
        public DelegateCommand ScanCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    try
                    {
                        var statusCamera = await CommanHelper.CheckAndRequestPermissionAsync(new Permissions.Camera());
                        if (statusCamera != PermissionStatus.Granted)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertPopUpNew(AppResources.Alert, AppResources.Please_provide_camera_permission, () => { AppInfo.ShowSettingsUI(); }));
                            return;
                        }
                        else
                        {
                            // The scanner is wrapped in a NavigationPage and pushed modally so the
                            // cancel toolbar item has a bar to appear in.
                            var scannerPage = new ZXingScannerPage()
                            {
                                Title = AppResources.Scan_QR_code
                            };
                            // On a result, scanning is stopped first; then, on the main thread,
                            // the modal page is closed and the decoded text is written to
                            // SerialNo, which updates the bound field.
                            scannerPage.OnScanResult += (result) =>
                            {
                                scannerPage.IsScanning = false;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Application.Current.MainPage.Navigation.PopModalAsync();
                                    SerialNo = result.Text;
                                });
                            };
                            // Cancel closes the scanner the same way but leaves SerialNo
                            // unchanged.
                            var cancelItem = new ToolbarItem { Text = AppResources.Cancel };
                            cancelItem.Clicked += (s, e) =>
                            {
                                scannerPage.IsScanning = false;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Application.Current.MainPage.Navigation.PopModalAsync();
                                });
                            };
                            var navPage = new NavigationPage(scannerPage);
                            navPage.ToolbarItems.Add(cancelItem);
                            await Application.Current.MainPage.Navigation.PushModalAsync(navPage);
                        }

                    }
                    catch (Exception)
                    {
                    }
                }, () =>
                {
                    // ScanCommand reads CanExecute but never changes it.
                    return CanExecute;
                });
            }
        }

        /// <summary>
        /// Gets back command.
        /// </summary>
        public DelegateCommand BackCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    try
                    {
                        // Disabled while navigating back; the finally block turns it on again even
                        // when navigation throws.
                        CanExecute = false;
                        await _navigationService.GoBackAsync();
                    }
                    catch (Exception)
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

        /// <summary>
        /// Gets Save command.
        /// </summary>
        public DelegateCommand SaveCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    try
                    {                        
                        CanExecute = false;
                        // A new record (TackID 0) needs primary image data before anything else is
                        // checked. Returning here still runs the finally block, which resets
                        // CanExecute and IsBusy.
                        if (TackID == 0 && TackImage[0].ImageData == null)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, AppResources.AddPrimaryTack, null, null));
                            return;
                        }
                        // Each empty required field raises its own flag so the view can mark it;
                        // the save goes ahead only when maker, description and unique ID are all
                        // non-empty.
                        if (string.IsNullOrEmpty(Make))
                        {
                            IsMake = true;
                        }
                        if (string.IsNullOrEmpty(Description))
                        {
                            IsDescription = true;
                        }
                        if (string.IsNullOrEmpty(UniqueID))
                        {
                            IsUniqueID = true;
                        }
                        if (!string.IsNullOrEmpty(Make) && !string.IsNullOrEmpty(Description) && !string.IsNullOrEmpty(UniqueID))
                        {
                            IsBusy = true;
                            LoadingText = AppResources.Pleasewait;
                            // Only slots holding an image are copied, in slot order, so the
                            // primary image comes first in ImageList. ImageSource is cleared on
                            // the slot before the copy, so the entry passed on carries ImageID,
                            // ImageData and ImagePath.
                            foreach (var data in TackImage.Where(x => x.ImageSource != null))
                            {
                                // e.g. a record stored with image 7 gave the empty slot ID 8; if
                                // the user then filled that slot, the image is sent with ID 0.
                                if (data.ImageID == RemoveImageID)
                                {
                                    data.ImageID = 0;
                                }
                                data.ImageSource = null;
                                Image.Add(new ImagePathList() { ImageID = data.ImageID, ImageData = data.ImageData, ImagePath = data.ImagePath, ImageSource = data.ImageSource });
                            }
                            // RecordType is always Personal whatever was loaded, CreatedBy comes
                            // from the "UserID" preference (0 when unset), and each save gets a
                            // fresh PrimaryID.
                            var model = new SaveTackModel
                            {
                                AppName = AppNames.PrisaNex,
                                RecordType = (int)Constants.GenericToolType.Personal,
                                Description = Description?.Trim(),
                                Maker = Make,
                                CreatedBy = Preferences.Get("UserID", 0),
                                IDNumber = SerialNo,
                                UniqueID = UniqueID,
                                TackID = TackID,
                                ImageList = Image.ToList(),
                                PrimaryID = Guid.NewGuid()
                            };
                            if (Constants.Internet)
                            {
                                var result = await webServiceManager.SaveTack(model);
                                // An ErrorCode of 0 is treated as success; any other code shows
                                // the service's own ErrorMessage.
                                if (result.ErrorCode == 0)
                                {
                                    // The "Totl_Tool_Used" counter grows by 2 only for new
                                    // records, e.g. 4 becomes 6; updates leave it alone.
                                    var ImageCount = Preferences.Get("Totl_Tool_Used", 0);
                                    ImageCount += 2;
                                    if (TackID == 0) Preferences.Set("Totl_Tool_Used", ImageCount);
                                   await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.Personal_details_have_been_saved, async () => {
                                       // The absolute route replaces the navigation stack, so the
                                       // user lands on the home page rather than returning to this
                                       // form.
                                       await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/HomePage");
                                   }));
                                }
                                else
                                {
                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, result.ErrorMessage, null, null));
                                }
                            }
                            else
                            {
                                IsBusy = true;
                                // Offline, the image bytes are serialized to JSON strings so the
                                // local store can hold them; SecondImageStr stays null when only
                                // one image was collected.
                                model.FirstImageStr = JsonConvert.SerializeObject(model.ImageList[0].ImageData);
                                model.SecondImageStr = model.ImageList.Count > 1 ? JsonConvert.SerializeObject(model.ImageList[1].ImageData) : null;
                                var result = await localEnvironmentalHelper.Add_Tack_InLocalDb(model);
                                IsBusy = false;
                                // The local helper's result is checked for 1; any other value is
                                // reported as a failed save.
                                if (result == 1)
                                {
                                    var ImageCount = Preferences.Get("Totl_Tool_Used", 0);
                                    ImageCount += 2;
                                    if (TackID == 0) Preferences.Set("Totl_Tool_Used", ImageCount);
                                    // The index entry links the stored record by PrimaryID,
                                    // together with its type and save time.
                                    var indexModel = new LocalDBIndexModel()
                                    {
                                        Type = (int)Constants.GenericToolType.Personal,
                                        TypeStr = "Personal",
                                        PrimaryID = model.PrimaryID,
                                        SavedDate = DateTime.Now
                                    };
                                     await localEnvironmentalHelper.Add_Index_InLocalDb(indexModel);
                                    // Same counter rule and navigation as the online path; the
                                    // message only adds a note that the record went to the local
                                    // database.
                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.Personal_details_have_been_saved + " in Local db", async () =>
                                    {
                                        await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/HomePage");
                                    }));
                                   
                                }
                                else
                                {
                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, "Failed to save", null, null));
                                }
                            }
                        }

                    }
                    catch (Exception)
                    {
                        // Any exception during checks or saving ends in a generic failure popup;
                        // the finally block then turns the command back on and clears the busy
                        // state.
                        IsBusy = false;
                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong));
                    }
                    finally
                    {
                        CanExecute = true;
                        IsBusy = false;

                    }
                }, () =>
                {
                    return CanExecute;
                });
            }
        }
        /// <summary>
        /// When the images came from capture, going back returns to the page that supplied them.
        /// Otherwise the current field values are copied into toolModel and passed as
        /// "PersonalModel" to EditImagePage.
        /// </summary>
        public DelegateCommand ViewEditImageCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    try
                    {
                        if (IsPersonalCreated)
                        {
                            await _navigationService.GoBackAsync();
                            return;
                        }
                        toolModel.Description = Description?.Trim();
                        toolModel.Maker = Make;
                        toolModel.IDNumber = SerialNo;
                        toolModel.UniqueID = UniqueID;
                        NavigationParameters navigationparams = new NavigationParameters();
                        navigationparams.Add("PersonalModel", toolModel);
                        await _navigationService.NavigateAsync("EditImagePage", navigationparams);
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Turned back on here, although this command never turns CanExecute off
                        // itself.
                        CanExecute = true;
                    }
                }, () =>
                {
                    return CanExecute;
                });
            }
        }
        #endregion
        /// <summary>
        /// Only the first character is upper-cased and the rest is kept as is, e.g. "bosch drill"
        /// gives "Bosch drill". A one-character string is upper-cased whole, and an empty string
        /// comes back empty.
        /// </summary>
        public string ToTitleCase(string str)
        {
            if (str == null)
                return null;

            if (str.Length > 1)
                return char.ToUpper(str[0]) + str.Substring(1);

            return str.ToUpper();
        }
    }
}
