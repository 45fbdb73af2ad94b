/*
 * Backs a change-password screen. It holds the current, new and confirm password text, their
 * show/hide toggles, and the error and strength indicators the view binds to, and it runs the
 * Cancel, Reset and TwoStep actions through one command keyed by a string. Validation runs inside
 * the OldPassword, Password and ConfirmPassword getters, so every read of those properties
 * recomputes the visibility flags, error texts and strength bar from the current values. Reset
 * checks the entered current password against SecureStorage, sends the change to the web service
 * and, on success, stores the new password and leads to the login page. Initialize asks the server
 * for the two-step verification state, and TwoStep toggles it through confirm popups whose
 * callbacks make the web calls.
 */
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using System;
using System.Text.RegularExpressions;
using PrisaNex.AppResource;
using PrisaNex.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using rentaLix.ServiceConfiguration;
using System.Threading.Tasks;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.Popup;

namespace rentaLix.ViewModels
{
    public class ChangePasswordViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Kept for GoBackAsync on Cancel and for NavigateAsync to the login page after a
        /// successful change.
        /// </summary>
        INavigationService _navigationService;
        /// <summary>
        /// One web client per view model, created in the constructor and shared by the password
        /// change and all three two-step calls.
        /// </summary>
        WebServiceManager webServiceManager;
        #endregion
        #region Constructor
        public ChangePasswordViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            webServiceManager = new WebServiceManager();
        }
        #endregion

        #region ==========Properties==========

        /// <summary>
        /// The three mask flags start true, so every field begins hidden; each eye command flips
        /// exactly one of them.
        /// </summary>
        bool isPassword = true;
        bool isConfPassword = true;
        bool isOldPassword = true;
        /// <summary>
        /// Height of the strength-indicator row: 0 collapses it, and the Password getter sets 20
        /// whenever the new password has text.
        /// </summary>
        GridLength rowHeight = 0;
        /// <summary>
        /// All three glyph strings start at the same value, and the eye commands compare against
        /// that value to choose the toggle direction, so the initial value and the comparisons must
        /// stay equal.
        /// </summary>
        string eyeOnOff = "\uf209";
        string oldpasseyeOnOff = "\uf209";
        string confpasseyeOnOff = "\uf209";

        public bool IsPassword
        {
            get { return isPassword; }
            set { SetProperty(ref isPassword, value); }
        }

        public bool IsConfPassword
        {
            get { return isConfPassword; }
            set { SetProperty(ref isConfPassword, value); }
        }

        public bool IsOldPassword
        {
            get { return isOldPassword; }
            set { SetProperty(ref isOldPassword, value); }
        }

        public GridLength RowHeight
        {
            get { return rowHeight; }
            set { SetProperty(ref rowHeight, value); }
        }

        public string EyeOnOff
        {
            get { return eyeOnOff; }
            set { SetProperty(ref eyeOnOff, value); }
        }

        public string OldPassEyeOnOff
        {
            get { return oldpasseyeOnOff; }
            set { SetProperty(ref oldpasseyeOnOff, value); }
        }
        public string ConfPassEyeOnOff
        {
            get { return confpasseyeOnOff; }
            set { SetProperty(ref confpasseyeOnOff, value); }
        }

        Color progressColor;
        double progressCount;
        bool isValidationPassVisible;
        string validationText;
        string _Oldpassword;
        bool _IsEyeOnOff;
        bool _IsOldPassEyeOnOff;
        bool _IsConfPassEyeOnOff;
        bool isValidationVisible;
        bool isOldValidationVisible;
        /// <summary>
        /// Preset so the current-password and new-password error labels already hold text before
        /// Reset assigns one.
        /// </summary>
        string OlderrorText = AppResources.Currentpasswordcantbeempty;
        bool isNewValidationVisible;
        string password;
        string errorText;
        string _NewerrorText = AppResources.Newpasswordcanempty;
        string confirmPassword;
        #endregion
        #region ==========Accessibility Properties==========
        /// <summary>
        /// Set only by the Password getter: green with a count of 1 for a strong password, red with
        /// 0.33 for a weak one.
        /// </summary>
        public Color ProgressColor
        {
            get { return progressColor; }
            set { SetProperty(ref progressColor, value); }
        }
        public double ProgressCount
        {
            get { return progressCount; }
            set { SetProperty(ref progressCount, value); }
        }
        public bool IsValidationPassVisible
        {
            get { return isValidationPassVisible; }
            set { SetProperty(ref isValidationPassVisible, value); }
        }

        /// <summary>
        /// Holds the Strong or Weak label; Reset compares this text with AppResources.Weak to block
        /// a weak password.
        /// </summary>
        public string ValidationText
        {
            get { return validationText; }
            set { SetProperty(ref validationText, value); }
        }

        public string OldPassword
        {
            get
            {
                // Reading the value updates the UI: non-blank text hides the current-password
                // error and shows its eye button, while blank or null text hides the eye button
                // but leaves any error visible.
                if (!string.IsNullOrWhiteSpace(_Oldpassword?.Trim()))
                {
                    IsOldValidationVisible = false;
                    IsOldPassEyeOnOff = true;
                }
                else
                {
                    IsOldPassEyeOnOff = false;
                }
                return _Oldpassword;
            }
            set { SetProperty(ref _Oldpassword, value); }
        }

        /// <summary>
        /// Controls whether the new-password eye button is shown; only the Password getter sets it,
        /// never the eye command.
        /// </summary>
        public bool IsEyeOnOff
        {
            get { return _IsEyeOnOff; }
            set { SetProperty(ref _IsEyeOnOff, value); }
        }

        public bool IsOldPassEyeOnOff
        {
            get { return _IsOldPassEyeOnOff; }
            set { SetProperty(ref _IsOldPassEyeOnOff, value); }
        }

        public bool IsConfPassEyeOnOff
        {
            get { return _IsConfPassEyeOnOff; }
            set { SetProperty(ref _IsConfPassEyeOnOff, value); }
        }

        public bool IsValidationVisible
        {
            get { return isValidationVisible; }
            set { SetProperty(ref isValidationVisible, value); }
        }

        public bool IsOldValidationVisible
        {
            get { return isOldValidationVisible; }
            set { SetProperty(ref isOldValidationVisible, value); }
        }

        public bool IsNewValidationVisible
        {
            get { return isNewValidationVisible; }
            set { SetProperty(ref isNewValidationVisible, value); }
        }

        public string Password
        {
            get
            {
                // Mismatch is checked only when the confirm text is non-blank, and the comparison
                // uses untrimmed strings, so "abc " and "abc" count as different.
                if (!string.IsNullOrEmpty(confirmPassword?.Trim()))
                {
                    if (password != confirmPassword)
                    {
                        IsValidationVisible = true;
                        ErrorText = AppResources.ConfirmpasswordSame;
                    }
                    else
                    {
                        IsValidationVisible = false;
                    }
                }
                // Trimming only decides whether there is input; the regexes below test the
                // untrimmed password.
                if (!string.IsNullOrEmpty(password?.Trim()))
                {
                    IsNewValidationVisible = false;

                    IsEyeOnOff = true;
                    // Strong needs a lowercase letter, an uppercase letter, a digit and 8 or more
                    // characters; Medium needs a lowercase letter, a digit, one of !@#$%^&* and 8
                    // or more characters. Matching either gives the Strong label.
                    Regex StrongRegex = new Regex("^(?=.*[a-z])(?=.*[A-Z])(?=.*[0-9])(?=.{8,})"); //Strong
                    Regex MediumRegex = new Regex("^(?=.*[a-z])(?=.*[0-9])(?=.*[!@#$%^&*])(?=.{8,})"); //Medium

                    // Example: "Abcdefg1" matches Strong and shows green at 1. "abcdefg1" has no
                    // uppercase letter and no listed symbol, so it falls to Weak. "Abc1" is too
                    // short for both.
                    if (StrongRegex.IsMatch(password) || MediumRegex.IsMatch(password))
                    {
                        ValidationText = AppResources.Strong;
                        IsValidationPassVisible = true;
                        ProgressColor = Color.Green;
                        ProgressCount = 1;
                        RowHeight = 20;
                    }
                    else
                    {
                        ValidationText = AppResources.Weak;
                        IsValidationPassVisible = true;
                        ProgressColor = Color.Red;
                        ProgressCount = .33;
                        RowHeight = 20;
                    }
                }
                else
                {
                    // An empty new password hides the strength row and also the mismatch message,
                    // even when the confirm field has text.
                    IsValidationPassVisible = false;
                    IsValidationVisible = false;
                    RowHeight = 0;
                    IsEyeOnOff = false;
                }
                return password;
            }
            set { SetProperty(ref password, value); }
        }
        public string ErrorText
        {
            get { return errorText; }
            set { SetProperty(ref errorText, value); }
        }

        public string OldErrorText
        {
            get { return OlderrorText; }
            set { SetProperty(ref OlderrorText, value); }
        }

        public string NewErrorText
        {
            get { return _NewerrorText; }
            set { SetProperty(ref _NewerrorText, value); }
        }

        public string ConfirmPassword
        {
            get
            {
                // The eye button for the confirm field follows whether it has non-blank text.
                if (!string.IsNullOrEmpty(confirmPassword?.Trim()))
                {
                    IsConfPassEyeOnOff = true;
                }
                else
                {
                    IsConfPassEyeOnOff = false;
                }
                if (!string.IsNullOrEmpty(confirmPassword?.Trim()))
                {
                    // With no new password yet, no mismatch is reported; the message appears once
                    // both fields are non-blank and differ.
                    if (!string.IsNullOrEmpty(password?.Trim()))
                    {
                        if (confirmPassword != password)
                        {
                            IsValidationVisible = true;
                            ErrorText = AppResources.ConfirmpasswordSame;
                        }
                        else
                        {
                            IsValidationVisible = false;
                        }
                    }
                    else
                    {
                        IsValidationVisible = false;
                    }
                }
                else
                {
                    IsValidationVisible = false;
                }
                return confirmPassword;
            }
            set { SetProperty(ref confirmPassword, value); }
        }
        /// <summary>
        /// Each command is created on first read and then cached in its field.
        /// </summary>
        private DelegateCommand _EyeCommand;
        private DelegateCommand _OldPassEyeCommand;
        private DelegateCommand _ConfPassEyeCommand;

        public DelegateCommand EyeCommand =>
            _EyeCommand ?? (_EyeCommand = new DelegateCommand(ExecuteEyeCommand));

        /// <summary>
        /// Toggles on the glyph value rather than on IsPassword, so the glyph and the mask flag
        /// change together.
        /// </summary>
        void ExecuteEyeCommand()
        {
            if (EyeOnOff == "\uf209")
            {
                EyeOnOff = "\uf208";
                IsPassword = false;
            }
            else
            {
                EyeOnOff = "\uf209";
                IsPassword = true;
            }
        }

        public DelegateCommand OldPassEyeCommand =>
           _OldPassEyeCommand ?? (_OldPassEyeCommand = new DelegateCommand(ExecuteOldPassEyeCommand));

        /// <summary>
        /// Same toggle as ExecuteEyeCommand, applied to the current-password field.
        /// </summary>
        void ExecuteOldPassEyeCommand()
        {
            if (OldPassEyeOnOff == "\uf209")
            {
                OldPassEyeOnOff = "\uf208";
                IsOldPassword = false;
            }
            else
            {
                OldPassEyeOnOff = "\uf209";
                IsOldPassword = true;
            }
        }

        public DelegateCommand ConfPassEyeCommand =>
          _ConfPassEyeCommand ?? (_ConfPassEyeCommand = new DelegateCommand(ExecuteConfPassEyeCommand));

        /// <summary>
        /// Same toggle as ExecuteEyeCommand, applied to the confirm-password field.
        /// </summary>
        void ExecuteConfPassEyeCommand()
        {
            if (ConfPassEyeOnOff == "\uf209")
            {
                ConfPassEyeOnOff = "\uf208";
                IsConfPassword = false;
            }
            else
            {
                ConfPassEyeOnOff = "\uf209";
                IsConfPassword = true;
            }
        }


        #endregion

        #region ==========Open Popup Command==========
        /// <summary>
        /// A single command serves three buttons; the string parameter picks the branch, and any
        /// other value only sets and clears IsBusy.
        /// </summary>
        DelegateCommand<string> _ResetPasswordCommand;
        public DelegateCommand<string> ResetPasswordCommand =>
          _ResetPasswordCommand ?? (_ResetPasswordCommand = new DelegateCommand<string>(async (name) => await ExecuteResetPasswordCommand(name)));
        #endregion

        /// <summary>
        /// All failures in the branches end in the catch below, and finally always clears IsBusy,
        /// whichever path ran.
        /// </summary>
        private async Task ExecuteResetPasswordCommand(string name)
        {
            try
            {
                IsBusy = true;
                switch (name)
                {
                    case "Cancel":
                        await _navigationService.GoBackAsync();
                        break;

                    case "Reset":
                        // Reading the getters here also runs their side effects, so the strength
                        // label and mismatch flags are refreshed before the checks below.
                        if (string.IsNullOrEmpty(OldPassword?.Trim()) || string.IsNullOrEmpty(Password?.Trim()) || string.IsNullOrEmpty(ConfirmPassword?.Trim()))
                        {
                            // Each empty field gets its own message, so all three errors can show
                            // at once.
                            if (string.IsNullOrEmpty(OldPassword?.Trim()))
                            {
                                OldErrorText = AppResources.Currentpasswordcantbeempty;
                                IsOldValidationVisible = true;
                            }
                            if (string.IsNullOrEmpty(Password?.Trim()))
                            {
                                NewErrorText = AppResources.Newpasswordcanempty;
                                IsNewValidationVisible = true;
                            }
                            if (string.IsNullOrEmpty(ConfirmPassword?.Trim()))
                            {
                                ErrorText = AppResources.ConfirmPasswordempty;
                                IsValidationVisible = true;
                            }
                        }
                        else
                        {
                            // The entered current password must equal the stored value exactly,
                            // with no trimming.
                            if (OldPassword != await SecureStorage.GetAsync("Password"))
                            {
                                OldErrorText = AppResources.CurrentPasswordisnotvalid;
                                IsOldValidationVisible = true;
                            }
                            else if (confirmPassword != password)
                            {
                                IsValidationVisible = true;
                                ErrorText = AppResources.ConfirmpasswordSame;
                            }
                            else
                            {
                                // Strength comes from the label set by the Password getter on the
                                // read above, so it matches the password being sent.
                                if (ValidationText == AppResources.Weak)
                                {
                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Passwordistooweak, null));
                                }
                                else
                                {
                                    IsValidationVisible = false;

                                    // The user id is read from Preferences for both CreatedBy and
                                    // User_Idx, defaulting to 0, and the user name defaults to an
                                    // empty string.
                                    ChangePasswordModel request = new ChangePasswordModel
                                    {
                                        CreatedBy = Preferences.Get("UserID", 0),
                                        UserName = Preferences.Get("Username", ""),
                                        NewPassword = Password,
                                        User_Idx = Preferences.Get("UserID", 0),
                                        CurrentPassword = OldPassword
                                    };
                                    IsBusy = true;
                                    WebServiceResult<bool> webServiceResult = await webServiceManager.ChangePassword(request);
                                    IsBusy = false;
                                    // On success the username is copied to ChangeUserName and the
                                    // new password is written under both ChangePassword and
                                    // Password, so the next Reset compares against it.
                                    if (webServiceResult.IsSuccess)
                                    {
                                        Preferences.Set("ChangeUserName", Preferences.Get("Username", ""));
                                        await SecureStorage.SetAsync("ChangePassword", Password);
                                        await SecureStorage.SetAsync("Password", Password);

                                        // Navigation to the login page happens only when the popup
                                        // invokes this callback.
                                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.Yourpasswordhasbeenchanged, async () =>
                                        {
                                            await _navigationService.NavigateAsync("LoginPage");
                                        }));
                                    }
                                    else
                                    {
                                        await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, webServiceResult.ErrorMessage, null));
                                    }
                                }
                            }
                        }
                        break;

                    case "TwoStep":
                        // The choice depends on IsTwoStepEnabled, set by Initialize and by the
                        // two-step callbacks below.
                        if (IsTwoStepEnabled)
                        {
                            await DisableTwoStepMethod();
                        }
                        else
                        {
                            await EnableTwoStepMethod();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception logs its message to the console and shows a generic failure popup.
                Console.WriteLine(ex.Message);
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Only pushing the confirm popup is awaited, so finally clears IsBusy before the user
        /// answers; the callback sets and clears IsBusy around its own web call.
        /// </summary>
        private async Task DisableTwoStepMethod()
        {
            try
            {
                await PopupNavigation.Instance.PushAsync(new VehicleConfirmPopup(AppResources.Alert, "Do you want to Disable two step verification ?", AppResources.Yes, AppResources.No, async (x) =>
                {
                    if (x == AppResources.Yes)
                    {
                        IsBusy = true;
                        var response = await webServiceManager.DisableTwoStepVerification(Preferences.Get("UserID", 0));
                        IsBusy = false;
                        // An ErrorCode of 0 is taken as success here, while the enable path checks
                        // IsSuccess instead.
                        if (response.ErrorCode == 0)
                        {
                            IsTwoStepEnabled = false;
                            VerificationMessageText = "Two step verification: Disabled";

                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, "Two step verification is Disabled.", null));
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, response.ErrorMessage, null));
                        }
                    }
                }));
            }
            catch (Exception)
            {
                IsBusy = false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// A yes answer first clears every popup, then opens a code-entry popup whose callback
        /// sends the entered number to the server.
        /// </summary>
        private async Task EnableTwoStepMethod()
        {
            try
            {
                await PopupNavigation.Instance.PushAsync(new VehicleConfirmPopup(AppResources.Alert, "Do you want to Enable two step verification ?", AppResources.Yes, AppResources.No, async (x) =>
                {
                    // Clears the popup stack on either answer, before the answer is checked.
                    await PopupNavigation.Instance.PopAllAsync();
                    if (x == AppResources.Yes)
                    {
                        await PopupNavigation.Instance.PushAsync(new TwoStepVerification(AppResources.Alert, async (y) =>
                        {
                            // A code of 0 sends nothing and leaves the state unchanged.
                            if (y != 0)
                            {
                                IsBusy = true;
                                var response = await webServiceManager.Enable2StepVerificationCode(Preferences.Get("UserID", 0), y);
                                IsBusy = false;
                                if (response.IsSuccess)
                                {
                                    // Both the flag and the displayed text are updated, so the
                                    // next TwoStep tap takes the disable path.
                                    IsTwoStepEnabled = true;
                                    VerificationMessageText = "Two step verification: Enabled";

                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Success, AppResources.Two_step_verification_enabled_successfully, null));
                                }
                                else
                                {
                                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, response.ErrorMessage, null));
                                }
                            }
                        }));
                    }
                }));
            }
            catch (Exception)
            {
                IsBusy = false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Private field with no change notification; it only picks the TwoStep branch, and
        /// VerificationMessageText is what the view shows.
        /// </summary>
        private bool IsTwoStepEnabled;
        string _VerificationMessageText;
        public string VerificationMessageText
        {
            get { return _VerificationMessageText; }
            set { SetProperty(ref _VerificationMessageText, value); }
        }

        /// <summary>
        /// Runs only when Constants.Internet is true; otherwise IsTwoStepEnabled stays false and
        /// the status text stays unset.
        /// </summary>
        public async override void Initialize(INavigationParameters parameters)
        {
            if (Constants.Internet)
            {
                IsBusy = true;
                var vResponse = await webServiceManager.Check2StepVerification(Preferences.Get("Username", ""));
                IsBusy = false;
                // A successful check response is treated as two-step being off, and any other
                // response as on.
                if (vResponse.IsSuccess)
                {
                    IsTwoStepEnabled = false;
                    VerificationMessageText = "Two step verification: Disabled";
                }
                else
                {
                    IsTwoStepEnabled = true;
                    VerificationMessageText = "Two step verification: Enabled";
                }
            }
        }
    }
}
