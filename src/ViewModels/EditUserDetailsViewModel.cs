/*
 * Backs a profile-editing screen. Initialize copies a UserDetailsModel, received under the "obj"
 * navigation key, into bindable properties and loads the country list. UpdateCommand then sends
 * the edited values back through WebServiceManager.UpdateUserProfile. Validation lives in the
 * property getters: reading FName, LName, Address, PostCode, Email, PhoneNo or WatchOrganizer
 * recomputes the matching Is* flag, which is true while that field is in error. PostCode and Email
 * also choose the text for their *Message property. Picking a country looks up its id, fetches its
 * dialling prefix into CountryCode and clears the organizer choice. After a successful update the
 * prefixed emergency numbers are stored in CommanHelper for the emergency screen to dial.
 */
using Prism.Commands;
using Prism.Navigation;
using Prism.Services.Dialogs;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using rentaLix.Popup;
using rentaLix.ServiceConfiguration;
using PrisaNex.AppResource;
using PrisaNex.Model;
using Xamarin.Essentials;

namespace rentaLix.ViewModels
{
    public class EditUserDetailsViewModel : ViewModelBase
    {
        WebServiceManager webServiceManager;
        INavigationService _navigationService;
        /// <summary>
        /// Each editable field pairs a backing string with an Is* flag that is true while the field
        /// is in error, and most also have a message field preset to the prompt for an empty value.
        /// </summary>
        string countryCode; bool _IsCountryCode; 
        string fname; bool _IsFName; string _FNameMessage = AppResources.EnterFirstName;
        string lname; bool _IsLName; string _LNameMessage = AppResources.EnterLastName;
        string address; bool _IsAddress; string _AddressMessage = AppResources.enterAddress;
        string country;
        string postcode; bool _IsPostCode; string _PostCodeMessage = AppResources.EnterPostCode;
        string _Email; bool _IsEmail; string _EmailMessage = AppResources.PleaseEnterEmail;
        string phoneNo; bool _IsPhoneNo; string _PhoneNoMessage = AppResources.PleaseEnterMobileNumber;
        string _EmergencyNo1; bool _IsEmergencyNo1; string _EmergencyNo1Message = AppResources.PleaseEnterEmergencyNumber;
        string _EmergencyNo2; bool _IsEmergencyNo2; string _EmergencyNo2Message = AppResources.PleaseEnterEmergencyNumber;
        string watchOrganizer; bool _IsWatchOrganizer; string _WatchOrganizerMessage = AppResources.PleaseEnterWatchOrganizerId;

        /// <summary>
        /// Filled from the country service; CountryCommand treats null as not yet loaded and
        /// reloads instead of opening the picker.
        /// </summary>
        ObservableCollection<ItemModel> countryList;

        /// <summary>
        /// Upper-cases only the first character and leaves the rest as typed, so "john" gives
        /// "John" and "mcDONALD" gives "McDONALD". A one-character string goes through ToUpper
        /// whole ("a" gives "A"), an empty string comes back empty and null stays null.
        /// </summary>
        public string ToTitleCase(string str)
        {
            if (str == null)
            {
                return null;
            }
            else
            {
                if (str.Length > 1)
                    return char.ToUpper(str[0]) + str.Substring(1);
            }
            return str.ToUpper();

        }
        /// <summary>
        /// Starts a country-list load without awaiting it, so CountryList may still be null when
        /// the page first appears; Initialize loads it again when it receives a user.
        /// </summary>
        public EditUserDetailsViewModel(INavigationService navigationService) : base(navigationService)
        {

            webServiceManager = new WebServiceManager();
            _navigationService = navigationService;
            GetCountry();
        }
        public string CountryCode
        {
            get { return countryCode; }
            set
            {
                SetProperty(ref countryCode, value);
            }
        }
        /// <summary>
        /// Set to true whenever a prefix is assigned from the user record or from the country-code
        /// service; nothing in this class sets it back to false.
        /// </summary>
        public bool IsCountryCode
        {
            get { return _IsCountryCode; }
            set
            {
                SetProperty(ref _IsCountryCode, value);
            }
        }

