/*
 * Manages four image slots for a horse record, the first being the primary image. AddImageCommand
 * fills a slot from CommanHelper.CameraService, RemoveImageCommand empties a slot, and
 * ImageCommand opens a slot's image on ImagePage. When Initialize receives an existing
 * SaveHorseModel under "obj", it rebuilds the slots from its images and pads them to four with
 * fresh IDs recorded in NewId. ContinueCommand then checks the tool quota and that all four slots
 * hold an image, and passes the horse data and NewId to AddHorsePage. Every command uses the base
 * CanExecute flag as a busy guard.
 */
using Prism.Mvvm;
using Prism.Services;
using System.Net.Http;
using rentaLix.ViewModels;
using PrisaNex.ViewModels;
using AppResource = PrisaNex.AppResource;
using Prism.Commands;
using Prism.Navigation;
using System.Collections.ObjectModel;
using PrisaNex.Model;
using Xamarin.Essentials;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.Helpers;
using rentaLix.ServiceConfiguration;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Services;
using System;

namespace rentaLix.ViewModels
{
    public class HorsesImageViewModel : ViewModelBase
    {
        INavigationService _navigationService;
        WebServiceManager webServiceManager;
        public HorsesImageViewModel(INavigationService navigationService) : base(navigationService)
        {
            #region Intialization
            _navigationService = navigationService;
            webServiceManager = new WebServiceManager();
            // Default slots for a new horse: IDs 1 to 4, all empty, with only slot 1 labelled as
            // primary. NewId lists the same four IDs to match.
            Items = new ObservableCollection<ImageModel>
            {
                new ImageModel{Icon = "ﻸ", IsEdit = false, IsImage = false, ImageData = null, ImageID = 1,ImageNumber = AppResource.AppResources.PrimaryImage, IsRemove = false},
                new ImageModel{Icon = "ﻸ", IsEdit = false, IsImage = false, ImageData = null, ImageID = 2,ImageNumber = "", IsRemove = false},
                new ImageModel{Icon = "ﻸ", IsEdit = false, IsImage = false, ImageData = null, ImageID = 3,ImageNumber = "", IsRemove = false},
                new ImageModel{Icon = "ﻸ", IsEdit = false, IsImage = false, ImageData = null, ImageID = 4,ImageNumber = "", IsRemove = false}
            };
            NewId.Add(1);
            NewId.Add(2);
            NewId.Add(3);
            NewId.Add(4);
            #endregion
        }

        #region Bindable Properties

        private ObservableCollection<ImageModel> _Items;
        public ObservableCollection<ImageModel> Items
        {
            get
            {
                return _Items;
            }
            set
            {
                SetProperty(ref _Items, value);
            }
        }

        private bool _IsContinue;
        public bool Continue
        {
            get
            {
                return _IsContinue;
            }
            set
            {
                SetProperty(ref _IsContinue, value);
            }
        }

