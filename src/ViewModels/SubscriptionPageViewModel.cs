/*
 * Drives a subscription page that lists packages from the web service, shows local store prices
 * for them, and lets the user buy one in-app or redeem an access key. On navigation, GetData loads
 * the package list into _ItemOld; OnNavigatedTo then merges store prices into it, sets each row's
 * visibility from the incoming PackageID and publishes the list as Items. A purchase runs in
 * order: pre-payment call, store purchase, post-payment call, then the summary properties feed the
 * confirmation view. IsBusy is raised and lowered around each awaited call.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Prism.Mvvm;
using Prism.Commands;
using Prism.Navigation;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using rentaLix.GlobalPopUpAndLoading;
using PrisaNex.Model;
using Plugin.InAppBilling;
using System.Net.Http;
using rentaLix.ServiceConfiguration;
using PrisaNex.AppResource;

namespace rentaLix.ViewModels
{
    public class SubscriptionPageViewModel : ViewModelBase
    {
        INavigationService _navigationService;

        /// <summary>
        /// Backing field for Items; assigned from _ItemOld at the end of OnNavigatedTo.
        /// </summary>
        private ObservableCollection<SubscriptionModel> _Items;
        WebServiceManager webServiceManager;

        bool isContentView;
        /// <summary>
        /// Set only after a successful post-payment call, to switch the page to the purchase
        /// summary.
        /// </summary>
        public bool IsContentView { get => isContentView; set => SetProperty(ref isContentView, value); }

        string packageName;
        public string PackageName { get => packageName; set => SetProperty(ref packageName, value); }

        string paidAmount;
        public string PaidAmount { get => paidAmount; set => SetProperty(ref paidAmount, value); }

        private string _PackageDisplayName;
        public string PackageDisplayName { get => _PackageDisplayName; set => SetProperty(ref _PackageDisplayName, value); }

        string strSubscriptionUpto;
        public string StrSubscriptionUpto { get => strSubscriptionUpto; set => SetProperty(ref strSubscriptionUpto, value); }

        string toolCanBeAdded;
        public string ToolCanBeAdded { get => toolCanBeAdded; set => SetProperty(ref toolCanBeAdded, value); }

        /// <summary>
        /// Absolute navigation, so the home page replaces the whole navigation stack.
        /// </summary>
        public DelegateCommand DoneCommand => new DelegateCommand(async () =>
        {
            await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/HomePage");
        });

        private string _AccessCode;
        /// <summary>
        /// Besides returning the value, this getter raises IsAccessCode whenever the key is
        /// non-null but empty or whitespace, such as "  ". A null key leaves the flag unchanged.
        /// </summary>
        public string AccessCode { get {
                if(_AccessCode!=null)
                {
                    IsAccessCode = string.IsNullOrEmpty(_AccessCode.Trim()) ? true : false;
                }
                return _AccessCode; 
            } set => SetProperty(ref _AccessCode, value); }

        private bool _IsAccessCode;
        public bool IsAccessCode { get => _IsAccessCode; set => SetProperty(ref _IsAccessCode, value); }

        /// <summary>
        /// Used as the default text while IsAccessCode is raised.
        /// </summary>
        private string _IsAccessCodeMessage= "Please enter Access Key";
        public string IsAccessCodeMessage { get => _IsAccessCodeMessage; set => SetProperty(ref _IsAccessCodeMessage, value); }

        /// <summary>
        /// Takes the tapped package row. Its PackageName must already be a store product id, which
        /// OnNavigatedTo sets for matched rows, because it is lower-cased and sent to the store.
        /// </summary>
        public DelegateCommand<SubscriptionModel> GoogleCommand => new DelegateCommand<SubscriptionModel>(async (x) =>
        {
            try
            {
                // The pre-payment record has no store data yet; it goes to the server before the
                // store is contacted.
                var payment = new PaymentModel
                {
                    CreatedBy = (Preferences.Get("UserID", 0)),
                    PaymentMethod = "Google",
                    Currency = "GBP",
                    UserName = (Preferences.Get("Username", "")),
                    PackageID = x.ToolAppPackageID,
                    Amount = x.PackagePrice,
                };

                // On iOS the payment method is relabelled; the amount stays the row's price.
                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                {
                    payment.PaymentMethod = "Apple";
                    payment.Amount = x.PackagePrice;
                }
                IsBusy = true;
                var resultFromPPApi = await webServiceManager.PrePaymentApi(payment);
                IsBusy = false;
                // Error code 0 continues to the store; code 2 sends the user to login; any other
                // code ends the command without a message.
                if (resultFromPPApi.ErrorCode == 0)
                {
                    var productId = x.PackageName.ToLower();
                    try
                    {
                        // Passing true to ConnectAsync asks for a billing connection that supports
                        // purchasing. If it fails, the finally block still disconnects.
                        if (await CrossInAppBilling.Current.ConnectAsync(true))
                        {
                            var userName = Preferences.Get("Username", "");

                            IsBusy = true;
                            // The user id string goes in the payload argument of the purchase
                            // call.
                            var purchase = await CrossInAppBilling.Current.PurchaseAsync(productId, ItemType.InAppPurchase, userName, Preferences.Get("UserID", 0).ToString());

                            IsBusy = false;
                            // A null purchase means nothing was bought, so no post-payment call is
                            // made.
                            if (purchase != null)
                            {
                                // Currency is the first character of the localized price, for
                                // example "£4.99" gives "£". Intent carries the store purchase
                                // token.
                                var paymentDetail = new PaymentModel
                                {
                                    CreatedBy = (Preferences.Get("UserID", 0)),
                                    PaymentMethod = "Google",
                                    Amount = x.PackagePrice,
                                    Currency = x.PackagePrice.Substring(0,1),
                                    UserName = (Preferences.Get("Username", "")),
                                    State = purchase.State.ToString(),
                                    Id = purchase.Id,
                                    CreateTime = purchase.TransactionDateUtc.ToString(),
                                    Intent = purchase.PurchaseToken,
                                    PackageID = x.ToolAppPackageID,
                                };

                                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                                {
                                    paymentDetail.PaymentMethod = "Apple";
                                }

                                IsBusy = true;

                                var resultFromPostPaymentApi = await webServiceManager.PostPaymentApi(paymentDetail);


                                IsBusy = false;
                                if (resultFromPostPaymentApi.ErrorCode == 0)
                                {
                                    IsContentView = true;
                                    PackageName = resultFromPostPaymentApi.Data.PackageName;
                                    StrSubscriptionUpto = resultFromPostPaymentApi.Data.strSubscriptionUpto;
                                    // The commercial product id always shows "Unlimited"; other
                                    // packages show the count returned by the server.
                                    ToolCanBeAdded = productId == "commercialprisanex" ? "Unlimited" : resultFromPostPaymentApi.Data.ToolCanBeAdded.ToString();
                                    // Joins the price's first character, a space and the server's
                                    // amount: "£4.99" with PaidAmount 4.99 gives "£ 4.99".
                                    PaidAmount = (x.PackagePrice.Substring(0,1) + ' '+resultFromPostPaymentApi.Data.PaidAmount);
                                    PackageDisplayName = resultFromPostPaymentApi.Data.PackageName;
                                }
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        IsBusy = false;
                        Console.WriteLine(ex.Message);

                    }
                    finally
                    {
                        IsBusy = false;
                        await CrossInAppBilling.Current.DisconnectAsync();
                    }
                }
                else if (resultFromPPApi.ErrorCode == 2)
                {
                    // Absolute navigation to the login page, clearing the stack.
                    await _navigationService.NavigateAsync("/LoginPage");
                }
            }
            catch (Exception)
            {
                IsBusy = false;
            }
        }, (CanExecute) =>
        {
            return !IsBusy;
        });

        public SubscriptionPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;

            webServiceManager = new WebServiceManager();


        }

        public ObservableCollection<SubscriptionModel> Items
        {
            get => _Items;
            set => SetProperty(ref _Items, value);
        }

        /// <summary>
        /// Clears Items, then loads the package list into _ItemOld rather than Items. OnNavigatedTo
        /// must finish the price merge before the list is published.
        /// </summary>
        public async Task GetData()
        {
            try
            {
                Items = new ObservableCollection<SubscriptionModel>();

                IsBusy = true;
                var result = await webServiceManager.TackUserPackage();

                IsBusy = false;
                if (result.ErrorCode == 0)
                {
                    _ItemOld = result.Data;
                }
                else
                {
                    // A server error shows a popup, and _ItemOld keeps its previous value, which
                    // is null on first load.
                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, result.ErrorMessage), true);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Highest package id the rows are compared against. Null when no navigation parameters
        /// arrive.
        /// </summary>
        public int? packageid { get; set; }
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // When parameters exist, PackageID is read as a nullable int; a non-int value
                // gives null.
                if(parameters.Count > 0)
                {
                    packageid = parameters["PackageID"] as int?;
                }
                // Must complete before the merge below, which reads _ItemOld.
                await GetData();

                // Only these product ids are requested from the store, so other rows keep their
                // server price.
                var productIds = new string[] { "tradesmanprisanex", "commercialprisanex" };
                
                await CrossInAppBilling.Current.ConnectAsync(true);
                var products = await CrossInAppBilling.Current.GetProductInfoAsync(ItemType.InAppPurchase,productIds);

                // For each store product, a matching row (case-insensitive name) takes the
                // localized price and the exact product id. TotalAssetsAdded is recomputed for
                // every row on each pass, so it stays unset if the store returns no products.
                foreach (var item in products)
                {
                    // The null-conditional count makes the loop run zero times when _ItemOld is
                    // null.
                    for(int i = 0; i < _ItemOld?.Count; i++)
                    {
                        if (_ItemOld[i].PackageName?.ToLower() == item.ProductId)
                        {
                            _ItemOld[i].PackagePrice = item.LocalizedPrice;
                            _ItemOld[i].PackageName = item.ProductId;
                        }
                        if(_ItemOld[i].PackageName?.ToLower() == "commercialprisanex")
                        {
                            _ItemOld[i].TotalAssetsAdded = "Unlimited";
                        }
                        else
                        {
                            _ItemOld[i].TotalAssetsAdded = _ItemOld[i].TotalAssets.ToString();
                        }
                    }
                }

                // A row is flagged visible when its id is at most packageid. With packageid 2, ids
                // 1 and 2 are visible and 3 is not. A null packageid makes every comparison false,
                // hiding all rows.
                for(int i = 0; i < _ItemOld?.Count; i++)
                {
                    if (_ItemOld[i].ToolAppPackageID <= packageid)
                    {
                        _ItemOld[i].IsVisible = true;
                    }
                    else
                    {
                        _ItemOld[i].IsVisible = false;
                    }
                }

                // Publishes the merged list in one assignment, so the UI gets one change
                // notification.
                Items = _ItemOld;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }


        /// <summary>
        /// Holds the server list while store prices and visibility are merged into it.
        /// </summary>
        private ObservableCollection<SubscriptionModel> _ItemOld;

        public DelegateCommand Update_Subscription_ByCode_Command => new DelegateCommand(async () =>
        {
            // Only null or empty is rejected here. A whitespace key is sent to the server, though
            // reading AccessCode still raises IsAccessCode.
            if (string.IsNullOrEmpty(AccessCode))
            {
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, "Please enter Access Key"), true);
                IsAccessCode = true;
                return;
            }

            var accessCodeModel = new UserAccessCodeModel
            {
                AccessCode = (AccessCode),
                UsedBy = (Preferences.Get("UserID", 0)),
            };
            // UsedBy falls back to 0 when no user id is stored.
            var result = await webServiceManager.UpdatePackageByAccessCode(accessCodeModel);

            if (result.ErrorCode == 0)
            {
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, 
                    $"Your subscription is updated successfully.", 
                    async () => 
                    {
                        await _navigationService.NavigateAsync("/DashBoardPage/NavigationPage/HomePage");
                    }), true);
            }
            else
            {
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, result.ErrorMessage), true);
            }
        });
    }
}
