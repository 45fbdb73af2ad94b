/*
 * Collects two photos for a new item before its add form opens. Items holds two fixed slots,
 * ImageID 1 as the primary and 2 as the secondary. AddImageCommand fills a slot from the camera
 * helper, RemoveImageCommand empties one, and ImageCommand opens a photo on ImagePage. Initialize
 * records the item type from the navigation parameters, and ContinueCommand uses it to pick the
 * add page after checking the package quota and that both slots hold photos. Each command uses the
 * base class's CanExecute flag as its can-execute condition.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Plugin.InAppBilling;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using PrisaNex.AppResource;
using PrisaNex.Model;
using PrisaNex.ViewModels;
using rentaLix.Helpers;
using rentaLix.ServiceConfiguration;
using rentaLix.GlobalPopUpAndLoading;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace rentaLix.ViewModels
{
    public class PetImageViewModel : ViewModelBase
    {

        INavigationService _navigationService;
        WebServiceManager webServiceManager;
        /// <summary>
        /// The commands change the ImageModel flags and image fields in place instead of replacing
        /// the items.
        /// </summary>
        ObservableCollection<ImageModel> _Items;
        /// <summary>
        /// Backs Continue, which becomes true once the primary slot receives a photo.
        /// </summary>
        bool _IsContinue;
        /// <summary>
        /// Set in Initialize and read by ContinueCommand. Any value other than Personal, Tool or
        /// Tack leads to AddPetPage.
        /// </summary>
        public Constants.GenericToolType ttype { get; set; }
        public PetImageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            webServiceManager = new WebServiceManager();
            // Starts with two empty slots. Commands find a slot by its ImageID, and only the first
            // slot carries the primary-image label.
            Items = new ObservableCollection<ImageModel>()
            {
                new ImageModel{Icon="ﻸ",IsEdit=false,IsImage=false,ImageData=null,ImageID=1,ImageNumber=AppResources.PrimaryImage,IsRemove=false},
                new ImageModel{Icon="ﻸ",IsEdit=false,IsImage=false,ImageData=null,ImageID=2,ImageNumber="",IsRemove=false}
            };
            // NewId mirrors the two slot ids, 1 and 2.
            NewId.Add(1);
            NewId.Add(2);
        }

        public ObservableCollection<ImageModel> Items { get => _Items; set => SetProperty(ref _Items, value); }
        public bool Continue { get => _IsContinue; set => SetProperty(ref _IsContinue, value); }

        /// <summary>
        /// The parameter is the tapped slot. A null result from the camera helper changes nothing.
        /// The matching slot takes the bytes and the ImageSource. Example: filling slot 2 sets
        /// IsImage, IsEdit and IsRemove to true and leaves Continue unchanged, while filling slot 1
        /// sets IsImage and IsEdit and turns Continue on.
        /// </summary>
        public DelegateCommand<ImageModel> AddImageCommand => new(async (x) =>
        {
            try
            {
                CanExecute = false;
                Tuple<byte[], ImageSource> source = await CommanHelper.CameraService(false);
                if (source != null)
                {
                    foreach (var item in Items)
                    {
                        if (item.ImageID == x.ImageID)
                        {
                            item.IsImage = item.IsEdit = true;
                            item.ImageData = source.Item1;
                            item.ImageSource = source.Item2;
                            // Compares against Items[0] rather than a fixed id, so the primary
                            // slot is whichever item sits first in the collection.
                            if (x.ImageID != Items[0].ImageID)
                            {
                                item.IsRemove = true;
                            }
                            if (item.ImageID == Items[0].ImageID)
                            {
                                Continue = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                CanExecute = true;
            }
        }, (y) => { return CanExecute; });

        public DelegateCommand<ImageModel> RemoveImageCommand => new((x) =>
        {
            try
            {
                CanExecute = false;
                // Returns the matching slot to its empty state by clearing its flags, bytes and
                // source.
                foreach (var item in Items)
                {
                    if (item.ImageID == x.ImageID)
                    {
                        item.IsImage = item.IsEdit = false;
                        item.IsRemove = false;
                        item.ImageData = null;
                        item.ImageSource = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                CanExecute = true;
            }
        }, (y) => { return CanExecute; });

        /// <summary>
        /// Passes the tapped image to ImagePage with the HorseImage title. If navigation fails, a
        /// generic failure popup is shown.
        /// </summary>
        public DelegateCommand<ImageSource> ImageCommand => new(async (ImageSource x) =>
        {
            try
            {
                CanExecute = false;
                NavigationParameters navigationParameters = new NavigationParameters
                {
                    { "Image", x },
                    { "Title", AppResources.HorseImage }
                };
                await _navigationService.NavigateAsync("ImagePage", navigationParameters);
            }
            catch (Exception)
            {
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong));
            }
            finally
            {
                CanExecute = true;
            }
        }, (y) => { return CanExecute; });

        SaveHorseModel result = new SaveHorseModel();
        public List<int> NewId = new List<int>();

        /// <summary>
        /// ttype keeps its current value when no parameters arrive or "Type" is null. A non-null
        /// value must be a GenericToolType, or the cast throws.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            if (parameters.Count > 0 && parameters["Type"] != null)
            {
                ttype = (Constants.GenericToolType)parameters["Type"];
            }
        }

        /// <summary>
        /// The parameter is "next" or "back", and any other string does nothing.
        /// </summary>
        public DelegateCommand<string> ContinueCommand => new(async (string a) =>
        {
            switch (a)
            {

                case "next":
                    try
                    {
                        // Proceeds only while Totl_Tool_Used is below Totl_Tool_inPkg. Example: 4
                        // used of 5 continues, and 5 of 5 shows the alert. With neither value
                        // stored, 0 < 0 is false, so the alert appears.
                        int value = Preferences.Get("Totl_Tool_inPkg", 0);
                        if (Preferences.Get("Totl_Tool_Used", 0) < value)
                        {
                            NavigationParameters keys = new NavigationParameters();
                            List<ImagePathList> images = new List<ImagePathList>();
                            // Only slots with a non-null ImageSource are passed on, under the key
                            // "ImageDta". Fewer than two stops with an alert, so both slots must
                            // be filled before continuing.
                            foreach (var item in Items.Where(x => x.ImageSource != null).ToList())
                            {

                                images.Add(new ImagePathList
                                {
                                    ImageID = item.ImageID,
                                    ImageData = item.ImageData,
                                    ImagePath = item.ImagePath,
                                    ImageSource = item.ImageSource
                                });
                            }
                            keys.Add("ImageDta", images);
                            if (images.Count < 2)
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Please_take_two_images), true);
                                return;
                            }
                            // The add page is chosen by the item type set in Initialize.
                            if (ttype == Constants.GenericToolType.Personal)
                            {
                                await _navigationService.NavigateAsync("AddPersonalPage", keys);
                            }
                            else if (ttype == Constants.GenericToolType.Tool)
                            {
                                await _navigationService.NavigateAsync("AddToolPage", keys);
                            }
                            else if (ttype == Constants.GenericToolType.Tack)
                            {
                                await _navigationService.NavigateAsync("AddTackPage", keys);
                            }
                            else
                            {
                                await _navigationService.NavigateAsync("AddPetPage", keys);
                            }
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, "You can not add more images, Please update your subscription to add more images."), true);
                        }


                    }

                    catch (Exception)
                    {
                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong));
                    }
                    finally
                    {
                        CanExecute = true;
                    }
                    break;

                case "back":
                    // The leading "/" resets the navigation stack to the home page, dropping this
                    // page and anything before it.
                    await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/HomePage");

                    break;
                default:
                    break;
            }
        }, (x) => { return CanExecute; });

    }
}
