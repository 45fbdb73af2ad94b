/*
 * Shows one message in detail and offers actions on it: open its location on a map, delete it,
 * open a PDF export, enlarge an attached image or dial its contact number. Initialize fills the
 * bound properties in one of two ways. When parameters are passed, it uses a MessageListModel
 * handed over by the message list. When no parameters arrive, it fetches the message whose id is
 * in NotificationClass.Id. Unread incoming messages are marked read in the background by
 * ReadMessages, which, like a successful delete, sets the MessageUpdate preference. Most commands
 * clear the inherited CanExecute flag while they work, so their predicates report false until the
 * finally block restores it.
 */
using FFImageLoading.Forms;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.Helpers;
using rentaLix.ServiceConfiguration;
using PrisaNex.AppResource;
using PrisaNex.Model;
using PrisaNex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Essentials.Permissions;

namespace rentaLix.ViewModels
{
    public class MessageDetailsPageViewModel : ViewModelBase
    {
        INavigationService _navigationService;
        WebServiceManager webServiceManager;
        /// <summary>
        /// Label text for the date row; it starts as the send-date caption, and Initialize switches
        /// it to a received-date caption for incoming messages opened from the list.
        /// </summary>
        private string _SendDate = AppResources.SendDate;
        public MessageDetailsPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            webServiceManager = new WebServiceManager();
        }

        private ObservableCollection<ImageModel> _TackImage;

        /// <summary>
        /// Attachments shown in the image strip; Initialize replaces the whole collection on each
        /// load and adds one ImageModel per image path.
        /// </summary>
        public ObservableCollection<ImageModel> TackImage
        {
            get { return _TackImage; }
            set { SetProperty(ref _TackImage, value); }
        }

        private string _Title; // Title

        public string TitleX
        {
            get { return _Title; }
            set { SetProperty(ref _Title, value); }
        }

        private string _Nots; // Nots
        public string Nots
        {
            get { return _Nots; }
            set { SetProperty(ref _Nots, value); }
        }
        private string _To;
        public string To
        {
            get { return _To; }
            set { SetProperty(ref _To, value); }
        }
        private string _Date;
        public string Date { get => _Date; set => SetProperty(ref _Date, value); }
        public string SendDate { get => _SendDate; set => SetProperty(ref _SendDate, value); }

        private string _UserType;
        public string UserType { get => _UserType; set => SetProperty(ref _UserType, value); }

        private string _ContactNumber;
        public string ContactNumber { get => _ContactNumber; set => SetProperty(ref _ContactNumber, value); }

        private bool _IsViewLoaction;
        public bool IsViewLoaction { get => _IsViewLoaction; set => SetProperty(ref _IsViewLoaction, value); }

        private bool _IsImage;
        public bool IsImage { get => _IsImage; set => SetProperty(ref _IsImage, value); }

        private bool _IsPdfButton;
        public bool IsPdfButton { get => _IsPdfButton; set => SetProperty(ref _IsPdfButton, value); }

        private bool _IsContactNumber;

