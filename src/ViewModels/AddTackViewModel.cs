/*
 * Drives the screen for creating or editing a tack record. It has two image slots, a tack-type
 * picker, required-field flags and a QR scan for the ID number. The constructor sets up two empty
 * image slots and starts loading tack types, from the web service when Constants.Internet is set
 * and from the local store otherwise. Initialize then fills the fields and slots either from an
 * existing SaveTackModel passed as "obj" (edit) or from captured images passed as "ImageDta"
 * (new). SaveCommand validates the fields and gathers the filled slots into Image. It then sends
 * one SaveTackModel to the service, or writes it locally with an index row, and returns to the
 * home page.
 */
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;
using static Xamarin.Essentials.Permissions;
using PrisaNex.AppResource;
using rentaLix.ServiceConfiguration;
using System.Threading.Tasks;
using PrisaNex.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using rentaLix.Helpers;
using Plugin.Media;
using Plugin.Media.Abstractions;
using PrisaNex.ViewModels;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.Views;
using PrisaNex.LocalDataHelper;


namespace rentaLix.ViewModels
{
    /// <summary>
    /// View model for the tack page. TackTypeCommand, BackCommand and SaveCommand clear the base
    /// CanExecute flag while running and restore it in finally. Every command reads that flag as
    /// its can-execute predicate.
    /// </summary>
    public class AddTackViewModel : ViewModelBase
    {
        INavigationService _navigationService;
        WebServiceManager webServiceManager;

        /// <summary>
        /// Local store used for tack types and saving whenever Constants.Internet is false.
        /// </summary>
        readonly LocalEnvironmentalHelper localEnvironmentalHelper;
        /// <summary>
        /// Uppercases only the first character and leaves the rest unchanged, so "saddle pad"
        /// becomes "Saddle pad". A one-character string is uppercased whole, so "a" becomes "A" and
        /// "" stays "". Null returns null.
        /// </summary>
        public string ToTitleCase(string str)
        {
            if (str != null)
            {
                if (str.Length > 1)
                {
                    return Char.ToUpper(str[0]) + str.Substring(1);
                }
                else
                {
                    return str.ToUpper();
                }

            }
            return null;
        }
        public AddTackViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            this._navigationService = navigationService;
            webServiceManager = new WebServiceManager();

            localEnvironmentalHelper = new PrisaNex.LocalDataHelper.LocalEnvironmentalHelper();
            // Slot 0 is the primary image and slot 1 the secondary. Their ImageIDs 0 and 1 match
            // the indexes the "ImageDta" branch of Initialize writes into.
            TackImage = new ObservableCollection<ImageModel>()
            {
                new ImageModel() { Icon = "ﻸ", IsEdit = false, IsImage=false ,ImageData=null,ImageID=0,ImageNumber=AppResources.PrimaryImage,IsRemove=false},
                new ImageModel() { Icon = "ﻸ", IsEdit = false, IsImage=false,ImageData=null,ImageID=1,ImageNumber=AppResources.SecondaryImage,IsRemove=false},
            };
            // Not awaited, so TackTypeList stays null until the load completes; the picker and the
            // save check read it later.
            GetTackTypeAsync();

        }
       

        private ObservableCollection<ImageModel> _TackImage;
        /// <summary>
        /// Bound list of image slots. Initialize either edits the two default slots in place or
        /// clears and rebuilds them from an existing record.
        /// </summary>
        public ObservableCollection<ImageModel> TackImage
        {
            get { return _TackImage; }
            set { SetProperty(ref _TackImage, value); }
        }

        //image
        private List<ImagePathList> _Image = new List<ImagePathList>();
        /// <summary>
        /// Filled by SaveCommand from the slots that carry an ImageSource, then copied into
        /// SaveTackModel.ImageList.
        /// </summary>
        public List<ImagePathList> Image
        {
            get
            {
                return _Image;
            }
            set
            {
                SetProperty(ref _Image, value);
            }
        }

        private ObservableCollection<ItemModel> _TackTypeList;
        public ObservableCollection<ItemModel> TackTypeList
        {
            get
            {
                return _TackTypeList;
            }
            set
            {
                SetProperty(ref _TackTypeList, value);
            }
        }
        /// <summary>
        /// Set only when editing an existing tack. ViewEditImageCommand writes the current field
        /// values back into it before opening the image editor.
        /// </summary>
        public SaveTackModel TackModel { get; set; }
        private string _TackType;
        public string TackType
        {
            get
            {
                // The error flag is refreshed on each read, not on set. A value of "  " sets
                // IsTackType to true, "Saddle" sets it to false, and null leaves the flag as it
                // was.
                if (_TackType != null)
                {
                    this.IsTackType = string.IsNullOrEmpty(_TackType.Trim()) ? true : false;
                }
                return _TackType;
            }
            set { SetProperty(ref _TackType, value); }
        }