        /// <summary>
        /// The getter builds a new command on every read, guarded by CanExecute. A null result from
        /// CameraService(false) leaves every slot unchanged. Otherwise the matching slot gets the
        /// image data (Item1) and source (Item2). Only non-primary slots become removable, and
        /// filling the primary slot (Items[0]) sets Continue.
        /// </summary>
        public DelegateCommand<ImageModel> AddImageCommand
        {
            get
            {
                return new DelegateCommand<ImageModel>(async (x) =>
                {
                    try
                    {
                        CanExecute = false;
                        var result = await CommanHelper.CameraService(false);
                        if (result != null)
                        {
                            foreach (var item in Items)
                            {
                                if (item.ImageID == x.ImageID)
                                {
                                    item.IsImage=item.IsEdit = true;
                                    item.ImageData = result.Item1;
                                    item.ImageSource = result.Item2;
                                    if(x.ImageID != Items[0].ImageID)
                                    {
                                        item.IsRemove = true;
                                    }
                                    if(item.ImageID == Items[0].ImageID)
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
            }
        }
        /// <summary>
        /// Resets the slot with the same ImageID to empty. Continue is not touched, so it keeps its
        /// current value.
        /// </summary>
        public DelegateCommand<ImageModel> RemoveImageCommand
        {
            get
            {
                return new DelegateCommand<ImageModel>((x) =>
                {
                    try
                    {
                        CanExecute = false;
                        foreach (var item in Items)
                        {
                            if (item.ImageID==x.ImageID)
                            {
                                item.IsImage=item.IsEdit=item.IsRemove = false;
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
            }
        }
        /// <summary>
        /// Passes the tapped image and a localized title to ImagePage. The route is relative, so
        /// the page is pushed onto the current stack.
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
                        var navigationParams = new NavigationParameters();
                        navigationParams.Add("Image", x);
                        navigationParams.Add("Title", AppResource.AppResources.HorseImage);
                        await _navigationService.NavigateAsync("ImagePage", navigationParams);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                    finally
                    {
                        CanExecute = true;
                    }
                }, (y) => { return CanExecute; });
            }
        }

        /// <summary>
        /// Runs only when the parameter set is non-empty, and then it must carry a SaveHorseModel
        /// under "obj" with at least one image. The first image becomes the non-removable primary
        /// slot and the rest are removable. Each slot's ImageSource prefers ImagePath when that
        /// path is non-empty.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            if (parameters.Count != 0)
            {
                Continue = true;
                Items = new ObservableCollection<ImageModel>();
                // Kept in the field so ContinueCommand can copy Breed, Name and the other horse
                // fields forward.
                result = parameters["obj"] as SaveHorseModel;
                foreach (var item in result.HorseImageList)
                {
                    if (item.ImageID == result.HorseImageList[0].ImageID)
                    {
                        Items.Add(new ImageModel
                        {
                            Icon = "ﻸ",
                            IsEdit = true,
                            IsImage = true,
                            ImageData = item.ImageData,
                            ImageID = item.ImageID,
                            ImageNumber = AppResource.AppResources.PrimaryImage,
                            IsRemove = false,
                            ImageSource = string.IsNullOrEmpty(item.ImagePath) ? item.ImageSource : item.ImagePath
                        });

                    }
                    else
                    {
                        Items.Add(new ImageModel
                        {
                            Icon = "ﻸ",
                            IsEdit = true,
                            IsImage = true,
                            ImageData = item.ImageData,
                            ImageID = item.ImageID,
                            ImageNumber = "",
                            IsRemove = true,
                            ImageSource = string.IsNullOrEmpty(item.ImagePath) ? item.ImageSource : item.ImagePath
                        });
                    }
                }
                // Empty slots get IDs above the highest existing one. Example: images with IDs 5
                // and 7 give a max of 7 and two empty slots, so the new slots are 8 and 9 and
                // NewId becomes [8, 9]. With four images NewId ends up empty. Max throws on an
                // empty list.
                var id = result.HorseImageList.Select(a => a.ImageID).Max();
                var emptySlots = 4 - result.HorseImageList.Count();
                NewId.Clear();
                for (var i = 0; i < emptySlots; i++)
                {
                    id++;
                    NewId.Add(id);
                    Items.Add(new ImageModel
                    {
                        Icon = "ﻸ",
                        IsEdit =false,
                        IsImage = false,
                        ImageData = null,
                        ImageID = id,
                        ImageNumber = "",
                        IsRemove = false
                    });
                }
            }
        }

        #endregion Bindable Properties
        /// <summary>
        /// Without Initialize parameters, this stays a new SaveHorseModel whose fields are
        /// forwarded unchanged.
        /// </summary>
        SaveHorseModel result = new SaveHorseModel();
        /// <summary>
        /// IDs of the slots created empty by this view model; sent to AddHorsePage as "NewId".
        /// </summary>
        public List<int> NewId = new List<int>();
        /// <summary>
        /// Handles "next" and "back"; any other string does nothing.
        /// </summary>
        public DelegateCommand<string> ContinueCommand
        {
            get
            {
                return new DelegateCommand<string>(async (x) =>
                {
                    switch (x)
                    {
                        case "next":
                            try
                            {
                                int totalToolAllowd = Preferences.Get("Totl_Tool_inPkg", 0);
                                // Quota rule: the used count must be more than two below the
                                // package total. Example: with Totl_Tool_inPkg 10, Totl_Tool_Used
                                // may be up to 7, and 8 shows the subscription alert. With neither
                                // preference stored, 0 < -2 fails, so the alert shows.
                                if(Preferences.Get("Totl_Tool_Used", 0) < (totalToolAllowd-2))
                                {
                                    CanExecute = false;
                                    var navigationParams = new NavigationParameters();
                                    // Replaces the image list with only the filled slots, in slot
                                    // order. Fewer than four stops with an alert, and the finally
                                    // block still resets CanExecute.
                                    result.HorseImageList = new List<ImagePathList>();
                                    foreach (var item in Items.Where(image=>image.ImageSource != null).ToList())
                                    {
                                        result.HorseImageList.Add(new ImagePathList { ImageID = item.ImageID, ImageData=item.ImageData, ImagePath=item.ImagePath,ImageSource=item.ImageSource });
                                    }
                                    if (result.HorseImageList.Count < 4)
                                    {
                                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResource.AppResources.Alert, AppResource.AppResources.Please_click_all_images_to_continue));
                                        return;
                                    }
                                    // Copies the horse fields from result into a new
                                    // HorseListModel that carries the rebuilt image list.
                                    navigationParams.Add("obj",new HorseListModel() { Breed = result.Breed, Color = result.Color,UniqueID=result.UniqueID, Description = result.Description, HorseImageList = result.HorseImageList, EquineID = result.EquineID, HorseType = result.HorseType, Name = result.Name, HorseDetailID = result.HorseDetailID});
                                    navigationParams.Add("NewId", NewId);
                                    await _navigationService.NavigateAsync("AddHorsePage", navigationParams);
                                }
                                else
                                {
                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResource.AppResources.Alert, "You can not add more images, Please update your subscription to add more images."));

                                }
                            }
                            catch (Exception)
                            {
                                // Any exception in the "next" branch ends in a generic failure
                                // alert.
                                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResource.AppResources.Failed, AppResource.AppResources.Somthingwentwrong));
                            }
                            finally
                            {
                                CanExecute = true;
                            }
                            break;
                        case "back":
                            // Absolute route back to the home page, which resets the navigation
                            // stack.
                            await _navigationService.NavigateAsync($"/DashBoardPage/NavigationPage/HomePage");
                            break;
                    }
                }, (a) => { return CanExecute; });
            }
        }
    }
}