        public bool IsContactNumber { get => _IsContactNumber; set => SetProperty(ref _IsContactNumber, value); }
        /// <summary>
        /// Latitude and Longitude raise no change notification; Initialize sets them once and
        /// LocationCommand hands them to the map page.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>
        /// Id of the shown message, read by DeleteCommand, ViewPdfCommand and ReadMessages.
        /// </summary>
        public int MessageId { get; set; }
        /// <summary>
        /// The getter builds a new command on every read, so no state lives in the command itself;
        /// the shared flag is the view model's CanExecute.
        /// </summary>
        public DelegateCommand LocationCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {


                    try
                    {
                        // Foreground location permission is checked first; any status other than
                        // Granted shows an alert whose action opens the app's settings page, and
                        // the command returns without navigating.
                        var result = await Helpers.CommanHelper.CheckAndRequestPermissionAsync(new Xamarin.Essentials.Permissions.LocationWhenInUse());
                        IsBusy = false;
                        if (result != PermissionStatus.Granted)
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new GlobalPopUpAndLoading.AlertPopUpNew(AppResources.Alert, AppResources.Please_provide_location_permission, () =>
                              {
                                  AppInfo.ShowSettingsUI();
                              }, null), true);
                            return;
                        }
                        // Cleared only once permission is granted; the finally block re-enables
                        // the command whether navigation to the map succeeds or throws.
                        CanExecute = false;
                        NavigationParameters obj = new NavigationParameters();
                        obj.Add("lat", Latitude);
                        obj.Add("lang", Longitude);
                        await _navigationService.NavigateAsync("MapPage", obj);
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {
                        CanExecute = true;
                    }




                }
                 , () => CanExecute);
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
                        CanExecute = false;
                        // The deletion runs only inside the confirmation callback. It shows a
                        // loading text and calls DeleteMessage. On ErrorCode 0 it shows a success
                        // alert, whose action sets MessageUpdate and navigates back. Any other
                        // code shows the server's ErrorMessage.
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new GlobalPopUpAndLoading.NewConfirmPopup(AppResources.Confirmation, AppResources.wanttodelete, async () =>
                       {
                           IsBusy = true;
                           LoadingText = AppResources.DeletingItem;
                           var result = await webServiceManager.DeleteMessage(MessageId);
                           IsBusy = false;

                           if (result.ErrorCode == 0)
                           {
                               await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.Messageisdeleted, async () =>
                               {
                                   // Same preference flag that ReadMessages sets after a
                                   // successful read.
                                   Preferences.Set("MessageUpdate", true);
                                   await _navigationService.GoBackAsync();
                               }, null), true);
                           }
                           else
                           {

                               await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, result.ErrorMessage, null, null), true);
                           }
                       }, "", "", null), true);
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {
                        // Restored when the awaited popup push returns; the delete itself runs
                        // later from the popup's callback.
                        CanExecute = true;
                    }

                }
                 , () => CanExecute);
            }
        }



        public DelegateCommand ViewPdfCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    try
                    {

                        // The address is Constants.ImageUrl followed by a fixed export path and
                        // the message id, e.g. MessageId 42 ends the query with mailid=42; it
                        // opens in the platform's preferred browser with the page title shown.
                        await Browser.OpenAsync(Constants.ImageUrl + "dornetor/home/SuspeciousVehicleExport?mailid=" + MessageId.ToString(), new BrowserLaunchOptions
                        {
                            LaunchMode = BrowserLaunchMode.SystemPreferred,
                            TitleMode = BrowserTitleMode.Show,
                            PreferredToolbarColor = (System.Drawing.Color)Xamarin.Forms.Color.AliceBlue,
                            PreferredControlColor = (System.Drawing.Color)Xamarin.Forms.Color.Violet
                        });
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {
                        CanExecute = true;
                    }

                }
                 , () => CanExecute);
            }
        }


        public DelegateCommand<ImageSource> ImageCommand
        {
            get
            {
                // The tapped image's source is passed to ImagePage together with a localized
                // title.
                return new DelegateCommand<ImageSource>(async x =>
                {


                    try
                    {
                        CanExecute = false;
                        NavigationParameters obj = new NavigationParameters();
                        obj.Add("Image", x);
                        obj.Add("Title", AppResources.Image);
                        await _navigationService.NavigateAsync("ImagePage", obj);
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {
                        CanExecute = true;
                    }


                }, z => CanExecute);
            }
        }

        /// <summary>
        /// Prism calls this when the page is reached; as async void its caller does not wait, so
        /// the whole body sits in a try whose catch clears IsBusy and shows a generic failure
        /// alert.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            try
            {

                // A non-empty parameter set means the message list opened this page with the
                // selected item and its MessageType; an empty set is treated as an opening from a
                // notification.
                if (parameters.Count != 0)
                {
                    var obj = parameters["obj"] as MessageListModel;
                    TitleX = obj.Title;
                    Nots = obj.Body;
                    MessageId = obj.MailID;
                    var messageType = parameters["MessageType"] as string;
                    // MessageType "0" is the inbox case: the other party shown is the sender and
                    // the date label reads received; any other value shows the recipient with the
                    // send-date caption.
                    UserType = messageType == "0" ? AppResources.From : AppResources.To;
                    To = messageType == "0" ? obj.DisplaySendBy : obj.DisplaySendTo;
                    SendDate = messageType == "0" ? "Received Date" : AppResources.SendDate;
                    ContactNumber = obj.ContactNo;
                    Date = obj.strSendDate;
                    // Missing coordinates become 0, and a latitude of exactly 0 hides the location
                    // button whatever the longitude, e.g. latitude 0 with longitude 35 shows no
                    // button.
                    Latitude = Convert.ToDouble(obj?.Latitude ?? 0);
                    Longitude = Convert.ToDouble(obj?.Longitude ?? 0);
                    IsViewLoaction = Latitude == 0 ? false : true;
                    IsContactNumber = obj.ContactNo == null ? false : true;
                    // Only unread inbox messages are marked read; sent messages never call
                    // ReadMessages from this branch.
                    if (!obj.IsRead && messageType=="0")
                    {
                        ReadMessages();
                    }
                    TackImage = new ObservableCollection<ImageModel>();
                    // IsImage mirrors whether the message has any image paths.
                    if (obj.ImagePath.Count > 0)
                    {
                        IsImage = true;
                        foreach (var item in obj?.ImagePath)
                        {
                            TackImage.Add(new ImageModel { ImageSource = item });
                        }
                    }
                    else
                        IsImage = false;
                    // The PDF button appears only on an exact title match; otherwise IsPdfButton
                    // keeps its default false.
                    if (obj.Title == "Suspicious vehicle")
                        IsPdfButton = true;

                }
                //coming from notification
                else
                {
                    IsBusy = true;
                    // The id stored from the notification goes through Convert.ToInt32, so a value
                    // it cannot convert throws into the catch block.
                    MessageId = Convert.ToInt32(NotificationClass.Id);
                    // Fetches by id for the stored UserID, with page 0, size 20 and type 0; only
                    // the first returned item is used, so an empty Data list throws into the catch
                    // block.
                    var result = await webServiceManager.GetMessages(Preferences.Get("UserID", 0), 0, 20, 0, MessageId);
                    IsBusy = false;
                    if (result.ErrorCode == 0)
                    {
                        // Marked read as soon as the fetch succeeds, without checking IsRead.
                        ReadMessages();
                        var obj = result.Data[0];
                        TitleX = obj.Title;
                        Nots = obj.Body;
                        MessageId = obj.MailID;
                        // Always laid out as an incoming message: the sender goes into To under
                        // the From label, while SendDate keeps its default caption.
                        To = obj.From;
                        UserType = AppResources.From;
                        Date = obj.strSendDate;
                        Latitude = Convert.ToDouble(obj?.Latitude ?? 0);
                        Longitude = Convert.ToDouble(obj?.Longitude ?? 0);
                        IsViewLoaction = Latitude == 0 ? false : true;
                        TackImage = new ObservableCollection<ImageModel>();
                        IsViewLoaction = Latitude == 0 ? false : true;
                        ContactNumber = obj.ContactNo;
                        // Here the contact row depends on TypeID being 1 or 6 rather than on
                        // ContactNo being present, and IsPdfButton is not set in this branch.
                        if (obj.TypeID == 1 || obj.TypeID == 6)
                            IsContactNumber = true;
                        if (obj.ImagePath.Count > 0)
                        {
                            IsImage = true;
                            foreach (var item in obj?.ImagePath)
                            {
                                TackImage.Add(new ImageModel { ImageSource = item });
                            }
                        }
                        else
                            IsImage = false;
                    }
                    else
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, result.ErrorMessage, null, null), true);
                    }
                }
            }
            catch (Exception)
            {
                IsBusy = false;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong, null, null), true);
            }
        }

        /// <summary>
        /// The read call runs on a thread-pool task that is not awaited, so the caller continues at
        /// once and failures are not observed; on ErrorCode 0 it sets MessageUpdate.
        /// </summary>
        public void ReadMessages()
        {
            Task.Run(async () =>
            {
                var result = await webServiceManager.ReadMessage(MessageId.ToString());
                if (result.ErrorCode == 0)
                {
                    Preferences.Set("MessageUpdate", true);
                }
            });

        }

        public DelegateCommand CallCommand
        {
            get => new DelegateCommand(() =>
            {
                // Passes ContactNumber to the platform phone dialer.
                PhoneDialer.Open(ContactNumber);
            });
        }
    }
}
