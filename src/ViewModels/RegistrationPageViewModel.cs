/*
 * Backs a registration screen: it holds the user's name, email, date of birth, mobile, address,
 * post code, country and occupation, checks them, and sends a signup request through
 * WebServiceManager. Most text properties check themselves inside their getters. Once a value has
 * been assigned, reading it sets a paired Is… error flag and sometimes a message, so a bound view
 * re-reads the flags each time the value changes. Country and occupation are chosen from popup
 * lists; the country list loads when the view model is built, and picking a country starts a
 * second lookup for its code. SignupCommand raises flags for empty fields, stops while any flag is
 * set, then builds a SingupModel and on success stores the username before returning to the root
 * page.
 */
using System;
using System.Collections.Generic;
using Prism.Mvvm;
using Rg.Plugins.Popup.Services;
using PrisaNex.Model;
using PrisaNex.AppResource;
using System.Collections.ObjectModel;
using Prism.Navigation;
using System.Linq;
using System.Text.RegularExpressions;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.ServiceConfiguration;
using Prism.Commands;
using rentaLix.Popup;
using Xamarin.Essentials;
using Prism.DryIoc;
using Newtonsoft.Json;

namespace rentaLix.ViewModels
{
    /// <summary>
    /// For the entered fields, an Is… flag set to true means the field failed its check, and the
    /// matching …Message property holds the text to show; SetProperty only raises a change
    /// notification when the new value differs.
    /// </summary>
    public class RegistrationPageViewModel : ViewModelBase
    {
        INavigationService _navigationService;
        /// <summary>
        /// Created once in the constructor and shared by the country, country-code and signup
        /// calls.
        /// </summary>
        WebServiceManager webServiceManager;
        public RegistrationPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            webServiceManager = new WebServiceManager();
            OrganizationList = new List<CSelectItem>();
            // Neither this push nor GetCountry is awaited, so the constructor returns before
            // CountryList is filled; CountryCommand handles the case where the list is still null.
            PopupNavigation.Instance.PushAsync(new RegistrationPopup());
            GetCountry();

        }


        /// <summary>
        /// Filled by GetCountryCode with the Text of the first item the service returns for the
        /// chosen country.
        /// </summary>
        string countryCode;
        public string CountryCode
        {
            get { return countryCode; }
            set { SetProperty(ref countryCode, value); }
        }


        /// <summary>
        /// Becomes true only after a country-code lookup succeeds; nothing in this class sets it
        /// back to false.
        /// </summary>
        bool _IsCountryCode;
        public bool IsCountryCode
        {
            get { return _IsCountryCode; }
            set { SetProperty(ref _IsCountryCode, value); }
        }

        string _FName;
        public string FName
        {
            get
            {

                // The check is skipped while the field has never been assigned, so an untouched
                // field shows no error until SignupCommand flags it; a value of only spaces counts
                // as empty.
                if (_FName != null)
                {
                    IsFName = string.IsNullOrEmpty(_FName.Trim()) ? true : false;
                };

                // The view reads back the capitalised form, but _FName keeps exactly what was
                // typed.
                return ToTitleCase(_FName);
            }
            set { SetProperty(ref _FName, value); }
        }


        bool _IsFName;
        public bool IsFName
        {
            get { return _IsFName; }
            set { SetProperty(ref _IsFName, value); }
        }
        /// <summary>
        /// Upper-cases only the first character and leaves the rest alone: "smith" becomes "Smith"
        /// and "mcDONALD" becomes "McDONALD". A single character is upper-cased, and empty and null
        /// come back unchanged.
        /// </summary>
        public string ToTitleCase(string str)
        {
            if (str == null)
            {
                return null;
            }
            if (str.Length > 1)
                return char.ToUpper(str[0]) + str.Substring(1);
            return str.ToUpper();
        }


        /// <summary>
        /// The FName getter never changes this, so the "enter first name" text is the only
        /// first-name error shown.
        /// </summary>
        string _FNameMessage = AppResources.EnterFirstName;
        public string FNameMessage
        {
            get { return _FNameMessage; }
            set { SetProperty(ref _FNameMessage, value); }
        }