        private bool _IsTackType;
        public bool IsTackType
        {
            get
            {
                return _IsTackType;
            }
            set { SetProperty(ref _IsTackType, value); }
        }

        private string _Description;
        public string Description
        {
            get
            {
                if (_Description != null)
                {
                    this.IsDescription = string.IsNullOrEmpty(_Description.Trim()) ? true : false;
                }
                // Readers, including SaveCommand, get the title-cased text, while the stored field
                // keeps what was typed.
                return ToTitleCase(_Description);
            }
            set { SetProperty(ref _Description, value); }
        }

        private bool _IsDescription;
        public bool IsDescription
        {
            get
            {
                return _IsDescription;
            }
            set { SetProperty(ref _IsDescription, value); }
        }

        private string _UniqueID;
        public string UniqueID
        {
            get
            {

                // Same read-time validation as TackType: a whitespace-only ID raises IsUniqueID,
                // and null leaves it unchanged.
                if (_UniqueID != null)
                {
                    this.IsUniqueID = string.IsNullOrEmpty(_UniqueID.Trim()) ? true : false;
                }
                return _UniqueID;

            }
            set { SetProperty(ref _UniqueID, value); }
        }
        private bool _IsUniqueID;
        public bool IsUniqueID
        {
            get
            {
                return _IsUniqueID;
            }
            set { SetProperty(ref _IsUniqueID, value); }
        }
        private string _Make;
        public string Make
        {
            get
            {
                // Make and Model are optional and not validated; they are only title-cased on
                // read.
                return ToTitleCase(_Make);
            }
            set
            {
                SetProperty(ref _Make, value);
            }
        }
        private string _Model;
        public string Model
        {
            get
            {
                return ToTitleCase(_Model);
            }
            set
            {
                SetProperty(ref _Model, value);
            }
        }


        /// <summary>
        /// Zero means a new tack. SaveCommand uses that to require a primary image and to decide
        /// whether to bump the stored tool count.
        /// </summary>
        public int TackID { get; private set; }
        private string _IDNumber;
        public string IDNumber
        {
            get
            {
                return _IDNumber;
            }
            set { SetProperty(ref _IDNumber, value); }
        }
        /// <summary>
        /// ID given to the empty second slot when an edited tack has one image. SaveCommand maps it
        /// back to 0 so the service receives that image as new.
        /// </summary>
        int RemoveImageID;
        /// <summary>
        /// True when the page was opened with freshly captured images. ViewEditImageCommand then
        /// just goes back instead of opening the editor.
        /// </summary>
        public bool IsTackCreated;
        /// <summary>
        /// Switched to the Update text when Initialize loads an existing tack.
        /// </summary>
        private string _ButtonText = AppResources.Save;
        public string ButtonText
        {
            get
            {
                return _ButtonText;
            }
            set { SetProperty(ref _ButtonText, value); }
        }

