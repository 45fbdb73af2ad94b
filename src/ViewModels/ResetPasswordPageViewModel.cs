/*
 * Backs a password reset screen with two flows, chosen in Initialize from the navigation
 * parameters: renewing an expired password with the old password, or setting a new one with a
 * verification code. The Password and ConfirmPassword getters do the validation work: each read
 * recomputes strength, mismatch and visibility flags, which the bound properties then expose.
 * ResetPasswordCommand reads those getters, checks their results and calls the matching web
 * service. On success it saves the credentials and navigates to the login page.
 */
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.ServiceConfiguration;
using PrisaNex.Model;
using PrisaNex.AppResource;
using Prism.AppModel;
using System.Text.RegularExpressions;

namespace rentaLix.ViewModels
{
    public class ResetPasswordPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts true. ExecuteEyeCommand flips it together with EyeOnOff, so the two values always
        /// change as a pair.
        /// </summary>
        private bool isPassword = true;
        public bool IsPassword
        {
            get => isPassword;
            set => SetProperty(ref isPassword, value);
        }
        /// <summary>
        /// Starts true. ExecuteConfEyeCommand flips it together with ConfEyeOnOff, in the same way
        /// as IsPassword.
        /// </summary>
        private bool isConfPassword = true;
        public bool IsConfPassword
        {
            get => isConfPassword;
            set => SetProperty(ref isConfPassword, value);
        }

        /// <summary>
        /// Stays false in the old-password flow. Initialize sets it true only when no OldPassword
        /// parameter is passed.
        /// </summary>
        private bool _cancelBtnVisiblity = false;
        public bool CancelBtnVisiblity
        {
            get => _cancelBtnVisiblity;
            set => SetProperty(ref _cancelBtnVisiblity, value);
        }

        /// <summary>
        /// Set by the Password getter: 20 while Password has non-whitespace text, 0 otherwise.
        /// </summary>
        private GridLength rowHeight = 0;
        public GridLength RowHeight
        {
            get => rowHeight;
            set => SetProperty(ref rowHeight, value);
        }