        public string FName
        {
            get
            {
                // Reading the name also validates it: whitespace-only text sets IsFName to true,
                // any other non-null text clears it, and null leaves the flag unchanged, which is
                // why UpdateCommand tests for null separately.
                if (fname != null)
                {
                    IsFName = string.IsNullOrEmpty(fname.Trim()) ? true : false;
                }
                // Bindings see the capitalised form, and because UpdateCommand reads FName through
                // this getter, the capitalised form is what gets sent to the server.
                return ToTitleCase(fname);
            }
            set
            {
                SetProperty(ref fname, value);
            }
        }
        public string FNameMessage
        {
            get
            { return _FNameMessage; }
            set
            {
                SetProperty(ref _FNameMessage, value);
            }
        }
        public bool IsFName
        {
            get { return _IsFName; }
            set
            {
                SetProperty(ref _IsFName, value);
            }
        }

        public string LName
        {
            get
            {
                // Same rule as FName: the flag comes from the trimmed value and the name is
                // returned with its first letter capitalised.
                if (lname != null)
                {
                    IsLName = string.IsNullOrEmpty(lname.Trim()) ? true : false;
                }
                return ToTitleCase(lname);
            }
            set
            {
                SetProperty(ref lname, value);
            }
        }

        public bool IsLName
        {
            get { return _IsLName; }
            set
            {
                SetProperty(ref _IsLName, value);
            }
        }
        public string LNameMessage
        {
            get
            { return _LNameMessage; }
            set
            {
                SetProperty(ref _LNameMessage, value);
            }
        }

