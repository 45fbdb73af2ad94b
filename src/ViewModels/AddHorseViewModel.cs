/*
 * Backs a form that creates or edits a horse record. OnNavigatedTo fills the fields from a passed
 * HorseListModel, and SaveCommand validates and stores them. Constants.Internet decides two
 * things: whether horse types come from the web service or the local database, and whether a
 * record goes to the server or into the local database with an index row. Text getters capitalise
 * the first letter, and for the three required fields they also refresh the matching Is... flag
 * each time they are read. Each command clears CanExecute while it runs and restores it in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Prism.Services;
using Rg.Plugins.Popup.Services;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.ServiceConfiguration;
using PrisaNex.Model;
using PrisaNex.ViewModels;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Prism.Navigation;
using Prism.Commands;
using Xamarin.Essentials;
using PrisaNex.AppResource;
using PrisaNex.LocalDataHelper;
using Newtonsoft.Json;

namespace rentaLix.ViewModels
{
    public class AddHorseViewModel : ViewModelBase
    {
       private readonly LocalEnvironmentalHelper localEnvironmentalHelper;
        INavigationService _navigationService;
        WebServiceManager webServiceManager;
        private string _HorseType;
        private bool _IsHorseType;
        private string _Description;
        private bool _IsDescription;
        private string _UniqueDescription;
        private bool _IsUniqueDescription;
        private string _Colour;
        private string _Breed;
        private string _EquineID;
        private string _Name;
        private ObservableCollection<ItemModel> _HorseTypeList;
        /// <summary>
        /// Upper-cases only the first character and leaves the rest unchanged: "bay roan" gives
        /// "Bay roan", "x" gives "X", an empty string stays empty and null stays null.
        /// </summary>
        public string ToTitleCase(string str)
        {
            if (str == null)
            {
                return null;
            }

            if (str.Length > 1)
            {
                return char.ToUpper(str[0]) + str.Substring(1);
            }

            return str.ToUpper();
        }
        /// <summary>
        /// Set from the navigation parameter; ViewImageCommand and SaveCommand read its
        /// HorseImageList, so they rely on OnNavigatedTo having supplied it.
        /// </summary>
        public HorseListModel Item { get; private set; }

        /// <summary>
        /// Reading the value re-evaluates IsHorseType: blank or whitespace-only text sets it true,
        /// any other text sets it false, and null leaves the flag as it was. The setter never
        /// touches the flag.
        /// </summary>
        public string HorseType
        {
            get
            {
                if (_HorseType != null)
                {
                    if(string.IsNullOrEmpty(_HorseType.Trim()))
                        IsHorseType =  true;
                    else
                        IsHorseType = false;
                }

                return _HorseType;
            }
            set
            {
                SetProperty(ref _HorseType, value);
            }
        }
        public bool IsHorseType
        {
            get
            {
                return _IsHorseType;
            }
            set
            {
                SetProperty(ref _IsHorseType, value);
            }
        }
        /// <summary>
        /// Same flag refresh as HorseType, but the returned text passes through ToTitleCase while
        /// the stored text keeps its original case.
        /// </summary>
        public string Description
        {
            get
            {
                if (_Description != null)
                {
                    if (string.IsNullOrEmpty(_Description.Trim()))
                        IsDescription = true;
                    else
                        IsDescription = false;
                }

                return ToTitleCase(_Description);
            }
            set
            {
                SetProperty(ref _Description, value);
            }
        }
        public bool IsDescription
        {
            get
            {
                return _IsDescription;
            }
            set
            {
                SetProperty(ref _IsDescription, value);
            }
        }
        
        /// <summary>
        /// Same pattern as Description, driving IsUniqueDescription.
        /// </summary>
        public string UniqueDescription
        {
            get
            {
                if (_UniqueDescription != null)
                {
                    if (string.IsNullOrEmpty(_UniqueDescription.Trim()))
                        IsUniqueDescription = true;
                    else
                        IsUniqueDescription = false;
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
            get
            {
                return _IsUniqueDescription;
            }
            set
            {
                SetProperty(ref _IsUniqueDescription, value);
            }
        }
        public string Colour
        {
            get
            {
                return ToTitleCase(_Colour);
            }
            set
            {
                SetProperty(ref _Colour, value);
            }
        }
        public string Breed
        {
            get
            {
                return ToTitleCase(_Breed);
            }
            set
            {
                SetProperty(ref _Breed, value);
            }
        }
        /// <summary>
        /// Unlike the other text fields, returned exactly as stored, without ToTitleCase.
        /// </summary>
        public string EquineID
        {
            get
            {
                return (_EquineID);
            }
            set
            {
                SetProperty(ref _EquineID, value);
            }
        }
        public string Name
        {
            get
            {
                return ToTitleCase(_Name);
            }
            set
            {
                SetProperty(ref _Name, value);
            }
        }

        /// <summary>
        /// Zero marks a new record: it selects the Save label, gates the Totl_Tool_Used increase
        /// and picks the saved rather than updated message.
        /// </summary>
        public int HorseDetailID { get; private set; }
        
        public ObservableCollection<ItemModel> HorseTypeList
        {
            get
            {
                return _HorseTypeList;
            }
            set
            {
                SetProperty(ref _HorseTypeList, value);
            }
        }
        /// <summary>
        /// Starts as Save; OnNavigatedTo switches it to Update for a record with a non-zero
        /// HorseDetailID.
        /// </summary>
        string _ButtonText = AppResources.Save;
        public string ButtonText
        {
            get
            {
                return _ButtonText;
            }
            set
            {
                SetProperty(ref _ButtonText, value);
            }
        }
        public AddHorseViewModel(INavigationService navigationService) :
               base(navigationService)
        {
            _navigationService = navigationService;
            webServiceManager = new WebServiceManager();
            localEnvironmentalHelper = new PrisaNex.LocalDataHelper.LocalEnvironmentalHelper();
            // Not awaited, so the constructor returns before the types arrive and HorseTypeList
            // stays null until the call completes.
            GetHorseTypeAsync();
        }

        public async Task GetHorseTypeAsync()
        {
            if (Constants.Internet)
            {
                IsBusy = true;
                LoadingText = AppResources.Pleasewait;
                var result = await webServiceManager.HorseTypeList();
                IsBusy = false;
                // ErrorCode 0 is treated as success; for any other code the list is left as it was
                // and the server's message is shown.
                if (result.ErrorCode == 0)
                {
                    HorseTypeList = result.Data;
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, result.ErrorMessage));
                }


            }
            else
            {
               // Offline, the types are read from the local database, filtered by the horse tool
               // type; a null result leaves the list unchanged.
               var horseTypes = await localEnvironmentalHelper.Search_offline_GetPossessionsType((int)Constants.GenericToolType.Horse);
                if (horseTypes!=null)
                {
                    HorseTypeList = new ObservableCollection<ItemModel>(horseTypes);
                }
            }
        }
        /// <summary>
        /// Opens a picker listing the type names, and its callback writes the chosen text into
        /// HorseType. If the list has not loaded yet, Select throws, the catch returns quietly and
        /// no picker opens.
        /// </summary>
        public DelegateCommand TackTypeCommand => new DelegateCommand((async () =>
        {
            try
            {
                // Cleared while the command runs so its predicate reports it unavailable; finally
                // restores it on every exit path, including the early returns.
                CanExecute = false;
                await PopupNavigation.Instance.PushAsync(new ConfirmAsync(AppResources.HorseType, HorseTypeList.Select(x => x.Text).ToList(),
                      (string x) =>
                      {
                          HorseType = x;
                      }));
                return;

            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                CanExecute = true;
            }
        }), () => { return CanExecute; });

        public DelegateCommand BackCommand => new DelegateCommand((async () =>
        {
            try
            {
                CanExecute = false;
                await _navigationService.GoBackAsync();
                return;

            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                CanExecute = true;
            }
        }), () => { return CanExecute; });
        /// <summary>
        /// Copies the current form into a SaveHorseModel and passes it as "obj" to HorsesImagePage;
        /// the image list and detail id come from Item, not from the form.
        /// </summary>
        public DelegateCommand ViewImageCommand => new DelegateCommand((async () =>
        {
            try
            {
                CanExecute = false;
                NavigationParameters parameters = new NavigationParameters();
                SaveHorseModel model = new SaveHorseModel();

                model.Description = Description?.Trim();
                model.HorseType = HorseType;
                model.Breed = Breed;
                model.Color = Colour;
                model.EquineID = EquineID;
                model.UniqueID = UniqueDescription;
                model.HorseImageList = Item.HorseImageList;
                model.HorseDetailID = Item.HorseDetailID;
                model.Name = Name;
                parameters.Add("obj", model);

                await _navigationService.NavigateAsync("HorsesImagePage", parameters);
                return;

            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                CanExecute = true;
            }
        }), () => { return CanExecute; });

        public DelegateCommand SaveCommand => new DelegateCommand((async () =>
        {
            try
            {
                CanExecute = false;
                if (HorseTypeList?.Any(x => x.Text == HorseType) != true) HorseType = string.Empty; // a type not in the list is not chosen
                // Each missing required field raises its own flag so that every error shows at
                // once; the save runs only when all three fields are filled.
                if (string.IsNullOrEmpty(HorseType))
                {
                    IsHorseType = true;
                }
                if (string.IsNullOrEmpty(Description))
                {
                    IsDescription = true;
                }

                if (string.IsNullOrEmpty(UniqueDescription))
                {
                    IsUniqueDescription = true;
                }
                // After the list check above, any HorseType that passes here is present in
                // HorseTypeList, so the HorseTypeID lookup below finds an item.
                if (!string.IsNullOrEmpty(HorseType) && !string.IsNullOrEmpty(Description) && !string.IsNullOrEmpty(UniqueDescription))
                {
                    IsBusy = true;
                    LoadingText = AppResources.Pleasewait;
                  
                    // Each image whose ImageID appears in RemoveIdList gets ImageID 0, and every
                    // ImageSource is nulled before the model is built. With RemoveIdList [12, 15],
                    // an image with id 15 is sent with id 0 and one with id 20 keeps 20. These
                    // changes are made on Item's own image objects.
                    foreach (var a in Item.HorseImageList)
                    {
                        if(RemoveIdList!=null)
                        {
                            foreach (var j in RemoveIdList)
                            {
                                if (a.ImageID == j)
                                {
                                    a.ImageID = 0;
                                }

                            }
                        }
                      
                        a.ImageSource = null;
                    }
                    // A fresh PrimaryID is generated on every save, and CreatedBy falls back to 0
                    // when no UserID preference is stored.
                    SaveHorseModel model = new SaveHorseModel()
                    {
                        Description = Description?.Trim(),
                        HorseTypeID = Convert.ToInt32(HorseTypeList.Where(x => x.Text == HorseType).FirstOrDefault().Value),
                        Breed = Breed,
                        Color = Colour,
                        CreatedBy = Preferences.Get("UserID", 0),
                        EquineID = EquineID,
                        UniqueID = UniqueDescription,
                        HorseImageList = Item.HorseImageList,
                        HorseDetailID = HorseDetailID,
                        Name =Name,
                        RecordType = (byte)Constants.GenericToolType.Horse,
                        PrimaryID = Guid.NewGuid()


                    };
                    if (Constants.Internet)
                    {
                        var result = await webServiceManager.SaveHorseDetails(model);
                        IsBusy = false;
                        if (result.ErrorCode == 0)
                        {
                            // The counter grows by 4 only when a new record was saved
                            // (HorseDetailID 0): a stored 3 becomes 7, while updates leave it
                            // unchanged.
                            int Totl_Tool_Used = Preferences.Get("Totl_Tool_Used",0);
                            Totl_Tool_Used = Totl_Tool_Used + 4;
                            if (HorseDetailID == 0) Preferences.Set("Totl_Tool_Used", Totl_Tool_Used);
                            // Navigation home is passed to the popup as its callback; the leading
                            // slash replaces the navigation stack.
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, HorseDetailID == 0 ? AppResources.HorsedetailSave : AppResources.HorsedetailUpdated, async () =>
                            {
                                await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/HomePage");
                            }));
                            return;
                        }
                        // Reached only on a non-zero ErrorCode; the form stays open, so the user
                        // can try again.
                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, result.ErrorMessage));
                    }
                    else
                    {
                        IsBusy = true;
                        // Offline, the first four images' data are stored as JSON strings, so the
                        // list must hold at least four entries; with fewer, the index throws and
                        // the catch shows the generic failure popup.
                        model.FirstImageStr = JsonConvert.SerializeObject(model.HorseImageList[0].ImageData);
                        model.SecondImageStr = JsonConvert.SerializeObject(model.HorseImageList[1].ImageData);
                        model.ThirdImageStr = JsonConvert.SerializeObject(model.HorseImageList[2].ImageData);
                        model.ForthImageStr = JsonConvert.SerializeObject(model.HorseImageList[3].ImageData);
                        var result = await localEnvironmentalHelper.Add_Pet_InLocalDb(model);
                        IsBusy = false;
                        // A return value of 1 from Add_Pet_InLocalDb counts as success; any other
                        // value shows the failure alert.
                        if (result==1)
                        {
                            int Totl_Tool_Used = Preferences.Get("Totl_Tool_Used",0);
                            Totl_Tool_Used = Totl_Tool_Used + 4;
                            if (HorseDetailID == 0) Preferences.Set("Totl_Tool_Used", Totl_Tool_Used);
                            // An index row carrying the same PrimaryID and the horse type links to
                            // the stored record and is stamped with local time.
                            LocalDBIndexModel index = new LocalDBIndexModel();
                            index.Type = (int)Constants.GenericToolType.Horse;
                            index.TypeStr = "Horse";
                            index.PrimaryID = model.PrimaryID;
                            index.SavedDate = DateTime.Now;
                            await localEnvironmentalHelper.Add_Index_InLocalDb(index);
                            // Offline success always shows the saved message, even when an
                            // existing record was edited.
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.HorsedetailSave +" in Local db", async () =>
                            {
                                await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/HomePage");
                            }));
                            return;
                        }
                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, "Failed to save"));


                    }

                }
                return;

            }
            catch (Exception)
            {
                // Clears the busy overlay, which may still be shown if the exception came in the
                // middle of a save.
                IsBusy = false;
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong));
                return;
            }
            finally
            {
                CanExecute = true;
            }
        }), () => { return CanExecute; });
        public List<int> RemoveIdList { get; private set; }
        /// <summary>
        /// Runs only when parameters were passed. An "obj" that is not a HorseListModel leaves Item
        /// null and the fields untouched. RemoveIdList is read from "NewId" whenever parameters
        /// exist, and is null if that entry is not a List&lt;int&gt;.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.Count != 0)
            {
                Item = parameters["obj"] as HorseListModel;
                if (Item != null)
                {
                    HorseType = Item.HorseType;
                    Breed = Item.Breed;
                    Colour = Item.Color;
                    Description = Item.Description;
                    UniqueDescription = Item.UniqueID;
                    EquineID = Item.EquineID;
                    HorseDetailID = Item.HorseDetailID;
                    ButtonText = HorseDetailID == 0 ? AppResources.Save : AppResources.Update;
                    Name = Item.Name;
                }
                RemoveIdList = parameters["NewId"] as List<int>;
            }
        }


    }

}
