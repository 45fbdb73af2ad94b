/*
 * Shows the details of an item reported lost or stolen, and lets the viewer contact the owner,
 * share the details or a picture, or save a picture to the album. Initialize reads LostId, TypeId
 * and DeviceId from string navigation parameters and sets the page title and one visibility flag
 * from TypeId. It then starts GetHorseData for horses and pets, or GetTackData for personal, tack
 * and tool items. Both loaders are async void, so Initialize returns before the fields and images
 * arrive. The contact, picture and share commands read TypeId again to choose labels, share text
 * and file names.
 */
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.Helpers;
using rentaLix.Popup;
using rentaLix.ServiceConfiguration;
using static rentaLix.ServiceConfiguration.Constants;
using PrisaNex.AppResource;
using PrisaNex.Model;
using PrisaNex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace rentaLix.ViewModels
{
    /// <summary>
    /// The view model for the details page of a reported item. Its state comes from Initialize and
    /// the two loaders it starts.
    /// </summary>
    public class DodgyGearDetailsPageViewModel : ViewModelBase
    {
        #region Private Property
        INavigationService _navigationService;
        WebServiceManager webServiceManager;
        /// <summary>
        /// Created empty up front because the loaders only append to it. A second load would add
        /// its images after the first set.
        /// </summary>
        ObservableCollection<ImageModel> _Image = new ObservableCollection<ImageModel>();
        #endregion

        #region Constructor
        public DodgyGearDetailsPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            webServiceManager = new ServiceConfiguration.WebServiceManager();
        }
        #endregion

        #region Public Property
        public int LostId { get; private set; }
        public int TypeId { get; private set; }
        /// <summary>
        /// Set true only by GetTackData for tack items, and never reset to false.
        /// </summary>
        bool _isToolTackType;
        public bool isToolTackType
        {
            get { return _isToolTackType; }
            set { this.SetProperty(ref _isToolTackType, value); }
        }

        /// <summary>
        /// For a known TypeId, Initialize sets exactly one of IsTool, IsPersonal, IsTack and
        /// IsHorse. Horse and Pet share IsHorse.
        /// </summary>
        bool _IsTool;
        public bool IsTool
        {
            get { return _IsTool; }
            set { this.SetProperty(ref _IsTool, value); }
        }
        bool _IsPersonal;
        public bool IsPersonal
        {
            get { return _IsPersonal; }
            set { this.SetProperty(ref _IsPersonal, value); }
        }
        bool _IsTack;
        public bool IsTack
        {
            get { return _IsTack; }
            set { this.SetProperty(ref _IsTack, value); }
        }
        bool _IsHorse;
        public bool IsHorse
        {
            get { return _IsHorse; }
            set { this.SetProperty(ref _IsHorse, value); }
        }

        string _Type;
        public string Type
        {
            get { return _Type; }
            set { this.SetProperty(ref _Type, value); }
        }

        string _Maker;
        public string Maker
        {
            get { return _Maker; }
            set { this.SetProperty(ref _Maker, value); }
        }

        string _Model;
        public string Model
        {
            get { return _Model; }
            set { this.SetProperty(ref _Model, value); }
        }

        /// <summary>
        /// GetTackData fills this from the record's IDNumber, so for tools and personal items it
        /// holds the same value as IDNumber.
        /// </summary>
        string _SerialNumber;
        public string SerialNumber
        {
            get { return _SerialNumber; }
            set { this.SetProperty(ref _SerialNumber, value); }
        }

        string _IDNumber;
        public string IDNumber
        {
            get { return _IDNumber; }
            set { this.SetProperty(ref _IDNumber, value); }
        }
        string _Description;
        public string Description
        {
            get { return _Description; }
            set { this.SetProperty(ref _Description, value); }
        }
        string _Breed;
        public string Breed
        {
            get { return _Breed; }
            set { this.SetProperty(ref _Breed, value); }
        }
        string _Color;
        public string Color
        {
            get { return _Color; }
            set { this.SetProperty(ref _Color, value); }
        }
        string _EquineID;
        public string EquineID
        {
            get { return _EquineID; }
            set { this.SetProperty(ref _EquineID, value); }
        }

        Tuple<decimal, decimal> location;
        /// <summary>
        /// Sent as DeviceAssetsId when contacting the owner. LostId identifies the report itself.
        /// </summary>
        public int DeviceId { get; private set; }

        public ObservableCollection<ImageModel> Image
        {
            get { return _Image; }
            set { this.SetProperty(ref _Image, value); }
        }
        #endregion

        #region Initialize
        public override void Initialize(INavigationParameters parameters)
        {
            if (parameters.Count != 0)
            {
                // Each value is read as a string. A missing or non-string value becomes null,
                // which Convert.ToInt32 turns into 0; non-numeric text throws.
                LostId = Convert.ToInt32(parameters["LostId"] as string);
                TypeId = Convert.ToInt32(parameters["TypeId"] as string);
                DeviceId = Convert.ToInt32(parameters["DeviceId"] as string);
                // A TypeId outside the five known values sets no title or flag and loads nothing,
                // leaving every field empty.
                if (TypeId == (int)GenericToolType.Horse || TypeId == (int)GenericToolType.Pet)
                {
                    if (TypeId == (int)GenericToolType.Horse)
                    {
                        Title = AppResources.HorseDetails;
                    }
                    else
                    {
                        Title = AppResources.PetDetails;
                    }
                    IsHorse = true;
                    // Not awaited: the horse or pet data arrives after Initialize has returned.
                    GetHorseData();
                }
                else if (TypeId == (int)GenericToolType.Personal || TypeId == (int)GenericToolType.Tack || TypeId == (int)GenericToolType.Tool)
                {
                    if (TypeId == (int)GenericToolType.Personal)
                    {
                        Title = AppResources.PersonalDetails;
                        IsPersonal = true;
                    }
                    else if (TypeId == (int)GenericToolType.Tack)
                    {
                        Title = AppResources.TackDetails;
                        IsTack = true;
                    }
                    else
                    {
                        Title = AppResources.ToolDetails;
                        IsTool = true;
                    }
                    // Called after the flag is set, because GetTackData reads IsTack.
                    GetTackData();
                }
            }
        }
        #endregion

        #region Command
        /// <summary>
        /// Opens the image viewer with the tapped source and a fixed title. CanExecute is cleared
        /// while navigating.
        /// </summary>
        public DelegateCommand<ImageSource> ImageCommand => new DelegateCommand<ImageSource>(async (x) =>
        {
            try
            {
                CanExecute = false;
                NavigationParameters navigationParameters = new NavigationParameters()
                    {
                        { "Image", x },
                        { "Title", AppResources.DodgyImage }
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
        /// <summary>
        /// This command never clears CanExecute; the finally only sets it back to true once the
        /// popup has been pushed.
        /// </summary>
        public DelegateCommand ContactCommand => new DelegateCommand(async () =>
        {
            try
            {
                // The popup supplies name, mobile, notes, a location flag and an optional
                // location. The flag is not read here, and a null location sends null coordinates.
                await PopupNavigation.Instance.PushAsync(new ContactOwnerPopup(async (Name, Mobile, Nots, IsLocation, location) =>
                 {
                     await PopupNavigation.Instance.PopAsync();
                     IsBusy = true;
                     ContactOwnerModel contactModel = new ContactOwnerModel
                     {
                         CreatedBy = Preferences.Get("UserID", 0),
                         DeviceAssetsId = DeviceId,
                         ContactBy = Preferences.Get("UserID", 0),
                         Name = Name,
                         MobileNumber = Mobile,
                         Note = Nots,
                         Latitude = location?.Item1,
                         Longitude = location?.Item2
                     };
                     LoadingText = AppResources.Pleasewait;
                     // LostId ties the contact request to this specific report, not only to the
                     // device.
                     contactModel.LostID = LostId;
                     WebServiceResult<bool> Response = await webServiceManager.ContactOwnerApi(contactModel);
                     IsBusy = false;
                     if (Response.ErrorCode == 0)
                     {
                         string typeName;
                         // Builds the success text from TypeId. For example, Tack gives
                         // successfullynotifie + " " + Tack + ". " + numberprovided. Any id not
                         // listed falls to the Pet label.
                         if (TypeId == (int)GenericToolType.Tack)
                         {
                             typeName = AppResources.Tack;
                         }
                         else if (TypeId == (int)GenericToolType.Horse)
                         {
                             typeName = AppResources.Horses;
                         }
                         else if (TypeId == (int)GenericToolType.Tool)
                         {
                             typeName = AppResources.Tool;
                         }
                         else if (TypeId == (int)GenericToolType.Personal)
                         {
                             typeName = AppResources.Personal;
                         }
                         else
                         {
                             typeName = AppResources.Pet;
                         }
                         await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.successfullynotifie + " " + typeName + ". " + AppResources.numberprovided), true);
                     }
                     else
                     {
                         await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, Response.ErrorMessage), true);
                     }
                 }), true);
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
        /// The ImageSource argument is ignored. The album file name comes from the item's
        /// identifier, chosen by TypeId.
        /// </summary>
        public DelegateCommand<ImageSource> TakePictureCommand => new DelegateCommand<ImageSource>(async (x) =>
        {
            try
            {
                if (TypeId == (int)GenericToolType.Horse || TypeId == (int)GenericToolType.Pet)
                {
                    // EquineID is trimmed and stripped of spaces, so " AB 12 " becomes "AB12".
                    // Only null falls back to a new GUID, so an empty string is passed through as
                    // empty.
                    await CommanHelper.SavePictureInAlbum(EquineID != null ? EquineID.Trim().Replace(" ", "") : Guid.NewGuid().ToString());
                }
                else if (TypeId == (int)GenericToolType.Tack)
                {
                    // Tack uses the same rule with IDNumber. The ?. chain yields null only when
                    // IDNumber itself is null.
                    await CommanHelper.SavePictureInAlbum(IDNumber?.Trim().Replace(" ", "") != null ? IDNumber?.Trim().Replace(" ", "") : Guid.NewGuid().ToString());
                }
                else
                {
                    // Tools and personal items use SerialNumber, which GetTackData fills from
                    // IDNumber.
                    await CommanHelper.SavePictureInAlbum(SerialNumber?.Trim().Replace(" ", "") != null ? SerialNumber?.Trim().Replace(" ", "") : Guid.NewGuid().ToString());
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
        }, (z) =>
        {
            return CanExecute;
        });
        public DelegateCommand ShareCommand => new DelegateCommand(async () =>
        {
            try
            {
                CanExecute = false;
                // Offers two choices, Details or Picture, and the chosen label comes back as x.
                // The title prefix reuses the page Title set in Initialize.
                await PopupNavigation.Instance.PushAsync(new ConfirmAsync(AppResources.Share + " " + Title, new List<string> { AppResources.Details, AppResources.Picture }, async (x) =>
                {
                    // The field labels are fixed English text. Tools and personal items get the
                    // last format, which has no type line.
                    string shareText = string.Empty;
                    if (TypeId == (int)GenericToolType.Horse)
                    {
                        shareText = "Horse Type : " + Type + "\nBreed : " + Breed + "\nColur : " + Color + "\nEquine ID : " + EquineID + "\nDescription : " + Description;
                    }
                    else if (TypeId == (int)GenericToolType.Pet)
                    {
                        shareText = "Pet Type : " + Type + "\nBreed : " + Breed + "\nColur : " + Color + "\nEquine ID : " + EquineID + "\nDescription : " + Description;
                    }
                    else if (TypeId == (int)GenericToolType.Tack)
                    {
                        shareText = "Tack Type : " + Type + "\nMaker : " + Maker + "\nModel : " + Model + "\nID Number : " + IDNumber + "\nDescription : " + Description;
                    }
                    else
                    {
                        shareText = "Maker : " + Maker + "\nModel : " + Model + "\nSerial Number : " + SerialNumber + "\nDescription : " + Description;
                    }
                    if (x == AppResources.Details)
                    {
                        await Share.RequestAsync(new ShareTextRequest
                        {
                            Subject = Title,
                            Text = shareText
                        });
                    }
                    else if (await GetImagePath() is string path)
                    {
                        // Reached only when GetImagePath returned a non-null path. A failed
                        // download has already shown its own alert and shares nothing.
                        ShareFileRequest shareFileRequest = new ShareFileRequest
                        {
                            Title = Title,
                            File = new ShareFile(path)
                        };
                        await Share.RequestAsync(shareFileRequest);
                    }
                }), true);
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
        /// Downloads only the first image and passes the bytes to CommanHelper.SaveTempPicture
        /// under the name "Image", returning that path. An empty collection, or a source that is
        /// not a UriImageSource, makes the call throw. The catch then clears busy state, shows a
        /// generic failure alert and returns null.
        /// </summary>
        async Task<string> GetImagePath()
        {
            try
            {
                IsBusy = true;
                LoadingText = AppResources.Pleasewait;
                string fixedPath = CommanHelper.SaveTempPicture("Image", await CommanHelper.DownloadImage((Image[0].ImageSource as UriImageSource).Uri));
                IsBusy = false;
                return fixedPath;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
                IsBusy = false;
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong));
                return null;
            }
        }
        #endregion
        #region Get Command
        /// <summary>
        /// Loads a personal, tack or tool record by LostId and TypeId and appends its images to
        /// Image. It relies on the flag Initialize set just before the call. Being async void, it
        /// cannot be awaited.
        /// </summary>
        public async void GetTackData()
        {
            IsBusy = true;
            LoadingText = AppResources.Pleasewait;
            WebServiceResult<SaveTackModel> Response = await webServiceManager.GetTackDetails(LostId, TypeId);
            IsBusy = false;
            if (Response.ErrorCode == 0)
            {
                // Only tack items turn on isToolTackType, because Initialize set IsTack before
                // starting this load.
                if (IsTack)
                {
                    isToolTackType = true;
                }

                Type = Response.Data.TackType;
                Description = Response.Data.Description;
                Maker = Response.Data.Maker;
                Model = Response.Data.Model;
                IDNumber = Response.Data.IDNumber;
                // SerialNumber is given the same IDNumber value, since the record model used here
                // is read only through IDNumber.
                SerialNumber = Response.Data.IDNumber;
                foreach (var image in Response.Data.ImageList)
                {
                    Image.Add(new ImageModel { ImageSource = image.ImagePath });
                }
            }
            else
            {
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, Response.ErrorMessage), true);
            }
        }
        /// <summary>
        /// Loads a horse or pet record through the same model and the same EquineID field, then
        /// appends its images. On failure it shows the server's error message instead.
        /// </summary>
        public async void GetHorseData()
        {
            IsBusy = true;
            LoadingText = AppResources.Pleasewait;
            WebServiceResult<SaveHorseModel> Response = await webServiceManager.GetHorseDetails(LostId, TypeId);
            IsBusy = false;
            if (Response.ErrorCode == 0)
            {
                Type = Response.Data.HorseType;
                Description = Response.Data.Description;
                Breed = Response.Data.Breed;
                Color = Response.Data.Color;
                EquineID = Response.Data.EquineID;
                foreach (var image in Response.Data.HorseImageList)
                {
                    Image.Add(new ImageModel { ImageSource = image.ImagePath });
                }
            }
            else
            {
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, Response.ErrorMessage), true);
            }
        }
        #endregion
    }
}