        string _LName;
        public string LName
        {
            get
            {
                if (_LName != null)
                {
                    IsLName = string.IsNullOrEmpty(_LName.Trim()) ? true : false;
                };
                // Same rule as FName, but SignupCommand sends this capitalised getter value rather
                // than the raw backing field.
                return ToTitleCase(_LName);
            }
            set { SetProperty(ref _LName, value); }
        }


        bool _IsLName;
        public bool IsLName
        {
            get { return _IsLName; }
            set { SetProperty(ref _IsLName, value); }
        }


        string _LNameMessage = AppResources.EnterLastName;
        public string LNameMessage
        {
            get { return _LNameMessage; }
            set { SetProperty(ref _LNameMessage, value); }
        }


        string _Email;
        public string Email
        {
            get
            {

                if (_Email != null)
                {
                    if (string.IsNullOrWhiteSpace(_Email) || string.IsNullOrEmpty(_Email))
                    {
                        IsEmail = true;
                        EmailMessage = AppResources.PleaseEnterEmail;
                    }
                    else
                    {
                        if (Regex.IsMatch(_Email, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
                        {
                            IsEmail = false;
                        }
                        else
                        {
                            IsEmail = true;
                            EmailMessage = AppResources.PleaseenteryourvalidEmail;
                        }
                    }
                }

                return _Email;
            }
            set { SetProperty(ref _Email, value); }
        }


        bool _IsEmail;
        public bool IsEmail
        {
            get { return _IsEmail; }
            set { SetProperty(ref _IsEmail, value); }
        }


        /// <summary>
        /// Starts as the blank-email text; the Email getter switches it between that and the
        /// invalid-format text according to the last check.
        /// </summary>
        string _EmailMessage = AppResources.PleaseEnterEmail;
        public string EmailMessage
        {
            get { return _EmailMessage; }
            set { SetProperty(ref _EmailMessage, value); }
        }


        /// <summary>
        /// Stored as given, with no check in the getter or setter; IsDOB is raised only by
        /// SignupCommand when DOB is empty, and the string is sent unchanged as strDOB.
        /// </summary>
        string _DOB;
        public string DOB
        {
            get { return _DOB; }
            set
            {
                SetProperty(ref _DOB, value);
            }
        }


        bool _IsDOB;
        public bool IsDOB
        {
            get { return _IsDOB; }
            set { SetProperty(ref _IsDOB, value); }
        }


        string _DOBMessage = AppResources.PleaseselectyourDOB;
        public string DOBMessage
        {
            get { return _DOBMessage; }
            set { SetProperty(ref _DOBMessage, value); }
        }


        string _Mobile;
        public string Mobile
        {
            get
            {
                if (_Mobile != null)
                {
                    // Only emptiness is checked here; any non-blank text, digits or not, clears
                    // the flag.
                    IsMobile = string.IsNullOrEmpty(_Mobile.Trim()) ? true : false;
                };

                return _Mobile;
            }
            set
            {
                SetProperty(ref _Mobile, value);
            }
        }


        bool _IsMobile;
        public bool IsMobile
        {
            get { return _IsMobile; }
            set { SetProperty(ref _IsMobile, value); }
        }


        string _MobileMessage = AppResources.MobileNumbervalid;
        public string MobileMessage
        {
            get { return _MobileMessage; }
            set { SetProperty(ref _MobileMessage, value); }
        }


        string _Address;
        public string Address
        {
            get
            {

                if (_Address != null)
                {
                    // SignupCommand never tests IsAddress, so a blank address raises this flag but
                    // does not stop signup.
                    IsAddress = string.IsNullOrEmpty(_Address.Trim()) ? true : false;
                };


                return ToTitleCase(_Address);
            }
            set
            {
                SetProperty(ref _Address, value);
            }
        }


        bool _IsAddress;
        public bool IsAddress
        {
            get { return _IsAddress; }
            set { SetProperty(ref _IsAddress, value); }
        }


        string _AddressMessage = AppResources.enterAddress;
        public string AddressMessage
        {
            get { return _AddressMessage; }
            set { SetProperty(ref _AddressMessage, value); }
        }

        string postcode;
        public string PostCode
        {
            get
            {
                if (postcode != null)
                {
                    if (string.IsNullOrWhiteSpace(postcode) || string.IsNullOrEmpty(postcode))
                    {
                        IsPostCode = true;
                        PostCodeMessage = AppResources.PleaseEnterPostCode;
                    }
                    else
                    {
                        // Letters, digits and spaces only, at least one character: "SW1A 1AA"
                        // passes, while "12-345" fails on the hyphen. A value of only spaces has
                        // already been caught above as blank.
                        if (Regex.IsMatch(postcode, @"^[ 0-9a-zA-Z]+$"))
                        {
                            IsPostCode = false;
                        }
                        else
                        {
                            IsPostCode = true;
                            PostCodeMessage = AppResources.PleaseEnterValidPostCode;
                        }
                    }
                }

                return postcode;

            }
            set
            {
                SetProperty(ref postcode, value);
            }
        }


        bool _IsPostCode;
        public bool IsPostCode
        {
            get { return _IsPostCode; }
            set { SetProperty(ref _IsPostCode, value); }
        }

        /// <summary>
        /// Passed straight into the signup model; neither it nor IsAccessCode is checked before
        /// sending.
        /// </summary>
        string _AccessCode;
        public string AccessCode
        {
            get { return _AccessCode; }
            set { SetProperty(ref _AccessCode, value); }
        }

        bool _IsAccessCode;
        public bool IsAccessCode
        {
            get { return _IsAccessCode; }
            set { SetProperty(ref _IsAccessCode, value); }
        }
        string _IsAccessCodeMessage = "Please enter Access Key";
        public string IsAccessCodeMessage
        {
            get { return _IsAccessCodeMessage; }
            set { SetProperty(ref _IsAccessCodeMessage, value); }
        }


        string _PostCodeMessage = AppResources.EnterPostCode;
        public string PostCodeMessage
        {
            get { return _PostCodeMessage; }
            set { SetProperty(ref _PostCodeMessage, value); }
        }


        string _Country;
        public string Country
        {
            get { return _Country; }
            set { SetProperty(ref _Country, value); }
        }


        string _Occupation;
        public string Occupation
        {
            get { return _Occupation; }
            set { SetProperty(ref _Occupation, value); }
        }


        bool _IsCountry;
        public bool IsCountry
        {
            get { return _IsCountry; }
            set { SetProperty(ref _IsCountry, value); }
        }


        bool _IsOccupation;
        public bool IsOccupation
        {
            get { return _IsOccupation; }
            set { SetProperty(ref _IsOccupation, value); }
        }

        /// <summary>
        /// Starts true so the placeholder label shows; picking a country hides it and shows the
        /// entry holding the chosen name through IsEntryCountry.
        /// </summary>
        bool _IsLabelCountry = true;
        public bool IsLabelCountry
        {
            get { return _IsLabelCountry; }
            set { SetProperty(ref _IsLabelCountry, value); }
        }

        bool _IsLabelOccupation = true;
        public bool IsLabelOccupation
        {
            get { return _IsLabelOccupation; }
            set { SetProperty(ref _IsLabelOccupation, value); }
        }

        bool _IsEntryCountry;
        public bool IsEntryCountry
        {
            get { return _IsEntryCountry; }
            set { SetProperty(ref _IsEntryCountry, value); }
        }

        bool _IsEntryOccupation;
        public bool IsEntryOccupation
        {
            get { return _IsEntryOccupation; }
            set { SetProperty(ref _IsEntryOccupation, value); }
        }

        /// <summary>
        /// Set from the chosen occupation's Value in OccupationCommand.
        /// </summary>
        int KeywordID;
        string _CountryMessage = AppResources.SelectCountry;
        public string CountryMessage
        {
            get { return _CountryMessage; }
            set { SetProperty(ref _CountryMessage, value); }
        }


        string _OccupationMessage = AppResources.Please_select_Occupation;
        public string OccupationMessage
        {
            get { return _OccupationMessage; }
            set { SetProperty(ref _OccupationMessage, value); }
        }


        /// <summary>
        /// The getter builds a new command each time it is read.
        /// </summary>
        public DelegateCommand CountryCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    // If the list has not arrived, because the load failed or is still running,
                    // the tap starts another load and returns, so the user must tap again once it
                    // finishes.
                    if (CountryList == null) { GetCountry(); return; } // the list did not load: load it again
                    // The popup gets a copy of the list and calls back with the chosen country's
                    // display text.
                    await PopupNavigation.Instance.PushAsync(new CountryPopUp(CountryList.ToList(), (x) =>
                   {


                       IsLabelCountry = false;
                       IsEntryCountry = true;
                       IsCountry = false;

                       Country = x;

                       // The id is recovered by matching the chosen text against CountryList and
                       // parsing that item's Value, so the text must match an item whose Value is
                       // numeric.
                       int cid = int.Parse(CountryList.Where(y => y.Text == Country).FirstOrDefault().Value);


                       // GetCountryCode is not awaited, so countryId is set on the next line
                       // before the code lookup finishes.
                       GetCountryCode(cid);

                       countryId = cid;

                   }));
                });
            }
        }

        /// <summary>
        /// Shows a busy indicator with its own loading text, asks the service for the country's
        /// code and shows the Text of the first returned item. An unsuccessful result changes
        /// nothing. An exception, including one from a successful result with no items, clears the
        /// busy state and shows a generic failure popup.
        /// </summary>
        async void GetCountryCode(int x)
        {
            try
            {
                IsBusy = true;
                LoadingText = AppResources.SearchingCountryCode;
                var res = await webServiceManager.CountryCode(x);
                IsBusy = false;


                if (res.IsSuccess)
                {
                    IsCountryCode = true;
                    CountryCode = res.Data[0].Text;
                }

            }
            catch (Exception)
            {
                IsBusy = false;
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong));
            }
        }

        public DelegateCommand OccupationCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    // KeywordList is copied with ToList, so it must be filled before this command
                    // runs. The callback hands back a KeywordModel, so both its display text and
                    // its Value are kept.
                    await PopupNavigation.Instance.PushAsync(new OccupationPopUp(KeywordList.ToList(), (x) =>
                   {

                       IsLabelOccupation = false;
                       IsEntryOccupation = true;
                       Occupation = x.Text;
                       KeywordID = x.Value;

                   }));
                });
            }
        }

        public DelegateCommand CancelCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Navigation back to the root page is started without being awaited.
                    _navigationService.GoBackToRootAsync();
                });
            }
        }


        /// <summary>
        /// ItemModel pairs display Text with a string Value that the commands parse into the
        /// integer country id.
        /// </summary>
        ObservableCollection<ItemModel> countryList;
        public ObservableCollection<ItemModel> CountryList
        {
            get { return countryList; }
            set { SetProperty(ref countryList, value); }
        }


        ObservableCollection<KeywordModel> _KeywordList;
        public ObservableCollection<KeywordModel> KeywordList
        {
            get { return _KeywordList; }
            set { SetProperty(ref _KeywordList, value); }
        }

        /// <summary>
        /// Sets IsBusy around the service call and replaces CountryList with the response data.
        /// </summary>
        async void GetCountry()
        {
            try
            {
                IsBusy = true;
                var res = await webServiceManager.GetCountry();
                IsBusy = false;

                // The list is assigned before the success check, so a failed call leaves
                // CountryList holding whatever Data the failed response carries. CountryCommand
                // treats a null list as a signal to reload.
                CountryList = res.Data;
                if (!res.IsSuccess) await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, res.ErrorMessage));
            }
            catch (Exception)
            {
                IsBusy = false;
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong));
            }
        }

        /// <summary>
        /// Accepts any string that Convert.ToDateTime can parse under the current culture, so
        /// "31/12/1990" may pass on one device and fail on another; a parse failure is written to
        /// the console and reported as false.
        /// </summary>
        bool ValidateDate(string date)
        {
            try
            {
                Convert.ToDateTime(date);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs in two stages. First every required field is checked for emptiness here, because
        /// the getters only check fields that have been assigned. Any raised flag, including one
        /// raised earlier by a getter, stops the command so the errors show. Only then is the
        /// request built and sent.
        /// </summary>
        public DelegateCommand SignupCommand
        {
            get
            {
                return new DelegateCommand(async () =>
                {
                    // Reading FName also reruns the getter's own check. That refreshes the flag
                    // for typed values; this line covers a field that was never assigned.
                    if (string.IsNullOrEmpty(FName?.Trim()))
                    {
                        IsFName = true;
                    }
                    if (string.IsNullOrEmpty(LName?.Trim()))
                    {
                        IsLName = true;
                    }
                    if (string.IsNullOrEmpty(DOB?.Trim()))
                    {
                        IsDOB = true;
                    }

                    if (string.IsNullOrEmpty(Email?.Trim()))
                    {
                        IsEmail = true;
                    }
                    if (string.IsNullOrEmpty(PostCode?.Trim()))
                    {
                        IsPostCode = true;
                    }

                    // The !IsMobile guard sets the flag and message only when they are not already
                    // raised; the message is set to the same text it starts with.
                    if (string.IsNullOrEmpty(Mobile?.Trim()) && !IsMobile)
                    {
                        IsMobile = true;
                        MobileMessage = AppResources.MobileNumbervalid;
                    }

                    // Only a country pick gives countryId a value, so a user who never picked one
                    // is flagged here.
                    if (!countryId.HasValue)
                    {
                        IsCountry = true;
                    }


                    // IsAddress, IsOccupation and IsAccessCode are not part of this gate, so those
                    // fields do not stop signup.
                    if (IsFName || IsLName || IsDOB || IsEmail || IsPostCode || IsMobile || IsCountry)
                    {
                        return;
                    }

                    // Unlike the checks above, this test does not trim; if any value is empty, the
                    // command ends with no popup.
                    if (!string.IsNullOrEmpty(FName) && !string.IsNullOrEmpty(LName) && !string.IsNullOrEmpty(DOB) && !string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(PostCode) && !string.IsNullOrEmpty(Mobile))
                    {
                        if (Country != null)
                        {
                            // The id is looked up again from the displayed name, using the same
                            // match the picker used.
                            countryId = int.Parse(CountryList.Where(x => x.Text == Country).FirstOrDefault().Value);
                        }


                        if (!countryId.HasValue)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, AppResources.SelectCountry, null, null));
                            return;
                        }

                        // FName is taken from the backing field as typed. LName, Address, Email
                        // and PostCode go through their getters, so LName and Address arrive with
                        // a capitalised first letter, and reading Email and PostCode reruns their
                        // checks. RoleID and AppName are fixed for every signup.
                        SingupModel model = new SingupModel()
                        {
                            Address = Address,
                            MobileNumber = Mobile,
                            FName = _FName,
                            PostCode = PostCode,
                            CountryId = countryId,
                            Email = Email,
                            strDOB = DOB,
                            LName = LName,
                            RoleID = 44,
                            AppName = AppNames.PrisaNex,
                            OrganisationCode = OrganizationCode,
                            Organisation = OrganizationName,
                            AccessCode = AccessCode
                        };


                        IsBusy = true;
                        LoadingText = AppResources.Pleasewait;
                        WebServiceResult<AccountModelReq> res = await webServiceManager.SignupApi(model);
                        IsBusy = false;

                        // An ErrorCode of 0 marks success. The returned username is stored in
                        // Preferences, any saved "Password" entry is removed from SecureStorage,
                        // and "FromSignup" is set to true. All of this happens before the popup,
                        // whose continue action goes back to the root page.
                        if (res.ErrorCode.Equals(0))
                        {
                            Preferences.Set("Username", res.Data.Username);
                            SecureStorage.Remove("Password");
                            Preferences.Set("FromSignup", true);


                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, "Your user credentials with a password have been e-mailed to you. Press Continue to log in now using the password in the e-mail.", () =>
                            {
                                _navigationService.GoBackToRootAsync();
                            }, null));
                        }
                        else
                        {
                            // Any non-zero code shows the service's own error message and leaves
                            // the form as filled in.
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, res.ErrorMessage, null, null));
                        }
                    }
                });
            }
        }


        /// <summary>
        /// Replacing the whole collection raises a change notification through SetProperty; item
        /// additions and removals are reported by the ObservableCollection itself.
        /// </summary>
        ObservableCollection<KeywordModel> _RollKeywordList;
        public ObservableCollection<KeywordModel> RollKeywordList
        {
            get { return _RollKeywordList; }
            set { SetProperty(ref _RollKeywordList, value); }
        }

        /// <summary>
        /// A plain field with no change notification, unlike the bindable properties above.
        /// </summary>
        int RollId;
    }
}