        /// <summary>
        /// Starts at the same value that ExecuteEyeCommand tests for, so the first toggle switches
        /// to the other value and sets IsPassword false.
        /// </summary>
        private string eyeOnOff = "\uF209";
        public string EyeOnOff
        {
            get => eyeOnOff;
            set => SetProperty(ref eyeOnOff, value);
        }
        private string confEyeOnOff = "\uF209";
        public string ConfEyeOnOff
        {
            get => confEyeOnOff;
            set => SetProperty(ref confEyeOnOff, value);
        }
        /// <summary>
        /// True only while Password holds non-whitespace text, as computed by the Password getter.
        /// </summary>
        private bool _IsEyeOnOff = false;
        public bool IsEyeOnOff
        {
            get => _IsEyeOnOff;
            set => SetProperty(ref _IsEyeOnOff, value);
        }
        /// <summary>
        /// True only while ConfirmPassword holds non-whitespace text, as computed by the
        /// ConfirmPassword getter.
        /// </summary>
        private bool _IsConfEyeOnOff = false;
        public bool IsConfEyeOnOff
        {
            get => _IsConfEyeOnOff;
            set => SetProperty(ref _IsConfEyeOnOff, value);
        }
        private Color progressColor;
        public Color ProgressColor
        {
            get => progressColor;
            set => SetProperty(ref progressColor, value);
        }
        /// <summary>
        /// Fill level for the strength indicator: 1 when Password is strong, 0.33 when it is weak.
        /// </summary>
        private double progressCount;
        public double ProgressCount
        {
            get => progressCount;
            set => SetProperty(ref progressCount, value);
        }
        private bool isValidationPassVisible;
        public bool IsValidationPassVisible
        {
            get => isValidationPassVisible;
            set => SetProperty(ref isValidationPassVisible, value);
        }
        private string validationText;
        public string ValidationText
        {
            get => validationText; set => SetProperty(ref validationText, value);
        }
        private string password;
        public string Password
        {
            // Every read reruns these checks and updates the dependent properties, so a read has
            // side effects.
            get
            {
                // The mismatch error is shown only when both fields hold non-whitespace text. The
                // comparison is exact and ordinal, so "abc " and "abc" count as different.
                if (!string.IsNullOrEmpty(confirmPassword?.Trim()))
                {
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
                }
                if (!string.IsNullOrEmpty(password?.Trim()))
                {
                    IsEyeOnOff = true;
                    // Both patterns only use lookaheads anchored at the start, so they test the
                    // whole string. The first needs a lowercase letter, an uppercase letter, a
                    // digit and at least 8 characters. The second needs a lowercase letter, a
                    // digit, one of !@#$%^&* and at least 8 characters.
                    Regex regex = new Regex(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*[0-9])(?=.{8,})");
                    Regex regexs = new Regex(@"^(?=.*[a-z])(?=.*[0-9])(?=.*[!@#$%^&*])(?=.{8,})");
                    // Example: "abcdefg1" has no uppercase letter and no listed symbol, so it is
                    // Weak (0.33). "Abcdefg1" matches the first pattern and is Strong (1).
                    if (regex.IsMatch(password) || regexs.IsMatch(password))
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
                        ProgressCount = 0.33;
                        RowHeight = 20;
                    }
                }
                else
                {
                    // An empty or whitespace-only password hides the strength row, the eye flag
                    // and any mismatch error.
                    IsEyeOnOff = false;
                    IsValidationPassVisible = false;
                    IsValidationVisible = false;
                    RowHeight = 0;
                }
                return password;
            }
            // The setter only stores the value. The checks above run the next time the property is
            // read.
            set => SetProperty(ref password, value);
        }
        private bool isValidationVisible;
        public bool IsValidationVisible
        {
            get => isValidationVisible; set => SetProperty(ref isValidationVisible, value);
        }
        private string errorText;
        public string ErrorText
        {
            get => errorText; set => SetProperty(ref errorText, value);
        }

        public string Username { get; set; }

        public string VerficationCode { get; private set; }

        private string confirmPassword;
        public string ConfirmPassword
        {
            // Sets IsConfEyeOnOff from whether the confirmation has non-whitespace text, then
            // applies the same mismatch rule as the Password getter.
            get
            { if (!string.IsNullOrEmpty(confirmPassword?.Trim()))
                {
                    IsConfEyeOnOff = true;
                }
                else
                {
                    IsConfEyeOnOff = false;
                }
                if (!string.IsNullOrEmpty(confirmPassword?.Trim()))
                {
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
                        // If the password is still empty, any mismatch error is cleared rather
                        // than shown.
                        IsValidationVisible = false;
                    }
                }
                else
                {
                    IsValidationVisible = false;
                }
                return confirmPassword;
            }
            set => SetProperty(ref confirmPassword, value);
        }
        private INavigationService _navigationService;
        /// <summary>
        /// Each instance creates its own WebServiceManager for the two reset calls.
        /// </summary>
        public ResetPasswordPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            webServiceManager = new rentaLix.ServiceConfiguration.WebServiceManager();
        }

        /// <summary>
        /// A non-empty value sends the Reset command to the expired-password service instead of the
        /// forgot-password one.
        /// </summary>
        public string OldPassword;
        private WebServiceManager webServiceManager;
          
        private DelegateCommand _EyeCommand;
        public DelegateCommand EyeCommand =>
            _EyeCommand ?? (_EyeCommand = new DelegateCommand(ExecuteEyeCommand));

        /// <summary>
        /// Toggles between the two glyph values. Any value other than the initial one is treated as
        /// the second state.
        /// </summary>
        void ExecuteEyeCommand()
        {
            if (EyeOnOff == "\uF209")
            {
                EyeOnOff = "\uF208";
                IsPassword = false;
            }
            else
            {
                EyeOnOff = "\uF209";
                IsPassword = true;
            }

        }
        private DelegateCommand _ConfEyeCommand;
        public DelegateCommand ConfEyeCommand =>
            _ConfEyeCommand ?? (_ConfEyeCommand = new DelegateCommand(ExecuteConfEyeCommand));

        void ExecuteConfEyeCommand()
        {
            if (ConfEyeOnOff == "\uF209")
            {
                ConfEyeOnOff = "\uF208";
                IsConfPassword = false;
            }
            else
            {
                ConfEyeOnOff = "\uF209";
                IsConfPassword = true;
            }
        }
        private DelegateCommand<string> _ResetPasswordCommand;
        /// <summary>
        /// The command parameter chooses the action. Only "Cancel" and "Reset" are handled; any
        /// other string falls through the switch without doing anything.
        /// </summary>
        public  DelegateCommand<string> ResetPasswordCommand=>
          _ResetPasswordCommand??(_ResetPasswordCommand=new DelegateCommand<string>(async (name)=>
            await ExecuteResetPasswordCommand(name)));

        private async Task ExecuteResetPasswordCommand(string name)
        {
            try
            {
               
                // Cancel skips the connectivity check, so going back still works offline.
                if (!Constants.Internet && name != "Cancel")
                {
                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.NoInternetConnection, AppResources.Checkyourinternetconnection));
                    return;
                }
                switch (name)
                {
                    case "Cancel":
                        await _navigationService.GoBackAsync();
                        break;

                    case "Reset":
                        IsBusy = true;
                        // Reading Password and ConfirmPassword here runs their getters, which
                        // refreshes ValidationText before the weak-password check below. The alert
                        // appears only when both fields are empty; a single empty field is caught
                        // by the mismatch check.
                        if (string.IsNullOrEmpty(Password?.Trim()) && string.IsNullOrEmpty(ConfirmPassword?.Trim()))
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, AppResources.Confirmpasswordcantbeempty));
                            return;
                        }
                        // Relies on the Password getter having just set ValidationText to
                        // AppResources.Weak or AppResources.Strong.
                        if (ValidationText == AppResources.Weak)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed,AppResources.Passwordistooweak));
                            return;
                        }

                        // Catches a confirmation that differs from the password, including one
                        // where only one field is filled in.
                        if (Password != ConfirmPassword)
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert,AppResources.PasswordConfirmPassworddonotmatch));
                            return;
                        }
                        IsValidationVisible = false;
                        // Old-password flow: sends the current password with the new one to
                        // ResetExpiredPassword.
                        if (!string.IsNullOrEmpty(OldPassword))
                        {
                            PasswordResetModel passwordResetModel = new PasswordResetModel
                            {
                                UserName = Username,
                                NewPassword = Password,
                                AppName = (byte)Constants.AppName,
                                CurrentPassword = OldPassword,
                            };
                            IsBusy = true;
                            WebServiceResult<bool> reset = await webServiceManager.ResetExpiredPassword(passwordResetModel);
                            IsBusy = false;
                            if (reset.IsSuccess)
                            {
                                // Stores the username in Preferences and the new password in
                                // SecureStorage under fixed keys, then opens the login page.
                                Preferences.Set("ChangeUserName", Username);
                                await SecureStorage.SetAsync("ChangePassword", Password);
                                await _navigationService.NavigateAsync("LoginPage");
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, reset.ErrorMessage));
                                return;
                            }


                        }
                        else
                        {
                            // Verification-code flow: sends the code from Initialize in place of
                            // the current password.
                            PasswordResetModel passwordResetModel = new PasswordResetModel
                            {
                                UserName = Username,
                                NewPassword = Password,
                                AppName = (byte)Constants.AppName,
                                VerificationCode = VerficationCode,
                            };
                            IsBusy = true;
                            WebServiceResult<bool> reset = await webServiceManager.ResetForgotPassword(passwordResetModel);
                            IsBusy = false;
                            if (reset.IsSuccess)
                            {
                                Preferences.Set("ChangeUserName", Username);
                                await SecureStorage.SetAsync("ChangePassword", Password);
                                await _navigationService.NavigateAsync("LoginPage");
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, reset.ErrorMessage));
                                return;
                            }
                        }

                        break;
                }
               
            }
            catch (Exception ex)
            {
                // Any exception during navigation, popups or the service call ends in a generic
                // failure popup.
                Console.WriteLine(ex.Message);
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong));
            }
            finally
            {
                // Runs on every exit path, including the early returns, so the busy state never
                // stays set.
                IsBusy = false;
            }
        }
        /// <summary>
        /// An empty parameter set leaves Username, OldPassword and VerficationCode unset.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            if (parameters.Count != 0)
            {
                Username = parameters["Username"] as string;
                // The presence of OldPassword picks the flow. Otherwise the verification code is
                // read and the cancel button is shown.
                if (parameters["OldPassword"]!=null)
                {
                    OldPassword = parameters["OldPassword"] as string;
                }
                else
                {
                    VerficationCode = parameters["VerficationCode"] as string;
                    CancelBtnVisiblity = true;
                }
               
            }
        }
    }
}
