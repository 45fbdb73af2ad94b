/*
 * Backs a page that creates or edits a tool record. The page holds text fields, two image slots, a
 * barcode scan that fills the serial number, and a save step. Initialize fills the form either
 * from an existing record passed as "obj" or from freshly captured images passed as "ImageDta".
 * Reading Description or UniqueID also updates the matching validation flag. SaveCommand turns the
 * slots and fields into a SaveTackModel. It sends that model to the web service when
 * Constants.Internet is set; otherwise it stores the model and an index entry in the local
 * database.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PrisaNex.Model;
using PrisaNex.ViewModels;
using PrisaNex.LocalDataHelper;
using Xamarin.Forms;
using PrisaNex.AppResource;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.ServiceConfiguration;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using rentaLix.Helpers;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;

namespace rentaLix.ViewModels
{
    public class AddToolViewModel : ViewModelBase
    {
        /// <summary>
        /// Used only by the offline branch of SaveCommand, to write the record and its index entry.
        /// </summary>
        readonly LocalEnvironmentalHelper localEnvironmentalHelper;

        INavigationService _navigationService;
        WebServiceManager webServiceManager;

        /// <summary>
        /// Backing list for the two image slots shown on the page: index 0 is the primary image and
        /// index 1 the secondary one.
        /// </summary>
        private ObservableCollection<ImageModel> _TackImage;
        private string _Keyword;
        private string _Description;
        private bool _IsDescription;
        private string _UniqueID;
        private bool _IsUniqueID;
        /// <summary>
        /// Filled by SaveCommand from the slots that hold an image, then copied into the model's
        /// ImageList.
        /// </summary>
        private List<ImagePathList> _Image = new List<ImagePathList>();
        private string _Make;
        private string _Model;
        private string _SerialNo;
        /// <summary>
        /// Set in Initialize only when an existing record has exactly one image: it is the highest
        /// existing ImageID plus one and tags the empty placeholder slot. SaveCommand sends a slot
        /// with this ID as ID 0.
        /// </summary>
        private int RemoveImageID;
        private string _ButtonText = AppResources.Save;
        /// <summary>
        /// True when the page was opened with captured images ("ImageDta"), false when opened with
        /// an existing record ("obj"). ViewEditImageCommand uses it to choose between going back
        /// and opening the image editor.
        /// </summary>
        public bool IsToolCreated = false;
        /// <summary>
        /// Upper-cases only the first character and leaves the rest unchanged: "drill bit" becomes
        /// "Drill bit", "x" becomes "X", and null stays null.
        /// </summary>
        public string ToTitleCase(string str)
        {
            if (str == null)
                return null;

            if (str.Length > 1)
                return char.ToUpper(str[0]) + str.Substring(1);

            return str.ToUpper();
        }
        public AddToolViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            webServiceManager = new WebServiceManager();
            localEnvironmentalHelper = new LocalEnvironmentalHelper();
            // Starts with two empty slots with IDs 0 and 1, labelled primary and secondary.
            // Initialize may replace or fill them.
            TackImage = new ObservableCollection<ImageModel>
              {
                  new ImageModel { Icon = "ﻸ", IsEdit = false, IsImage = false, ImageData = null, ImageID = 0, ImageNumber = AppResources.PrimaryImage, IsRemove =false },
                  new ImageModel { Icon = "ﻸ", IsEdit = false, IsImage = false, ImageData =null, ImageID = 1, ImageNumber = AppResources.SecondaryImage, IsRemove = false}
              };
        }
        public ObservableCollection<ImageModel> TackImage
        {
            get => _TackImage;
            set => SetProperty(ref _TackImage, value);
        }
        public List<ImagePathList> Image
        {
            get => _Image;
            set => SetProperty(ref _Image, value);
        }
        /// <summary>
        /// The record received through "obj". ViewEditImageCommand writes the edited fields back
        /// into it before passing it on.
        /// </summary>
        public SaveTackModel toolModel { get; set; }
        public string Description
        {
            get {
                // The getter also sets IsDescription: true when the text is only whitespace, false
                // otherwise. A null value leaves the flag as it was. Every read, including the
                // ones in SaveCommand, refreshes the flag.
                if (_Description != null)
                {
                    IsDescription = string.IsNullOrEmpty(_Description.Trim()) ? true :false;
                }
                
                return ToTitleCase(_Description); 
            }
            set => SetProperty(ref _Description, value);
        }
        public bool IsDescription
        {
            get => _IsDescription;
            set => SetProperty(ref _IsDescription, value);
        }
        public string UniqueID
        {
            get
            {
                // Same flag rule as Description, but the value is returned without title casing.
                if (_UniqueID != null)
                {
                    IsUniqueID = string.IsNullOrEmpty(_UniqueID.Trim()) ? true : false;
                }
                return _UniqueID;
            }
            set => SetProperty(ref _UniqueID, value);
        }
        public bool IsUniqueID
        {
            get => _IsUniqueID;
            set => SetProperty(ref _IsUniqueID, value);
        }
        public string Make
        {
            get=> ToTitleCase( _Make);
            set => SetProperty(ref _Make, value);
        }
        public string Model
        {
            get=> ToTitleCase(_Model);
            set => SetProperty(ref _Model, value);
        }
        /// <summary>
        /// Zero marks a new record. SaveCommand demands a primary image and raises the usage
        /// counter only in that case.
        /// </summary>
        public int TackID { get; private set; }
        /// <summary>
        /// A value other than zero makes the button read Update instead of Save.
        /// </summary>
        public int RecordType { get; private set; }
        public string SerialNo
        {
            get => _SerialNo;
            set => SetProperty(ref _SerialNo, value);
        }
        public string ButtonText
        {
            get => _ButtonText;
            set => SetProperty(ref _ButtonText, value);
        }
        public override void Initialize(INavigationParameters parameters)
        {
            // The "obj" branch returns when done, so "ImageDta" is looked at only when no record
            // was passed.
            if (parameters.Count != 0)
            {
                if (parameters["obj"] != null)
                {
                    var tool = parameters["obj"] as SaveTackModel;

                    toolModel = parameters["obj"] as SaveTackModel;
                    IsToolCreated = false;
                    Description = tool.Description;
                    Make = tool.Maker;
                    SerialNo = tool.IDNumber;
                    UniqueID = tool.UniqueID;
                    Model = tool.Model;
                    TackID = tool.TackID;
                    RecordType = tool.RecordType.HasValue ? tool.RecordType.Value : 0;
                    ButtonText = RecordType != 0 ? AppResources.Update : AppResources.Save;
                    // Both slots are rebuilt from the record's ImageList. For display, ImageSource
                    // takes ImagePath when that is non-empty and the stored ImageSource otherwise.
                    TackImage.Clear();
                    TackImage.Add(new ImageModel
                    {
                        Icon = "ﻸ",
                        IsEdit = true,
                        IsImage = true,
                        ImageData = tool?.ImageList[0]?.ImageData,
                        ImagePath = tool?.ImageList[0]?.ImagePath,
                        ImageSource = !string.IsNullOrEmpty(tool?.ImageList[0]?.ImagePath) ? tool?.ImageList[0]?.ImagePath : tool?.ImageList[0]?.ImageSource,
                        ImageID = tool.ImageList[0].ImageID,
                        ImageNumber = AppResources.PrimaryImage,
                        IsRemove = false
                    });
                    // For example, with one stored image of ID 7, RemoveImageID becomes 8 and the
                    // second slot is an empty placeholder with ID 8. With two images, the second
                    // slot shows image [1] and can be removed.
                    int maxImageID = tool.ImageList.Select(a => a.ImageID).Max();

                    if (tool.ImageList?.Count==1)
                    {
                        RemoveImageID = maxImageID + 1;
                        TackImage.Add(new ImageModel { Icon = "ﻸ", IsEdit = false, IsImage = false, ImageData = null, ImageID =RemoveImageID, ImageNumber = "", IsRemove=false });

                    }
                    else
                    {
                        
                        TackImage.Add(new ImageModel
                        {
                            Icon = "ﻸ",
                            IsEdit = true,
                            IsImage = true,
                            ImageData = tool?.ImageList[1]?.ImageData,
                            ImagePath = tool?.ImageList[1]?.ImagePath,
                            ImageSource = !string.IsNullOrEmpty(tool?.ImageList[1]?.ImagePath) ? tool?.ImageList[1]?.ImagePath : tool?.ImageList[1]?.ImageSource,
                            ImageID = tool.ImageList[1].ImageID,
                            ImageNumber = "",
                            IsRemove = true

                        });

                    }
                    return;
                }
                if (parameters["ImageDta"] != null)
                {
                    // The captured images fill the existing slots in place, so the slots keep
                    // their constructor defaults wherever an entry is null.
                    var imageData = (List<ImagePathList>)parameters["ImageDta"];
                    IsToolCreated = true;

                    if (imageData[0] !=null)
                    {

                        TackImage[0].IsImage = true;
                        TackImage[0].IsEdit = true;
                        TackImage[0].ImageData = imageData[0].ImageData;
                        TackImage[0].ImageSource = imageData[0].ImageSource;
                        TackImage[0].ImageID = 0;
                        TackImage[0].ImageNumber = AppResources.PrimaryImage;
                    }


                    // The secondary slot is filled only when the list has exactly two entries.
                    // Only that slot is marked removable.
                    if (imageData.Count == 2 && imageData[1] !=null)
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
        /// <summary>
        /// Returns a new command on each read of the property. If camera permission is not granted,
        /// it shows an alert whose callback opens the app settings and then stops. Otherwise it
        /// shows the scanner modally.
        /// </summary>
        public DelegateCommand ScanCommand => new DelegateCommand(async () =>
        {
            try
            {
                if (await CommanHelper.CheckAndRequestPermissionAsync(new Permissions.Camera()) != PermissionStatus.Granted)
                {

                    await PopupNavigation.Instance.PushAsync(new  AlertPopUpNew(AppResources.Alert, AppResources.Please_provide_camera_permission, () =>
                    {
                        AppInfo.ShowSettingsUI();

                    }));
                    return;
                }

                var scannerPage = new ZXing.Net.Mobile.Forms.ZXingScannerPage()
                {
                    Title = AppResources.Scan_QR_code
                };
                // On a result it stops scanning first, then pops the modal page and writes the
                // scanned text into SerialNo on the main thread.
                scannerPage.OnScanResult += (result) =>
                {
                    scannerPage.IsScanning = false;

                    Device.BeginInvokeOnMainThread(() =>
                    {

                        Application.Current.MainPage.Navigation.PopModalAsync();

                        SerialNo = result.Text;

                    });
                };
                // Navigate to our scanner page
                var cancelItem = new  ToolbarItem() { Text = AppResources.Cancel };
                // Cancel stops scanning and pops the modal page without touching SerialNo.
                cancelItem.Clicked += (s, e) =>
                {

                    scannerPage.IsScanning = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        Application.Current.MainPage.Navigation.PopModalAsync();


                    });
                };
                // Wrapping the scanner in a NavigationPage provides the toolbar that holds the
                // cancel item.
                var navPage = new NavigationPage(scannerPage);
                navPage.ToolbarItems.Add(cancelItem);
                await Application.Current.MainPage.Navigation.PushModalAsync(navPage);

            }
            catch (Exception ex)
            {
            }
        }, () =>
        {
            return CanExecute;
        });

        public DelegateCommand BackCommand => new DelegateCommand(async () =>
        {
            try
            {
                // Disabling the command while navigating stops repeat taps. The finally block
                // turns it back on even if navigation throws.
                CanExecute = false;

                await _navigationService.GoBackAsync();

            }
            catch (Exception ex)
            {
            }
            finally
            {
                CanExecute = true;
            }
           
        }
        , () =>
        {
            return CanExecute;
        });
        public DelegateCommand SaveCommand => new DelegateCommand(async () =>
        {
            try
            {
                CanExecute = false;

                // A new record cannot be saved without primary image data. Returning here still
                // runs the finally block, which re-enables the command.
                if (TackID == 0 && TackImage[0].ImageData ==null)
                {
                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert,AppResources.AddPrimaryTack));
                    return;

                }
                // Both flags are set before the combined check, so both empty fields are marked at
                // once. The save continues only when both hold non-blank text.
                if (string.IsNullOrWhiteSpace(Description))
                {
                    IsDescription = true;
                }
                if (string.IsNullOrWhiteSpace(UniqueID))
                {
                    IsUniqueID = true;
                }
                if (!string.IsNullOrWhiteSpace(Description) && !string.IsNullOrWhiteSpace(UniqueID))
                {
                    IsBusy = true;
                    LoadingText = AppResources.Pleasewait;

                    // Only slots with an ImageSource are sent. ImageSource is cleared before
                    // copying, so each entry carries ImageID, ImageData and ImagePath. For
                    // example, a slot with ID 8 equal to RemoveImageID is sent with ID 0.
                    foreach (var item in TackImage.Where(x => x.ImageSource != null))
                    {
                        if (item.ImageID == RemoveImageID)
                        {
                            item.ImageID = 0;
                        }
                        item.ImageSource = null;
                        Image.Add(new ImagePathList { ImageID = item.ImageID, ImageData = item.ImageData, ImagePath =item.ImagePath, ImageSource = item.ImageSource });
                    }

                    // Make and Model pass through their title-casing getters and Description is
                    // trimmed. CreatedBy comes from the "UserID" preference, defaulting to 0. Each
                    // save gets a new PrimaryID.
                    var model = new SaveTackModel
                    {
                        AppName = AppNames.PrisaNex,
                        RecordType = (int)Constants.GenericToolType.Tool,
                        Description = Description?.Trim(),
                        TackTypeID = 20,
                        Maker = Make,
                        Model = Model,
                        CreatedBy = Xamarin.Essentials.Preferences.Get("UserID", 0),
                        IDNumber = SerialNo,
                        UniqueID = UniqueID,
                        TackID = TackID,
                        ImageList = Image.ToList(),
                        PrimaryID = Guid.NewGuid()
                    };
                    if (Constants.Internet)
                    {
                        var save = await webServiceManager.SaveTack(model);


                        // An ErrorCode of 0 means success; any other value shows the server's
                        // ErrorMessage.
                        if (save.ErrorCode == 0)
                        {
                            // The counter grows by 2 only for new records: for example 4 becomes 6
                            // when TackID is 0, and it stays 4 for an edit.
                            var toolUsed = Preferences.Get("Totl_Tool_Used", 0);
                            toolUsed = toolUsed + 2;
                            if (TackID == 0) Preferences.Set("Totl_Tool_Used", toolUsed);
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.Tool_details_have_been_saved, async () =>
                            {
                                // The leading slash gives an absolute Prism path, so the
                                // navigation stack is rebuilt from the dashboard.
                                await _navigationService.NavigateAsync($"/DashBoardPage/NavigationPage/HomePage");


                            }));

                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, save.ErrorMessage));
                        }
                    }
                    else
                    {
                        IsBusy = true;

                        // Offline records store the image bytes as JSON strings. The second string
                        // is null when there is only one image.
                        model.FirstImageStr = JsonConvert.SerializeObject(model.ImageList[0].ImageData);
                        model.SecondImageStr = model.ImageList.Count > 1 ? JsonConvert.SerializeObject(model.ImageList[1].ImageData) : null;
                        var saveResult = await localEnvironmentalHelper.Add_Tack_InLocalDb(model);
                        IsBusy = false;
                        // Only a result of 1 counts as a successful local insert.
                        if (saveResult == 1)
                        {
                            var toolUsed = Preferences.Get("Totl_Tool_Used", 0);
                            toolUsed = toolUsed + 2;
                            if (TackID == 0) Preferences.Set("Totl_Tool_Used", toolUsed);
                            // to Crate index to Local Db ////
                            var data = new LocalDBIndexModel
                            {
                                Type = LocalDBType.Tool,
                                TypeStr = "Tool",
                                PrimaryID = model.PrimaryID,
                                SavedDate = DateTime.Now
                            };
                            await localEnvironmentalHelper.Add_Index_InLocalDb(data);
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, $"{AppResources.Tool_details_have_been_saved } in Local db", async () =>
                            {
                                await _navigationService.NavigateAsync($"/DashBoardPage/NavigationPage/HomePage");


                            }));
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, "Failed to save"));
                        }
                    }
                }
               
            }
            catch (Exception ex)
            {
                // Any exception during validation, upload or local save ends here with a generic
                // failure alert. The finally block then resets the same state again.
                CanExecute = true;
                IsBusy = false;
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong));
            }
            finally
            {
                CanExecute = true;
                IsBusy = false;
            }
        },() =>
        {
            return CanExecute;
        });
        public DelegateCommand ViewEditImageCommand => new DelegateCommand( async () =>
        {
            try
            {
                // When the images were just captured, the editor is already the previous page, so
                // going back returns to it.
                if (IsToolCreated)
                {
                    await _navigationService.GoBackAsync();
                    return;
                }
                // Copies the current form values into the passed-in record so the image editor
                // receives them together with its images.
                toolModel.Description = Description?.Trim();
                toolModel.Maker = Make;
                toolModel.Model = Model;
                toolModel.IDNumber = SerialNo;
                toolModel.UniqueID = UniqueID;

                NavigationParameters keys = new NavigationParameters();
                keys.Add("ToolModel", toolModel);
                await _navigationService.NavigateAsync("EditImagePage", keys);
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Re-enables the command whether or not the navigation succeeded.
                CanExecute = true;
            }
        }
        , () =>
        {
            return CanExecute;
        });
    }
}
