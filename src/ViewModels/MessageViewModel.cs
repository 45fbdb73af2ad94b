/*
 * Lists the user's inbox or outbox messages, loaded 20 at a time from the server into ItemList.
 * MessageType selects the box, 0 for inbox and 1 for outbox. InboxCommand and OutboxCommand set it
 * and then go through RefreshCommand, which clears the list and reloads from page 0. Tapping a
 * message passes it and the box type to the details page, and CreateMsgCommand opens the support
 * form.
 */
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.ServiceConfiguration;
using PrisaNex.AppResource;
using PrisaNex.Model;
using Xamarin.Essentials;

namespace rentaLix.ViewModels
{
    public class MessageViewModel : ViewModelBase
    {
        public INavigationService _navigationService;
        WebServiceManager webServiceManager;
        private int _PageIndex=0;

        public int MessageType;
        private int _TotalCount = 20;
        private bool _IsRefresh;

        public static string _CurrentType = AppResources.Inbox;

        public MessageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            webServiceManager = new WebServiceManager();
            // The first load starts without being awaited, so the constructor returns before
            // messages arrive; LoadMessages reports its own errors through popups.
            LoadMessages();
        }

        public int PageIndex { get => _PageIndex; set => SetProperty(ref _PageIndex, value); }


        public int TotalCount { get => _TotalCount; set => SetProperty(ref _TotalCount, value); }

        public bool IsRefresh { get => _IsRefresh; set => SetProperty(ref _IsRefresh, value); }

        /// <summary>
        /// Appends to ItemList rather than replacing it, so a caller wanting a fresh list clears it
        /// first, as RefreshCommand does.
        /// </summary>
        public async Task LoadMessages()
        {
            try
            {

                IsBusy = true;
                LoadingText = AppResources.Pleasewait;
                var result = await webServiceManager.GetMessages(Preferences.Get("UserID", 0), PageIndex, 20, MessageType,0);
                // Chained assignment clears both the pull-to-refresh indicator and the busy
                // overlay before the result is checked.
                IsRefresh= IsBusy = false;
                if (result.ErrorCode == 0)
                {
                    foreach (var item in result?.Data)
                    {
                        ItemList.Add(item);
                    }
                }
                else
                {

                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, result.ErrorMessage, null, null), true);
                }
            }
            catch (Exception)
            {
                IsRefresh = IsBusy = false;
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong, null, null), true);
            }

        }


        public DelegateCommand RefreshCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    // Resets paging to the first page and TotalCount to 20, then reloads the box
                    // selected by the current MessageType.
                    PageIndex = 0;
                    TotalCount = 20;
                    ItemList.Clear();
                    await LoadMessages();
                }
                );
            }
        }

        public DelegateCommand<MessageListModel> TapCommand
        {
            get
            {
                return new DelegateCommand<MessageListModel>(async x =>
                {

                    try
                    {
                        CanExecute = false;
                        NavigationParameters obj = new NavigationParameters();
                        obj.Add("obj", x);
                        // Sent as a string because MessageDetailsPageViewModel compares it with
                        // "0" to choose the inbox layout.
                        obj.Add("MessageType", MessageType.ToString());
                        await _navigationService.NavigateAsync("MessageDetailsPage", obj);
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {
                        CanExecute = true;
                    }
                }
                , z => CanExecute);
            }
        }

        private ObservableCollection<MessageListModel> item = new ObservableCollection<MessageListModel>();
        public ObservableCollection<MessageListModel> ItemList { get => item; set => SetProperty(ref item, value); }

        public DelegateCommand InboxCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // MessageType is set before the refresh so that the reload fetches the newly
                    // selected box.
                    MessageType = 0;
                    RefreshCommand.Execute();
                });
            }
        }

        public DelegateCommand OutboxCommand
        {
            get => new DelegateCommand(() =>
            {
                MessageType = 1;
                RefreshCommand.Execute();
            });
        }

        public DelegateCommand CreateMsgCommand
        {
            get => new DelegateCommand(async () =>
            {
                await _navigationService.NavigateAsync("MessageSupportPage");
            });
        }
    }
}