        public string Address
        {
            get
            {

                // The address is validated and capitalised the same way; only the first character
                // can change, so "12 high st" comes back unchanged because it starts with a digit.
                if (address != null)
                {
                    IsAddress = string.IsNullOrEmpty(address.Trim()) ? true : false;
                }
                return ToTitleCase(address);

            }
            set
            {
                SetProperty(ref address, value);
            }
        }
        public bool IsAddress
        {
            get { return _IsAddress; }
            set
            {
                SetProperty(ref _IsAddress, value);
            }
        }
        public string AddressMessage
        {
            get
            { return _AddressMessage; }
            set
            {
                SetProperty(ref _AddressMessage, value);
            }
        }
        public string Country
        {
            get
            {
                return country;
            }
            set
            {
                SetProperty(ref country, value);
            }
        }
        public string PostCode
        {
            get
            {

                if (postcode != null)
                {
                    // This first assignment is always overwritten by one of the three branches
                    // below.
                    IsPostCode = string.IsNullOrEmpty(postcode.Trim()) ? true : false;

                    // Whitespace-only input is caught here before the pattern, which itself allows
                    // spaces, so "   " gets the empty-field message rather than passing as valid.
                    if (string.IsNullOrWhiteSpace(postcode) || string.IsNullOrEmpty(postcode))
                    {
                        IsPostCode = true;
                        PostCodeMessage = AppResources.PleaseEnterPostCode;
                    }
                    else if (System.Text.RegularExpressions.Regex.IsMatch(postcode, "^[ 0-9a-zA-Z]+$"))
                    {
                        // Reached when the text has only letters, digits and spaces, as in "AB1
                        // 2CD"; the message is left untouched because the flag is off.
                        IsPostCode = false;
                    }
                    else
                    {
                        // Any other character, such as the hyphen in "AB1-2CD", marks the field
                        // invalid with the format message instead of the empty-field one.
                        IsPostCode = true;
                        PostCodeMessage = AppResources.PleaseEnterValidPostCode;
                    }

                }
                return postcode;
            }
            set
            {
                SetProperty(ref postcode, value);
            }
        }
        public bool IsPostCode
        {
            get { return _IsPostCode; }
            set
            {
                SetProperty(ref _IsPostCode, value);
            }
        }
        public string PostCodeMessage
        {
            get
            { return _PostCodeMessage; }
            set
            {
                SetProperty(ref _PostCodeMessage, value);
            }
        }
        public string Email
        {
            get
            {
                if (_Email != null)
                {
                    if (string.IsNullOrWhiteSpace(_Email) || string.IsNullOrEmpty(_Email))
                    {
                        // Blank or whitespace-only input gets the empty-field message.
                        IsEmail = true;
                        EmailMessage = AppResources.PleaseEnterEmail;
                    }
                    else if (System.Text.RegularExpressions.Regex.IsMatch(_Email, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    {
                        IsEmail = false;
                    }
                    else
                    {
                        // Non-blank text that fails the pattern keeps the flag on and switches to
                        // the invalid-format message.
                        IsEmail = true;
                        EmailMessage = AppResources.PleaseenteryourvalidEmail;
                    }

                }
                return _Email;
            }
            set
            {
                SetProperty(ref _Email, value);
            }
        }
        public bool IsEmail
        {
            get { return _IsEmail; }
            set
            {
                SetProperty(ref _IsEmail, value);
            }
        }

        public string EmailMessage
        {
            get
            { return _EmailMessage; }
            set
            {
                SetProperty(ref _EmailMessage, value);
            }
        }

        public string PhoneNo
        {
            get
            {
                if (phoneNo != null)
                {
                    // Only emptiness is checked for the mobile number; any non-blank text clears
                    // IsPhoneNo.
                    IsPhoneNo = string.IsNullOrEmpty(phoneNo.Trim()) ? true : false;
                }
                return phoneNo;
            }
            set
            {
                SetProperty(ref phoneNo, value);
            }
        }
        public bool IsPhoneNo
        {
            get { return _IsPhoneNo; }
            set
            {
                SetProperty(ref _IsPhoneNo, value);
            }
        }
        public string PhoneNoMessage
        {
            get
            { return _PhoneNoMessage; }
            set
            {
                SetProperty(ref _PhoneNoMessage, value);
            }
        }
        /// <summary>
        /// Unlike the fields above, the emergency numbers get no getter validation and
        /// UpdateCommand does not check them; IsEmergencyNo1 and IsEmergencyNo2 are not set
        /// anywhere in this class.
        /// </summary>
        public string EmergencyNo1
        {
            get
            {
                return _EmergencyNo1;
            }
            set
            {
                SetProperty(ref _EmergencyNo1, value);
            }

        }
        
        public bool IsEmergencyNo1
        {
            get { return _IsEmergencyNo1; }
            set
            {
                SetProperty(ref _IsEmergencyNo1, value);
            }
        }
        public string EmergencyNo1Message
        {
            get
            { return _EmergencyNo1Message; }
            set
            {
                SetProperty(ref _EmergencyNo1Message, value);
            }
        }
        public string EmergencyNo2
        {
            get
            {
                return _EmergencyNo2;
            }
            set
            {
                SetProperty(ref _EmergencyNo2, value);
            }

        }

        public bool IsEmergencyNo2
        {
            get { return _IsEmergencyNo2; }
            set
            {
                SetProperty(ref _IsEmergencyNo2, value);
            }
        }
        public string EmergencyNo2Message
        {
            get
            { return _EmergencyNo2Message; }
            set
            {
                SetProperty(ref _EmergencyNo2Message, value);
            }
        }
        public string WatchOrganizer
        {
            get
            {
                if (watchOrganizer != null)
                {
                    // Sets IsWatchOrganizer from emptiness, but UpdateCommand leaves this flag out
                    // of its gate, so an empty organizer does not block saving.
                    IsWatchOrganizer = string.IsNullOrEmpty(watchOrganizer.Trim()) ? true : false;
                }
                return watchOrganizer;
            }
            set
            {
                SetProperty(ref watchOrganizer, value);
            }
        }
        public bool IsWatchOrganizer
        {
            get { return _IsWatchOrganizer; }
            set
            {
                SetProperty(ref _IsWatchOrganizer, value);
            }
        }
        public string WatchOrganizerMessage
        {
            get
            { return _WatchOrganizerMessage; }
            set
            {
                SetProperty(ref _WatchOrganizerMessage, value);
            }
        }
        public ObservableCollection<ItemModel> CountryList
        {
            get { return countryList; }
            set
            {
                SetProperty(ref countryList, value);
            }
        }
        public override async void Initialize(INavigationParameters parameters)
        {
            // An empty parameter set loads nothing. Otherwise the "obj" entry is expected to be a
            // UserDetailsModel, as EmergencyTapPageViewModel sends when its profile check fails.
            if (parameters.Count != 0)
            {
                IsBusy = true;

                UserDetailsModel user = parameters["obj"] as UserDetailsModel;
                FName = user.FName;
                LName = user.LName;
                Address = user.Address;
                PostCode = user.PostCode;
                Country = user.CountryName;
                IsCountryCode = true;
                CountryCode = user.CountryCodePreFix;
                Email = user.Email;
                PhoneNo = user.MobileNumber;
                EmergencyNo1 = user.EmergencyNo1;
                EmergencyNo2 = user.EmergencyNo2;
                // The organizer text and OrganizationName both take the record's Organisation
                // value; OrganizationCode and countryId are what UpdateCommand later sends.
                WatchOrganizer = user.Organisation;
                OrganizationCode = user.OrganisationCode;
                OrganizationName = user.Organisation;
                countryId = user.CountryId;
                // Reloads the country list so CountryCommand can map a picked name to its id,
                // since the constructor's earlier load may not have finished.
                await GetCountry();
                IsBusy = false;
            }
        }
        /// <summary>
        /// Loads the countries into CountryList, assigning result.Data even when the call reports
        /// failure, and shows the service's error message in that case. An exception gets a generic
        /// failure popup instead. IsBusy is cleared before any popup is pushed.
        /// </summary>
        private async Task GetCountry()
        {
            try
            {
                IsBusy = true;

                WebServiceResult<ObservableCollection<ItemModel>> result = await webServiceManager.GetCountry();
                IsBusy = false;
                CountryList = result.Data;
                if (!result.IsSuccess) await PopupNavigation.Instance.PushAsync(new rentaLix.GlobalPopUpAndLoading.AlertPop_Up(AppResources.Failed, result.ErrorMessage));
            }
            catch (Exception e)
            {
                IsBusy = false;
                await PopupNavigation.Instance.PushAsync(new rentaLix.GlobalPopUpAndLoading.AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong));
            }

        }
        /// <summary>
        /// A new command is built on every read of this property. The picker opens only when
        /// OrganizationList has entries, and its callback writes the chosen text into
        /// WatchOrganizer.
        /// </summary>
        public DelegateCommand WatchOrganizerCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    if (OrganizationList.Count > 0)
                        await PopupNavigation.Instance.PushAsync(new WatchOrgPopup(OrganizationList.ToList(), x =>
                        {
                            WatchOrganizer = x;
                        }));
                });

            }
        }
        public DelegateCommand CountryCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    if (CountryList == null) { GetCountry(); return; } // the list did not load: load it again
                    await PopupNavigation.Instance.PushAsync(new CountryPopUp(CountryList.ToList(), async x =>
                    {
                        Country = x;
                        // The picker returns only display text, so the id is found by matching
                        // Text against CountryList and parsing the item's Value as an int; an item
                        // with Text "Kenya" and Value "12" gives countryId 12.
                        countryId = int.Parse(CountryList.Where(y => y.Text == Country).FirstOrDefault().Value);
                        await GetCountryCode(countryId);
                        // Clears the organizer selection and its list once the country changes, so
                        // an organizer picked under the previous country is not sent with the new
                        // countryId.
                        WatchOrganizer = null;
                        OrganizationList.Clear();
                    }));

                });

            }
        }
        /// <summary>
        /// Fetches the dialling prefix for a country id and uses the Text of the first returned
        /// item as CountryCode. On a reported failure CountryCode and IsCountryCode keep their
        /// previous values and no message is shown. An exception shows the generic failure popup.
        /// </summary>
        private async Task GetCountryCode(int? x)
        {
            try
            {
                IsBusy = true;
                LoadingText = AppResources.SearchingCountryCode;
                WebServiceResult<List<CSelectItem>> result = await webServiceManager.CountryCode(x);
                IsBusy = false;
                if (result.IsSuccess)
                {
                    IsCountryCode = true;
                    CountryCode = result.Data[0].Text;
                }
            }
            catch (Exception e)
            {
                IsBusy = false;
                await PopupNavigation.Instance.PushAsync(new rentaLix.GlobalPopUpAndLoading.AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong));
            }
        }
        public DelegateCommand UpdateCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    // Each field is read through its getter, which first recomputes its flag, so
                    // Email and PostCode are checked for format here as well as emptiness; these
                    // explicit checks cover the null values that the getters skip.
                    if (string.IsNullOrEmpty(FName?.Trim()))
                    {
                        IsFName = true;
                    }
                    if (string.IsNullOrEmpty(LName?.Trim()))
                    {
                        IsLName = true;
                    }
                    if (string.IsNullOrEmpty(Address?.Trim()))
                    {
                        IsAddress = true;
                    }
                    if (string.IsNullOrEmpty(PostCode?.Trim()))
                    {
                        IsPostCode = true;
                    }
                    if (string.IsNullOrEmpty(PhoneNo?.Trim()))
                    {
                        IsPhoneNo = true;
                    }
                    if (string.IsNullOrEmpty(Email?.Trim()))
                    {
                        IsEmail = true;
                    }
                    // Any flag still on stops the save before the server is called; the emergency
                    // numbers and WatchOrganizer are not part of this gate.
                    if (IsFName || IsLName || IsEmail || IsAddress || IsPostCode || IsPhoneNo)
                    {
                        return;
                    }
                    IsBusy = true;
                    // UserID and CreatedBy both come from the stored "UserID" preference, which
                    // falls back to 0 when none is stored.
                    WebServiceResult<UserDetailsModel> result =
                        await webServiceManager.UpdateUserProfile(new UserDetailsModel()
                        {
                            CreatedBy = Preferences.Get("UserID", 0),
                            AppName = AppNames.PrisaNex,
                            UserID = Preferences.Get("UserID", 0),
                            FName = FName,
                            LName = LName,
                            Email = Email,

                            CountryId = countryId,
                            PostCode = PostCode,
                            MobileNumber = PhoneNo,
                            EmergencyNo1 = EmergencyNo1,
                            EmergencyNo2 = EmergencyNo2,
                            Address = Address,
                            WatchOrganizer = WatchOrganizer,
                            OrganisationCode = OrganizationCode
                        });
                    IsBusy = false;
                    // Success is judged by ErrorCode 0 rather than by IsSuccess.
                    if (result.ErrorCode == 0)
                    {
                        Preferences.Set("UserUpdate", true);
                        // The emergency screen dials CommanHelper.EmergencyNo1, so the numbers are
                        // stored with the country prefix in front: CountryCode "+44" and
                        // EmergencyNo1 "123456" give "+44123456".
                        rentaLix.Helpers.CommanHelper.EmergencyNo1 = CountryCode + EmergencyNo1;
                        rentaLix.Helpers.CommanHelper.EmergencyNo2 = CountryCode + EmergencyNo2;
                        await PopupNavigation.Instance.PushAsync(new rentaLix.GlobalPopUpAndLoading.AlertPop_Up(AppResources.Success, AppResources.profileisupdated, () =>
                        {
                            // Navigation back happens only when the success popup's callback runs,
                            // not straight after the save.
                            _navigationService.GoBackAsync();
                        }));
                    }
                    else
                    {

                        // On any other error code the page stays open and shows the server's
                        // message.
                        await PopupNavigation.Instance.PushAsync(new rentaLix.GlobalPopUpAndLoading.AlertPop_Up(AppResources.Alert, result.ErrorMessage));
                    }
                });
            }
        }

    }
}
