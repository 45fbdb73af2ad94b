/*
 * Backs a screen where the user enters or edits a pet record (type, description, unique ID,
 * colour, breed, equine ID, name and two image slots) and saves it either to the web service or,
 * when there is no connection, to the local database. The constructor starts loading the
 * selectable pet types. Initialize then fills the fields either from an existing record or from
 * images passed back by the image-editing screen. The text getters set the Is* validation flags as
 * a side effect of being read. SaveCommand rechecks those fields, builds a SaveHorseModel and
 * reports success or failure through popups. All commands share the inherited CanExecute flag to
 * block repeated taps.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.ServiceConfiguration;
using PrisaNex.AppResource;
using PrisaNex.Model;
using PrisaNex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using PrisaNex.LocalDataHelper;
using System.ComponentModel;
using Rg.Plugins.Popup.Services;

namespace rentaLix.ViewModels
{
    public class AddPetViewModel : ViewModelBase
    {
        #region Private Variables 
        /// <summary>
        /// Used for the offline branches: reading pet types and writing the pet plus its index
        /// entry to the local database.
        /// </summary>
        private readonly LocalEnvironmentalHelper localEnvironmentalHelper;
        INavigationService _navigationService;
        WebServiceManager webServiceManager;
        string _PetType;
        private bool _IsPetType;
        string _Description;
        private bool _IsDescription;
        string _UniqueDescription;
        private bool _IsUniqueDescription;
        string _Colour;
        string _Breed;
        string _EquineID;
        private string _Name;
        /// <summary>
        /// Options for the pet-type picker; SaveCommand and ViewEditImageCommand map the chosen
        /// Text back to its Value to get the type ID.
        /// </summary>
        ObservableCollection<ItemModel> _PetTypeList;
        /// <summary>
        /// Always starts with two slots, IDs 0 and 1, which Initialize fills in place by index.
        /// </summary>
        private ObservableCollection<ImagePathList> _ImageDta;
        #endregion

        #region Public Variables 
        /// <summary>
        ///  on horse created from edit image screen
        /// </summary>
        public bool IsPetCreated = false;

        /// <summary>
        /// Upper-cases only the first character and leaves the rest unchanged, so "bay mare"
        /// becomes "Bay mare" and "x" becomes "X"; null passes through and an empty string stays
        /// empty.
        /// </summary>
        public string ToTitleCase(string str)
        {
            if (str == null)
                return null;
            if (str.Length > 1)
                return char.ToUpper(str[0]) + str.Substring(1);

            return str.ToUpper();
        }
        #endregion

        public AddPetViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            _navigationService = navigationService;
            webServiceManager = new WebServiceManager();
            localEnvironmentalHelper = new LocalEnvironmentalHelper();
            // Two empty slots so that Initialize and the save model can always index [0] and [1].
            ImageDta = new ObservableCollection<ImagePathList> { new ImagePathList { ImageData = null, ImageSource = "", ImageID = 0 }, new ImagePathList { ImageData = null, ImageSource = "", ImageID = 1 } };
            // Not awaited, so PetTypeList can still be null while Initialize runs and until the
            // load completes.
            GetPetTypeAsync();
        }

        #region-----saveHorse details-------


        HorseListModel item;
        public HorseListModel Item
        {
            get { return item; }
            private set
            {
                item = value;
            }
        }

        /// <summary>
        /// Same object as Item when editing. ViewEditImageCommand writes the current field values
        /// into it before handing it to the image screen.
        /// </summary>
        public HorseListModel PetModel { get; set; }

        public string PetType
        {
            get
            {
                // The flag is only updated when the value is read (for example by a binding after
                // a set). A null value leaves the flag as it was; whitespace such as "  " sets it
                // to true and any visible text clears it.
                if (_PetType != null)
                {
                    IsPetType = string.IsNullOrEmpty(_PetType.Trim());
                }
                return _PetType;
            }
            set
            {

                SetProperty(ref _PetType, value);
            }
        }

        public bool IsPetType
        {
            get { return _IsPetType; }
            set
            {
                SetProperty(ref _IsPetType, value);
            }
        }

        public string Description
        {
            get
            {
                if (_Description != null)
                {
                    IsDescription = string.IsNullOrEmpty(_Description.Trim());

                }
                // Returned title-cased, so SaveCommand and ViewEditImageCommand store "Grey" even
                // when "grey" was typed.
                return ToTitleCase(_Description); ;
            }
            set
            {

                SetProperty(ref _Description, value);
            }
        }

        public bool IsDescription
        {
            get { return _IsDescription; }
            set
            {
                SetProperty(ref _IsDescription, value);
            }
        }

        public string UniqueDescription
        {
            get
            {
                if (_UniqueDescription != null)
                {
                    // Same read-time validation as PetType: blank or whitespace-only text raises
                    // the flag and real text clears it.
                    IsUniqueDescription = string.IsNullOrEmpty(_UniqueDescription.Trim());
                }
                return ToTitleCase(_UniqueDescription);
            }
            set
            {
                SetProperty(ref _UniqueDescription, value);
            }
        }

        public bool IsUniqueDescription
        {
            get { return _IsUniqueDescription; }
            set
            {
                SetProperty(ref _IsUniqueDescription, value);
            }
        }

        public string Colour
        {
            get { return ToTitleCase(_Colour); }
            set
            {

                SetProperty(ref _Colour, value);
            }
        }

        public string Breed
        {
            get { return ToTitleCase(_Breed); }
            set
            {
                SetProperty(ref _Breed, value);
            }
        }

        public string EquineID
        {
            get { return _EquineID; }
            set
            {
                SetProperty(ref _EquineID, value);
            }
        }

        public string Name
        {
            get { return ToTitleCase(_Name); }
            set
            {
                SetProperty(ref _Name, value);
            }
        }

        /// <summary>
        /// Zero means a new record, and any other value updates an existing one. It drives the
        /// button text, the success message and the tool-usage counter.
        /// </summary>
        public int PetDetailID { get; private set; }
        /// <summary>
        /// Taken from the "NewId" navigation parameter when an existing record is opened.
        /// </summary>
        public List<int> RemoveIdList { get; private set; }

        public ObservableCollection<ItemModel> PetTypeList
        {
            get { return _PetTypeList; }
            set
            {
                SetProperty(ref _PetTypeList, value);
            }
        }

        public string ButtonText
        {
            get { return _ButtonText; }
            set
            {
                SetProperty(ref _ButtonText, value);
            }
        }

        /// <summary>
        /// Online, it asks the web service for the Pet type list and shows the service's error
        /// message in a popup when ErrorCode is not zero. Offline, it reads the cached types from
        /// the local database and leaves the list untouched when nothing comes back.
        /// </summary>
        public async Task GetPetTypeAsync()
        {
            if (Constants.Internet)
            {
                // The busy indicator is cleared straight after the call, before the result is
                // inspected.
                IsBusy = true;
                LoadingText = AppResources.Pleasewait;
                WebServiceResult<ObservableCollection<ItemModel>> result = await webServiceManager.PetTypeList((int)Constants.GenericToolType.Pet);
                IsBusy = false;
                if (result.ErrorCode == 0)
                {
                    PetTypeList = result.Data;
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up((AppResources.Alert), (result.ErrorMessage), null, null), true);
                }
            }
            else
            {
                var petRes = await localEnvironmentalHelper.Search_offline_GetPossessionsType((int)Constants.GenericToolType.Pet);
                if (petRes != null)
                    PetTypeList = new ObservableCollection<ItemModel>(petRes);
            }
        }

        public ObservableCollection<ImagePathList> ImageDta { get { return _ImageDta; } set { SetProperty(ref _ImageDta, value); } }
        #endregion

        #region-------Ovveride Methods-------
        /// <summary>
        /// Handles two entry routes. "obj" carries an existing record to edit. Otherwise "ImageDta"
        /// carries up to two images picked on the image screen for a new pet.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            if (parameters.Count != 0)
            {
                if (parameters["obj"] != null)
                {
                    // Both properties point to the same object; PetModel is the one later updated
                    // and passed on to the image screen.
                    Item = parameters["obj"] as HorseListModel;
                    PetModel = parameters["obj"] as HorseListModel;
                    IsPetCreated = false;
                    if (Item != null)
                    {
                        PetType = Item.HorseType;
                        Breed = Item.Breed;
                        Colour = Item.Color;
                        Description = Item.Description;
                        UniqueDescription = Item.UniqueID;
                        EquineID = Item.EquineID;
                        PetDetailID = Item.HorseDetailID;
                        // Example: HorseDetailID 0 shows Save, and 42 shows Update.
                        ButtonText = PetDetailID == 0 ? AppResources.Save : AppResources.Update;
                        Name = Item.Name;
                        int i = 0;
                        // Copies the record's images over the constructor's placeholder slots in
                        // order, first into slot 0, then slot 1.
                        foreach (var s in Item.HorseImageList)
                        {
                            ImageDta[i] = s;
                            i++;
                        }
                    }
                    RemoveIdList = parameters["NewId"] as List<int>;
                }
                else if (parameters["ImageDta"] != null)
                {
                    var data = (List<ImagePathList>)parameters["ImageDta"];
                    // A fresh empty model marks this as a new pet; PetDetailID stays 0, so saving
                    // creates a record.
                    Item = new HorseListModel();
                    IsPetCreated = true;

                    try
                    {
                        // Fields are copied into the existing slot objects rather than replacing
                        // them, and the IDs are reset to 0 and 1 to match their positions.
                        if (data[0] != null)
                        {
                            ImageDta[0].ImageID = 0;
                            ImageDta[0].ImageData = data[0].ImageData;
                            ImageDta[0].ImageSource = data[0].ImageSource;
                        }
                        // The second slot is filled only when exactly two images were passed; with
                        // one image, slot 1 keeps its empty placeholder.
                        if (data.Count == 2 && data[1] != null)
                        {
                            ImageDta[1].ImageID = 1;
                            ImageDta[1].ImageData = data[1].ImageData;
                            ImageDta[1].ImageSource = data[1].ImageSource;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

            }

        }
        #endregion

        #region-----Save Command------

        string _ButtonText = AppResources.Save;
        /// <summary>
        /// Opens a list popup with the type names; the callback stores the chosen name in PetType,
        /// which SaveCommand later maps back to an ID.
        /// </summary>
        public DelegateCommand TackTypeCommand
        {
            get
            {
                // Each read of the property builds a new command whose can-execute check reads the
                // shared CanExecute flag.
                return new DelegateCommand(
              async () =>
              {
                  try
                  {
                      CanExecute = false;
                      await PopupNavigation.Instance.PushAsync(new ConfirmAsync((AppResources.PetType), (PetTypeList.Select(x => x.Text).ToList()), (x) => { PetType = x; }), true);
                  }
                  catch (Exception)
                  {
                  }
                  finally
                  {
                      CanExecute = true;
                  }
              }, () => { return CanExecute; });
            }

        }
        public DelegateCommand BackCommand
        {
            get
            {
                return new DelegateCommand(
              async () =>
              {
                  try
                  {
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
              }, () => { return CanExecute; });
            }

        }
        /// <summary>
        /// Validates the three required fields, builds the save model and saves online or offline.
        /// On success it shows a popup whose action resets navigation to the home page.
        /// </summary>
        public DelegateCommand SaveCommand
        {
            get
            {
                return new DelegateCommand(
              async () =>
              {
                  try
                  {
                      CanExecute = false;
                      if (PetTypeList?.Any(x => x.Text == PetType) != true) PetType = string.Empty; // a type not in the list is not chosen
                      // The flags are raised here as well as in the getters, so an untouched field
                      // that is still null also shows its error.
                      if (string.IsNullOrEmpty(PetType))
                      {
                          IsPetType = true;

                      }
                      if (string.IsNullOrEmpty(Description))
                      {
                          IsDescription = true;
                      }
                      if (string.IsNullOrEmpty(UniqueDescription))
                      {
                          IsUniqueDescription = true;
                      }
                      // Saving happens only when all three required fields have values. Otherwise
                      // the command just leaves the raised flags for the screen to show.
                      if (!string.IsNullOrEmpty(PetType) && !string.IsNullOrEmpty(Description) && !string.IsNullOrEmpty(UniqueDescription))
                      {
                          IsBusy = true;
                          LoadingText = AppResources.Pleasewait;

                          #region----Alien Images------
                          // Only ImageData goes to the model. The same slot objects the screen
                          // holds have their ImageSource cleared.
                          foreach (var item in ImageDta)
                          {
                              item.ImageSource = null;
                          }
                          #endregion

                          // The earlier list check guarantees PetType matches an entry, so the
                          // FirstOrDefault lookup for HorseTypeID finds it. The PrimaryID is a new
                          // GUID on every save and later ties the offline index entry to this
                          // record.
                          SaveHorseModel model = new SaveHorseModel
                          {
                              AppName = AppNames.PrisaNex,
                              Description = Description?.Trim(),
                              HorseTypeID = Convert.ToInt32(PetTypeList.Where(x => x.Text == PetType).FirstOrDefault().Value),
                              Breed = Breed,
                              Color = Colour,
                              CreatedBy = Preferences.Get("UserID", 0),
                              EquineID = EquineID,
                              UniqueID = UniqueDescription,
                              HorseImageList = ImageDta.ToList(),
                              HorseDetailID = PetDetailID,
                              Name = Name,
                              RecordType = (byte)Constants.GenericToolType.Pet,
                              PrimaryID = Guid.NewGuid(),
                          };
                          if (Constants.Internet)
                          {
                              WebServiceResult<bool> result = await webServiceManager.SaveHorseDetails(model);
                              IsBusy = false;
                              if (result.ErrorCode == 0)
                              {
                                  // The counter grows by two only for new records. Example: a
                                  // stored 5 becomes 7 when PetDetailID is 0, and an update leaves
                                  // it at 5.
                                  int res = Preferences.Get("Totl_Tool_Used", 0);
                                  res = res + 2;
                                  if (PetDetailID == 0) Preferences.Set("Totl_Tool_Used", res);
                                  // The success action replaces the navigation stack with the
                                  // dashboard and home page, so Back does not return to this form.
                                  await PopupNavigation.Instance.PushAsync(new AlertPop_Up((AppResources.Success), (PetDetailID == 0 ? AppResources.PetdetailSave : AppResources.PetdetailUpdated), new Action(async delegate { await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/HomePage"); }), null), true);

                              }
                              else
                              {
                                  await PopupNavigation.Instance.PushAsync(new AlertPop_Up((AppResources.Alert), (result.ErrorMessage), null, null), true);
                              }
                          }
                          else
                          {
                              IsBusy = true;
                              // The offline store keeps each image's ImageData as a JSON string
                              // produced by JsonConvert. The second one is null only if the list
                              // holds fewer than two slots.
                              model.FirstImageStr = JsonConvert.SerializeObject(model.HorseImageList[0].ImageData);
                              model.SecondImageStr = model.HorseImageList.Count > 1 ? JsonConvert.SerializeObject(model.HorseImageList[1].ImageData) : null;
                              int saveResult = await localEnvironmentalHelper.Add_Pet_InLocalDb(model);
                              IsBusy = false;
                              // The local helper's result of 1 counts as success; any other value
                              // shows the failure popup.
                              if (saveResult == 1)
                              {
                                  int res = Preferences.Get("Totl_Tool_Used", 0);
                                  res = res + 2;
                                  if (PetDetailID == 0) Preferences.Set("Totl_Tool_Used", res);
                                  // Writes an index row with type, label, the model's PrimaryID
                                  // and the local save time, so the record saved just before can
                                  // be found by its GUID.
                                  LocalDBIndexModel localDBIndexModel = new LocalDBIndexModel();
                                  localDBIndexModel.Type = (int)Constants.GenericToolType.Pet;
                                  localDBIndexModel.TypeStr = "Pet";
                                  localDBIndexModel.PrimaryID = model.PrimaryID;
                                  localDBIndexModel.SavedDate = DateTime.Now;
                                  await localEnvironmentalHelper.Add_Index_InLocalDb(localDBIndexModel);
                                  await PopupNavigation.Instance.PushAsync(new AlertPop_Up((AppResources.Success), (AppResources.PetdetailSave+" in Local db"), new Action(async delegate { await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/HomePage"); }), null), true);
                              }
                              else
                              {
                                  await PopupNavigation.Instance.PushAsync(new AlertPop_Up((AppResources.Alert), ("Failed to save"), null, null), true);
                              }
                          }

                      }
                  }
                  catch (Exception ex)
                  {
                      // Any exception in validation, mapping or saving ends in a generic failure
                      // popup. The finally block below always re-enables the commands and hides
                      // the busy indicator.
                      await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong));
                  }
                  finally
                  {
                      CanExecute = true;
                      IsBusy = false;
                  }
              }, () => { return CanExecute; });
            }
        }

        /// <summary>
        /// For a pet that came from the image screen, it simply goes back there. For an existing
        /// record, it copies the current form values into PetModel and opens EditImagePage with it
        /// under the "PetModel" key.
        /// </summary>
        public DelegateCommand ViewEditImageCommand
        {
            get
            {
                return new DelegateCommand(
              async () =>
              {
                  try
                  {
                      if (IsPetCreated)
                      {
                          await _navigationService.GoBackAsync();
                      }
                      else
                      {
                          PetModel.Description = Description?.Trim();
                          // Maps the chosen type name to its ID the same way SaveCommand does, but
                          // without the prior check that the name is in the list.
                          PetModel.HorseTypeID = Convert.ToInt32(PetTypeList.Where(x => x.Text == PetType).FirstOrDefault().Value);
                          PetModel.HorseType = PetType;
                          PetModel.Breed = Breed;
                          PetModel.Color = Colour;
                          PetModel.CreatedBy = Preferences.Get("UserID", 0);
                          PetModel.EquineID = EquineID;
                          PetModel.UniqueID = UniqueDescription;
                          // The list is a new List over the same slot objects, so changes the
                          // image screen makes to a slot are made to the objects this form holds.
                          PetModel.HorseImageList = ImageDta.ToList();
                          PetModel.HorseDetailID = PetDetailID;
                          PetModel.Name = Name;

                          NavigationParameters param = new NavigationParameters();
                          param.Add("PetModel", PetModel);
                          await _navigationService.NavigateAsync("EditImagePage", param);
                      }
                  }
                  catch (Exception)
                  {
                      await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong));
                  }
                  finally
                  {
                      // Re-enables the shared flag, although this command does not clear it at the
                      // start.
                      CanExecute = true;
                  }
              }, () => { return CanExecute; });
            }

        }

        #endregion
    }


}
