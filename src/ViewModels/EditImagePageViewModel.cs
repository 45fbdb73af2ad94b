/*
 * Lets the user review and replace a possession's pictures before handing it back to its add page.
 * Initialize reads the possession from the navigation parameters, records its kind in Ttype and
 * the model in EditToolModel, EditTackModel or EditPetModel, then builds Items as a primary slot
 * and a secondary slot. The slot commands change Items in place: AddImageCommand fills a slot from
 * the camera helper, RemoveImageCommand empties it and ImageCommand previews it. ContinueCommand
 * then copies the filled slots back into the stored model by position and navigates to the page
 * for Ttype, so Initialize must already have run with a model.
 */
using System;
using Prism.Commands;
using Prism.Navigation;
using PrisaNex.ViewModels;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Plugin.Media.Abstractions;
using Plugin.Media;
using PrisaNex.AppResource;
using Xamarin.Forms;
using rentaLix.Helpers;
using rentaLix.ServiceConfiguration;
using PrisaNex.Model;
using rentaLix.Views;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using rentaLix.Popup;
using rentaLix.GlobalPopUpAndLoading;

namespace rentaLix.ViewModels
{
    public class EditImagePageViewModel : ViewModelBase
    {
        private INavigationService _navigationService;
        private ObservableCollection<ImageModel> _Items;
        WebServiceManager webServiceManager;
        SaveHorseModel result = new SaveHorseModel();
        /// <summary>
        /// Backs Continue. It starts true and is set true again when the primary slot gets a new
        /// picture.
        /// </summary>
        private bool _IsContinue=true;

        public List<int> NewId=new List<int>();
        public EditImagePageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            webServiceManager = new WebServiceManager();
            // Items stays empty until Initialize receives parameters.
            Items = new ObservableCollection<ImageModel>();
        }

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
        /// Takes a picture through CommanHelper.CameraService(false). A null result leaves every
        /// slot unchanged. Otherwise each slot whose ImageID equals the tapped slot's gets Item1 as
        /// ImageData and Item2 as ImageSource, and is marked filled and edited.
        /// </summary>
        public DelegateCommand<ImageModel> AddImageCommand => new DelegateCommand<ImageModel>(
                async (x) =>
                {
                    try
                    {
                        CanExecute = false;
                        var images = await CommanHelper.CameraService(false);
                        if (images != null)
                        {
                            foreach (var item in Items)
                            {
                                if (item.ImageID == x.ImageID)
                                {
                                    item.IsImage = true;
                                    item.IsEdit = true;
                                    item.ImageData = images.Item1;
                                    item.ImageSource = images.Item2;
                                    // Only slots other than Items[0] are made removable here. The
                                    // primary slot can be replaced, but this command never sets
                                    // its IsRemove.
                                    if (x.ImageID != Items[0].ImageID)
                                    {
                                        item.IsRemove = true;
                                    }
                                   
                                    if(item.ImageID == Items[0].ImageID)
                                    {
                                        Continue = true; ;
                                    }
                                }

                            }

                        }

                    }

                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                    finally
                    {
                        CanExecute = true;
                    }

                }, (y) => CanExecute);

        /// <summary>
        /// Resets the matching slot to the empty state: all three flags false and both image fields
        /// null. ContinueCommand counts only slots with a non-null ImageSource, so a cleared slot
        /// no longer counts toward the two pictures it requires.
        /// </summary>
        public DelegateCommand<ImageModel> RemoveImageCommand => new DelegateCommand<ImageModel>(
                (x) =>
                {
                    try
                    {
                        CanExecute = false;
                        foreach (var item in Items)
                        {
                            if (item.ImageID == x.ImageID)
                            {
                                item.IsImage = item.IsEdit = item.IsRemove = false;
                                item.ImageData = null;
                                item.ImageSource = null;
                            }
                        }

                    }

                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                    finally
                    {
                        CanExecute = true;
                    }

                }, (y) => CanExecute);