        public override void Initialize(INavigationParameters parameters)
        {
            if (parameters.Count > 0)
            {
                // An "obj" parameter means edit mode: fields, ID and images come from the existing
                // record, and IsTackCreated is cleared.
                if (parameters["obj"] != null)
                {
                    var objTack = parameters["obj"] as SaveTackModel;
                    TackModel = parameters["obj"] as SaveTackModel;
                    IsTackCreated = false;
                    TackType = objTack.TackType;
                    Description = objTack.Description;
                    Make = objTack.Maker;
                    IDNumber = objTack.IDNumber;
                    UniqueID = objTack.UniqueID;
                    Model = objTack.Model;
                    TackID = objTack.TackID;
                    ButtonText= AppResources.Update ;

                    TackImage.Clear();
                    // Expects ImageList to hold at least one entry. The slot shows ImagePath when
                    // it is non-empty and falls back to the stored ImageSource otherwise.
                    TackImage.Add(new ImageModel() { Icon = "ﻸ", IsEdit = true, IsImage = true, ImageData = objTack?.ImageList[0]?.ImageData, ImageID = objTack.ImageList[0].ImageID, ImageNumber = AppResources.PrimaryImage, IsRemove = false, ImageSource = !string.IsNullOrEmpty(objTack?.ImageList[0]?.ImagePath) ? objTack?.ImageList[0]?.ImagePath : objTack?.ImageList[0]?.ImageSource });
                    // The highest existing ImageID, used to give the empty second slot an ID that
                    // clashes with none of the record's images.
                    var id = objTack.ImageList.Select(a => a.ImageID).Max();
                    // With one stored image, the second slot is an empty placeholder. For example,
                    // a record whose only image has ImageID 17 gives the placeholder RemoveImageID
                    // 18.
                    if (objTack.ImageList?.Count == 1)
                    {
                        RemoveImageID = id + 1;
                        TackImage.Add(new ImageModel() { Icon = "ﻸ", IsEdit = false, IsImage = false, ImageData = null, ImageID = RemoveImageID, ImageNumber = "", IsRemove = false });
                    }
                    else
                    {
                        // With two or more stored images, only the first two are shown. The second
                        // gets IsRemove so it can be taken off.
                        TackImage.Add(new ImageModel() { Icon = "ﻸ", IsEdit = true, IsImage = true, ImageData = objTack?.ImageList[1]?.ImageData, ImageID = objTack.ImageList[1].ImageID, ImageNumber = "", IsRemove = true, ImageSource = !string.IsNullOrEmpty(objTack?.ImageList[1]?.ImagePath) ? objTack?.ImageList[1]?.ImagePath : objTack?.ImageList[1]?.ImageSource });
                    }

                
                }
                else
                {
                    // Without "obj", images captured on a previous page arrive as a list under
                    // "ImageDta"; this marks a new tack.
                    if (parameters["ImageDta"] != null)
                    {
                        var imageData = (List<ImagePathList>)parameters["ImageDta"];
                        this.IsTackCreated = true;
                        // Fills the default slots in place rather than rebuilding them, keeping
                        // ImageIDs 0 and 1 aligned with the slot indexes.
                        if (imageData[0] != null)
                        {
                            TackImage[0].IsImage = true;
                            TackImage[0].IsEdit = true;
                            TackImage[0].ImageData = imageData[0].ImageData;
                            TackImage[0].ImageSource = imageData[0].ImageSource;
                            TackImage[0].ImageID = 0;
                            TackImage[0].ImageNumber = AppResources.PrimaryImage;
                        }
                        // The secondary slot is filled only when exactly two entries came in and
                        // the second is non-null; only that slot is marked removable.
                        if (imageData.Count == 2 && imageData[1] != null)
                        {
                            TackImage[1].IsImage = true;
                            TackImage[1].IsEdit = true;
                            TackImage[1].ImageData = imageData[1].ImageData;
                            TackImage[1].ImageSource = imageData[1].ImageSource;
                            TackImage[1].ImageID = 1;
                            TackImage[1].ImageNumber = AppResources.SecondaryImage;
                            TackImage[1].IsRemove = true;
                        }
                    }
                }
            }
        }

        public async Task GetTackTypeAsync()
        {
            // Online, the list comes from the service by the Tack tool-type code. A non-zero
            // ErrorCode shows the service message and leaves the list unset.
            if (Constants.Internet)
            {
                IsBusy = true;
                this.LoadingText = AppResources.Pleasewait;
                var response = await webServiceManager.PetTypeList((int)Constants.GenericToolType.Tack);
                IsBusy = false;
                if (response.ErrorCode == 0)
                {
                    this.TackTypeList = response.Data;
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(PrisaNex.AppResource.AppResources.Alert, response.ErrorMessage));
                }
            }
            else
            {
                // Offline, types come from the local store. A null result keeps whatever list was
                // already there.
                var listModel = await localEnvironmentalHelper.Search_offline_GetPossessionsType((int)Constants.GenericToolType.Tack);
                if (listModel != null)
                {
                    this.TackTypeList = new ObservableCollection<ItemModel>(listModel);
                }

            }
        }
        /// <summary>
        /// Expression-bodied, so each read of the property builds a new DelegateCommand. The popup
        /// lists type texts, and its callback stores the chosen text in TackType.
        /// </summary>
        public DelegateCommand TackTypeCommand => new DelegateCommand(async () =>
        {
            try
            {
                CanExecute = false;
                await PopupNavigation.Instance.PushAsync(new ConfirmAsync(AppResources.TackType, TackTypeList.Select(x => x.Text).ToList(), (x) => { TackType = x; }));
            }
            catch (Exception e)
            {

            }
            finally
            {
                CanExecute = true;
            }
        }, () => { return CanExecute; });

        public DelegateCommand BackCommand => new DelegateCommand(async () =>
        {
            try
            {
                CanExecute = false;
                // Goes back without saving; entered values are not kept.
                await _navigationService.GoBackAsync();

            }
            catch (Exception e)
            {

            }
            finally
            {
                CanExecute = true;
            }
        }, () => { return CanExecute; });

        public DelegateCommand SaveCommand => new DelegateCommand(async () =>
        {
            try
            {
                CanExecute = false;

                // A new tack must have a primary image; edits skip this because their images
                // already exist.
                if (this.TackID == 0 && TackImage[0].ImageData == null)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, AppResources.AddPrimaryTack));
                    return;
                }

                if (TackTypeList?.Any(x => x.Text == TackType) != true) TackType = string.Empty; // a type not in the list is not chosen
                // The three checks raise every missing required flag at once, so all empty fields
                // show errors together rather than one at a time.
                if (string.IsNullOrEmpty(TackType))
                {
                    this.IsTackType = true;
                }
                if (string.IsNullOrEmpty(Description))
                {
                    this.IsDescription = true;
                }
                if (string.IsNullOrEmpty(UniqueID))
                {
                    this.IsUniqueID = true;

                }
           

                // Proceeds only when type, description and unique ID are all non-empty; otherwise
                // only the flags set above change.
                if (!string.IsNullOrEmpty(TackType) && !string.IsNullOrEmpty(Description) && !string.IsNullOrEmpty(UniqueID))
                {
                    this.IsBusy = true;
                    this.LoadingText = AppResources.Pleasewait;
                    // Only slots holding a displayed image are sent; the empty placeholder is
                    // skipped.
                    foreach (var itemImage in TackImage.Where(x => x.ImageSource != null))
                    {
                        // A new image put in the placeholder slot carries RemoveImageID. It is
                        // reset to 0 so it is sent with the same ID a new tack's primary image
                        // uses.
                        if (itemImage.ImageID == RemoveImageID)
                        {
                            itemImage.ImageID = 0;
                        }
                        itemImage.ImageSource = null;
                        this.Image.Add(new ImagePathList()
                        {
                            ImageID = itemImage.ImageID,
                            ImageData = itemImage.ImageData,
                            ImagePath = itemImage.ImagePath,
                            ImageSource = itemImage.ImageSource
                        });

                    }
                    // The check above guarantees TackType matches a list entry, so FirstOrDefault
                    // finds one here. PrimaryID is a fresh Guid on every save and also keys the
                    // offline index row.
                    var objTack = new SaveTackModel()
                    {
                        AppName = AppNames.PrisaNex,
                        RecordType = (int)Constants.GenericToolType.Tack,
                        Description = this.Description?.Trim(),
                        TackTypeID = Convert.ToInt32(TackTypeList.Where(x => x.Text == TackType).FirstOrDefault().Value),
                        Maker = this.Make,
                        Model = this.Model,
                        CreatedBy = Preferences.Get("UserID", 0),
                        IDNumber = this.IDNumber,
                        UniqueID = this.UniqueID,
                        TackID = this.TackID,
                        ImageList = Image.ToList(),
                        PrimaryID = Guid.NewGuid()
                    };
                    // Online saves go straight to the service; offline saves serialize the images
                    // and write to the local store.
                    if (Constants.Internet)
                    {
                        var response = await webServiceManager.SaveTack(objTack);
                        this.IsBusy = false;
                        if (response.ErrorCode == 0)
                        {
                            // Adds two to the stored "Totl_Tool_Used" count but writes it back
                            // only when TackID is 0. Updating an existing tack leaves the count
                            // unchanged.
                            int totl_tool_count = Preferences.Get("Totl_Tool_Used", 0);
                            totl_tool_count = totl_tool_count + 2;
                            if (this.TackID == 0) Preferences.Set("Totl_Tool_Used", totl_tool_count);
                            // The leading slash makes Prism navigate absolutely, so closing the
                            // alert replaces the stack with the dashboard and home page.
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(PrisaNex.AppResource.AppResources.Success, PrisaNex.AppResource.AppResources.Tackdetailsaresaved, async () => { await _navigationService.NavigateAsync($"/{nameof(DashBoardPage)}/NavigationPage/{nameof(HomePage)}"); }));
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(PrisaNex.AppResource.AppResources.Alert, response.ErrorMessage));
                        }
                    }
                    else
                    {
                        IsBusy = true;
                        // Image bytes are stored as JSON strings. The second is serialized only
                        // when a second image was collected, and null otherwise.
                        objTack.FirstImageStr = JsonConvert.SerializeObject(objTack.ImageList[0].ImageData);
                        objTack.SecondImageStr = objTack.ImageList.Count > 1 ? JsonConvert.SerializeObject(objTack.ImageList[1].ImageData) : null;
                        var result = await localEnvironmentalHelper.Add_Tack_InLocalDb(objTack);
                        IsBusy = false;
                        // The local helper reports success as 1; any other value shows the failure
                        // alert and writes no index row.
                        if (result == 1)
                        {
                            int totl_tool_count = Preferences.Get("Totl_Tool_Used", 0);
                            totl_tool_count = totl_tool_count + 2;
                            if (this.TackID == 0) Preferences.Set("Totl_Tool_Used", totl_tool_count);

                            // The index row records type, the same PrimaryID and the save time so
                            // the locally saved tack can be found later.
                            PrisaNex.Model.LocalDBIndexModel indexmodel = new PrisaNex.Model.LocalDBIndexModel();
                            indexmodel.Type = (int)Constants.GenericToolType.Tack;
                            indexmodel.TypeStr = "Tack";
                            indexmodel.PrimaryID = objTack.PrimaryID;                            
                            indexmodel.SavedDate = DateTime.Now;
                            await localEnvironmentalHelper.Add_Index_InLocalDb(indexmodel);
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(PrisaNex.AppResource.AppResources.Success, PrisaNex.AppResource.AppResources.Tackdetailsaresaved + " in Local db", async () => { await _navigationService.NavigateAsync($"/{nameof(DashBoardPage)}/NavigationPage/{nameof(HomePage)}"); }));
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(PrisaNex.AppResource.AppResources.Alert, "Failed to save"));
                        }
                    }

                }

            }
            catch (Exception e)
            {
                // Any exception clears the busy indicator and shows a generic failure alert;
                // finally then re-enables the commands.
                IsBusy = false;
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong));
            }
            finally
            {
                CanExecute = true;
            }
        }, () => { return CanExecute; });
        public DelegateCommand ScanCommand => new DelegateCommand(async () =>
        {

            try
            {
                // Without granted camera permission, shows an alert whose action opens the app
                // settings, and does not open the scanner.
                if ((await CommanHelper.CheckAndRequestPermissionAsync(new Camera())) != PermissionStatus.Granted)
                {
                   await PopupNavigation.Instance.PushAsync(new AlertPopUpNew(AppResources.Alert, AppResources.Please_provide_camera_permission, () => {
                        AppInfo.ShowSettingsUI();
                    }));
                    return;
                }
                var scannerPage = new ZXingScannerPage()
                {                   
                    Title = AppResources.Scan_QR_code
                };
                // Stops scanning first so one code yields one result, then closes the modal and
                // stores the text in IDNumber on the main thread, since both touch the UI.
                scannerPage.OnScanResult += (result) =>
                {
                    scannerPage.IsScanning = false;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        App.Current.MainPage.Navigation.PopModalAsync();
                        IDNumber = result.Text;
                    });
                };

                var toolbarCancelButton = new ToolbarItem
                {
                    Text = AppResources.Cancel

                };

                // Cancel stops the scanner and closes the modal without changing IDNumber.
                toolbarCancelButton.Clicked += (s, e) => {

                    scannerPage.IsScanning = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        App.Current.MainPage.Navigation.PopModalAsync();
                    });
                };


                // The scanner is wrapped in a NavigationPage so the cancel toolbar item has a bar
                // to appear in.
                var navPage = new NavigationPage(scannerPage);

                navPage.ToolbarItems.Add(toolbarCancelButton);
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(navPage);

            }
            catch (Exception e)
            {

            }


        }, () => { return CanExecute; });
        public DelegateCommand ViewEditImageCommand => new DelegateCommand(async () =>
        {
            try
            {
                // After a new tack's image capture, going back returns to the capture page.
                // Otherwise the existing record is edited through EditImagePage.
                if (this.IsTackCreated)
                {
                    await _navigationService.GoBackAsync();

                }
                else
                {
                    // Copies the current field values into TackModel so the image editor receives
                    // the edits made on this page, not the values first loaded.
                    this.TackModel.Description = this?.Description?.Trim();
                    this.TackModel.TackTypeID = Convert.ToInt32(TackTypeList.Where(x => x.Text == TackType).FirstOrDefault().Value);
                    this.TackModel.TackType = this.TackType;
                    this.TackModel.Maker = this.Make;
                    this.TackModel.Model = this.Model;
                    this.TackModel.IDNumber = this.IDNumber;
                    this.TackModel.UniqueID = this.UniqueID;
                    this.TackModel.TackID = this.TackID;

                    // EditImagePage receives the updated model under the "TackModel" key.
                    var param = new NavigationParameters
                    {
                        { "TackModel", TackModel } };
                    await _navigationService.NavigateAsync("EditImagePage", param);
                }

            }
            catch (Exception e)
            {

            }
            finally
            {
                CanExecute = true;
            }
        }, () => { return CanExecute; });





    }
}