        /// <summary>
        /// Previews a slot's picture on ImagePage with the horse-image title. Like the other slot
        /// commands, it lowers CanExecute while navigating and ignores errors.
        /// </summary>
        public DelegateCommand<ImageSource> ImageCommand => new DelegateCommand<ImageSource>(
        async (x) =>
        {
            try
            {
                CanExecute = false;
                NavigationParameters param = new NavigationParameters();
                param.Add("Image", x);
                param.Add("Title", AppResources.HorseImage);
                await _navigationService.NavigateAsync("ImagePage", param);
            }
            catch (Exception)
            {
            }
            finally
            {
                CanExecute = true;
            }
        }, (y) => CanExecute);

        /// <summary>
        /// Runs only when parameters were passed, and rebuilds Items from scratch. Keys are tried
        /// in the order PersonalModel, ToolModel, TackModel, PetModel, and the first whose value
        /// has the expected type wins. Personal and Tool both store into EditToolModel, Tack into
        /// EditTackModel and Pet into EditPetModel. Every branch reads index 0 of the model's
        /// picture list, so the model must carry at least one picture.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            if (parameters.Count != 0)
            {
                Items.Clear();
                if (parameters["PersonalModel"] is SaveTackModel)
                {
                    Ttype = Constants.GenericToolType.Personal;
                    EditToolModel = parameters["PersonalModel"] as SaveTackModel;
                    // Primary slot, built from the first stored picture with IsRemove false. When
                    // the stored ImageSource is null, ImagePath is converted to an ImageSource
                    // instead, so a picture known only by its path can still be shown.
                    Items.Add(new ImageModel { 
                        Icon = "ﻸ",
                        IsEdit = true,
                        IsImage = true,
                        ImageData = EditToolModel?.ImageList[0]?.ImageData,
                        ImageID = EditToolModel.ImageList[0].ImageID,
                        ImageNumber = AppResources.PrimaryImage,
                        IsRemove = false,
                        ImageSource = EditToolModel.ImageList[0].ImageSource == null ? (ImageSource)EditToolModel.ImageList[0].ImagePath : EditToolModel.ImageList[0].ImageSource
                    });
                    // A second stored picture becomes the removable secondary slot. With only one
                    // picture, the empty slot appended at the end takes its place.
                    if (EditToolModel.ImageList.Count >= 2)
                    {
                        Items.Add(new ImageModel
                        {
                            Icon = "ﻸ",
                            IsEdit = true,
                            IsImage = true,
                            ImageData = EditToolModel?.ImageList[1]?.ImageData,
                            ImageID = EditToolModel.ImageList[1].ImageID,
                            ImageNumber = AppResources.SecondaryImage,
                            IsRemove = true,
                            ImageSource = EditToolModel?.ImageList[1]?.ImageSource == null ? (ImageSource)EditToolModel?.ImageList[1]?.ImagePath : EditToolModel?.ImageList[1]?.ImageSource

                        });
                    }
                }
                else if (parameters["ToolModel"] is SaveTackModel)
                {
                    // Same slot layout as the personal branch, and also kept in EditToolModel, so
                    // only Ttype tells the two apart later.
                    Ttype = Constants.GenericToolType.Tool;
                    EditToolModel = parameters["ToolModel"] as SaveTackModel;
                    Items.Add(new ImageModel
                    {
                        Icon = "ﻸ",
                        IsEdit = true,
                        IsImage = true,
                        ImageData = EditToolModel?.ImageList[0]?.ImageData,
                        ImageID = EditToolModel.ImageList[0].ImageID,
                        ImageNumber = AppResources.PrimaryImage,
                        IsRemove = false,
                        ImageSource = EditToolModel?.ImageList[0]?.ImageSource == null ? (ImageSource)EditToolModel?.ImageList[0]?.ImagePath : EditToolModel?.ImageList[0]?.ImageSource
                    });
                    if (EditToolModel.ImageList.Count >= 2)
                    {
                        Items.Add(new ImageModel
                        {
                            Icon = "ﻸ",
                            IsEdit = true,
                            IsImage = true,
                            ImageData = EditToolModel?.ImageList[1]?.ImageData,
                            ImageID = EditToolModel.ImageList[1].ImageID,
                            ImageNumber = AppResources.SecondaryImage,
                            IsRemove = true,
                            ImageSource = EditToolModel?.ImageList[1]?.ImageSource == null ? (ImageSource)EditToolModel?.ImageList[1]?.ImagePath : EditToolModel?.ImageList[1]?.ImageSource
                        });
                    }
                }
                else if (parameters["TackModel"] is SaveTackModel)
                {
                    // Tack pictures go to EditTackModel. ContinueCommand's picture lookup reads it
                    // only when EditToolModel or its ImageList is null.
                    Ttype = Constants.GenericToolType.Tack;
                    EditTackModel = parameters["TackModel"] as SaveTackModel;
                    Items.Add(new ImageModel
                    {
                        Icon = "ﻸ",
                        IsEdit = true,
                        IsImage = true,
                        ImageData = EditTackModel?.ImageList[0]?.ImageData,
                        ImageID =  EditTackModel.ImageList[0].ImageID,
                        ImageNumber = AppResources.PrimaryImage,
                        IsRemove = false,
                        ImageSource = EditTackModel?.ImageList[0]?.ImageSource == null ? (ImageSource)EditTackModel?.ImageList[0]?.ImagePath : EditTackModel?.ImageList[0]?.ImageSource
                    });
                    if (EditTackModel.ImageList.Count >= 2)
                    {
                        Items.Add(new ImageModel
                        {
                            Icon = "ﻸ",
                            IsEdit = true,
                            IsImage = true,
                            ImageData = EditTackModel?.ImageList[1]?.ImageData,
                            ImageID = EditTackModel.ImageList[1].ImageID,
                            ImageNumber = AppResources.SecondaryImage,
                            IsRemove = true,
                            ImageSource = EditTackModel?.ImageList[1]?.ImageSource == null ? (ImageSource)EditTackModel?.ImageList[1]?.ImagePath : EditTackModel?.ImageList[1]?.ImageSource
                        });
                    }
                }
                else if (parameters["PetModel"] is HorseListModel)
                {
                    // Pets use HorseListModel, which keeps its pictures in HorseImageList rather
                    // than ImageList.
                    Ttype = Constants.GenericToolType.Pet;

                    EditPetModel = parameters["PetModel"] as HorseListModel;
                    Items.Add(new ImageModel
                    {
                        Icon = "ﻸ",
                        IsEdit = true,
                        IsImage = true,
                        ImageData = EditPetModel?.HorseImageList[0]?.ImageData,
                        ImageID = EditPetModel.HorseImageList[0].ImageID,
                        ImageNumber = AppResources.PrimaryImage,
                        IsRemove = false,
                        ImageSource = EditPetModel.HorseImageList[0].ImageSource == null ? (ImageSource)EditPetModel.HorseImageList[0].ImagePath : EditPetModel.HorseImageList[0].ImageSource
                    });
                    if (EditPetModel.HorseImageList.Count >= 2)
                    {
                        Items.Add(new ImageModel
                        {
                            Icon = "ﻸ",
                            IsEdit = true,
                            IsImage = true,
                            ImageData = EditPetModel?.HorseImageList[1]?.ImageData,
                            ImageID = EditPetModel.HorseImageList[1].ImageID,
                            ImageNumber = AppResources.SecondaryImage,
                            IsRemove = true,
                            ImageSource = EditPetModel?.HorseImageList[1]?.ImageSource == null ? (ImageSource)EditPetModel.HorseImageList[1].ImagePath : EditPetModel.HorseImageList[1].ImageSource
                        });
                    }
                }
                // A possession with one picture gets an empty second slot, as Next asks for two.
                if (Items.Count == 1) Items.Add(new ImageModel { Icon = "ﻸ", ImageNumber = AppResources.SecondaryImage });
            }
        }

        /// <summary>
        /// Driven by a string argument: "next" checks the slots and hands the edited model on, and
        /// "back" leaves for the home page. Any other value does nothing.
        /// </summary>
        public DelegateCommand<string> ContinueCommand => new DelegateCommand<string>(
            async (a) =>
            {
                switch (a)
                {
                    case "next":
                        try
                        {
                            NavigationParameters param = new NavigationParameters();
                            var imageData = new List<ImagePathList>();
                            // Keeps slot order and skips slots without an ImageSource, so a filled
                            // primary slot comes first. Example: primary filled and secondary
                            // cleared gives one entry, which triggers the alert below.
                            foreach (var item in Items.Where(x=>x.ImageSource!=null).ToList())
                            {
                                imageData.Add(new ImagePathList
                                {
                                    ImageID = item.ImageID,
                                    ImageData = item.ImageData,
                                    ImagePath = item.ImagePath,
                                    ImageSource = item.ImageSource
                                });
                            }

                            if (imageData.Count < 2)
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Please_take_two_images, null, null)); 
                                break;
                            }
                            // Picks the picture list of whichever model Initialize stored, trying
                            // the tool model first, then tack, then pet.
                            var pictures = EditToolModel?.ImageList ?? EditTackModel?.ImageList ?? EditPetModel?.HorseImageList;
                            // Example: a possession stored with one picture, plus a newly taken
                            // second one, gives imageData two entries. A blank entry is appended
                            // so that indexes 0 and 1 both exist for the copy loops below.
                            if (pictures.Count == 1) pictures.Add(new ImagePathList()); // room for the second picture
                            // Each branch overwrites ImageData, ImageSource and ImageID position
                            // by position and leaves the stored ImagePath values as they were. It
                            // then passes the changed model as "obj" to the add page for its kind.
                            if (Ttype == Constants.GenericToolType.Personal)
                            {
                                int i = 0;
                                foreach (var item in imageData)
                                {
                                    EditToolModel.ImageList[i].ImageData = item.ImageData;
                                    EditToolModel.ImageList[i].ImageSource = item.ImageSource;
                                    EditToolModel.ImageList[i].ImageID = item.ImageID;
                                    i++;
                                }
                                param.Add("obj", EditToolModel);
                                await _navigationService.NavigateAsync("AddPersonalPage", param);
                            }
                            else if (Ttype == Constants.GenericToolType.Tool)
                            {
                                int i = 0;
                                foreach (var item in imageData)
                                {
                                    EditToolModel.ImageList[i].ImageData = item.ImageData;
                                    EditToolModel.ImageList[i].ImageSource = item.ImageSource;
                                    EditToolModel.ImageList[i].ImageID = item.ImageID;
                                    i++;
                                }
                                param.Add("obj", EditToolModel);
                                await _navigationService.NavigateAsync("AddToolPage", param);
                            }
                            else if (Ttype == Constants.GenericToolType.Tack)
                            {
                                int i = 0;
                                foreach (var item in imageData)
                                {
                                    EditTackModel.ImageList[i].ImageData = item.ImageData;
                                    EditTackModel.ImageList[i].ImageSource = item.ImageSource;
                                    EditTackModel.ImageList[i].ImageID = item.ImageID;
                                    i++;
                                }
                                param.Add("obj", EditTackModel);
                                await _navigationService.NavigateAsync("AddTackPage", param);
                            }
                            else if (Ttype == Constants.GenericToolType.Pet)
                            {
                                int i = 0;
                                foreach (var item in imageData)
                                {
                                    EditPetModel.HorseImageList[i].ImageData = item.ImageData;
                                    EditPetModel.HorseImageList[i].ImageSource = item.ImageSource;
                                    EditPetModel.HorseImageList[i].ImageID = item.ImageID;
                                    i++;
                                }
                                param.Add("obj", EditPetModel);
                                await _navigationService.NavigateAsync("AddPetPage", param);
                            }
                            break;
                        }
                        catch (Exception)
                        {
                            // A failure while copying or navigating ends the command quietly, and
                            // the finally block still restores CanExecute.
                            break;
                        }
                        finally
                        {
                            CanExecute = true;
                        }
                    case "back":
                        // The leading slash makes this an absolute Prism navigation, which
                        // replaces the navigation stack with DashBoardPage, a NavigationPage and
                        // HomePage. No slot changes are copied into the model on this path.
                        await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/HomePage");

                        break;
                }
            }, (a) => CanExecute);

        /// <summary>
        /// Set by Initialize and read by ContinueCommand to choose the copy target and the add
        /// page. Personal and Tool differ only here, since both keep their model in EditToolModel.
        /// </summary>
        public Constants.GenericToolType Ttype { get; set; }
        public HorseListModel EditPetModel { get; set; }
        public SaveTackModel EditToolModel { get; set; }
        public SaveTackModel EditTackModel { get; set; }
    }
}
