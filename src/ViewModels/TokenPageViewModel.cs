/*
 * Handles the page where a user enters a password-reset verification code. Initialize takes the
 * username and a message flag from navigation. AccessNextCommand routes a "Cancel" or "Token"
 * argument to ExecuteAccessNextCommand, which checks the code with the server and passes username
 * and code on to ResetPasswordPage.
 */
using System;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.ServiceConfiguration;
using PrisaNex.AppResource;
using PrisaNex.Model;
using Xamarin.Forms;

namespace rentaLix.ViewModels
{
    public class TokenPageViewModel : ViewModelBase
    {
        private string token;
        public string Token { get => token; set => SetProperty(ref token, value); }

        private bool isValidationVisible;
        public bool IsValidationVisible { get => isValidationVisible; set => SetProperty(ref isValidationVisible, value); }

        private string errorText;
        public string ErrorText { get => errorText; set => SetProperty(ref errorText, value); }

        private string username;
        public string Username { get => username; set => SetProperty(ref username, value); }

        INavigationService _navigationService;
        WebServiceManager webServiceManager;
        /// <summary>
        /// Cached so the same command instance is returned on every access.
        /// </summary>
        private DelegateCommand<string> _AccessNextCommand;
        public TokenPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            webServiceManager = new WebServiceManager();
        }
       
        public DelegateCommand<string> AccessNextCommand => _AccessNextCommand ?? (_AccessNextCommand = new DelegateCommand<string>(async (string name) => await ExecuteAccessNextCommand(name)));

        async Task ExecuteAccessNextCommand(string name)
        {
            try
            {
                // Cancel still works offline; every other action is stopped while
                // Constants.Internet is false.
                if (!Constants.Internet && name != "Cancel")
                {
                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.NoInternetConnection, AppResources.Checkyourinternetconnection), true);
                    return;
                }
                // Arguments other than "Cancel" or "Token" fall through without doing anything.
                switch (name)
                {
                    case "Cancel":
                        await _navigationService.GoBackAsync();
                        break;
                    case "Token":
                        // IsBusy goes up before validation and is cleared at the end of the case
                        // in both branches.
                        IsBusy = true;

                        // Both fields are trimmed for the check, so whitespace-only input counts
                        // as missing; the untrimmed values are sent.
                        if (string.IsNullOrEmpty(Token?.Trim()) || string.IsNullOrEmpty(Username?.Trim()))
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, AppResources.UsernameandVerification), true);
                        }
                        else
                        {
                            var request = new PasswordResetModel();
                            request.UserName = Username;
                            // Reads the backing field, which holds the same value as Token.
                            request.VerificationCode = token;
                            request.AppName = (byte)Constants.AppName;
                            IsBusy = true;
                            var verifyResult = await webServiceManager.ForgotPasswordVerifyToken(request);

                            IsBusy = false;

                            if (verifyResult.IsSuccess)
                            {

                                // ResetPasswordPage must read these exact keys, including the
                                // "VerficationCode" spelling.
                                await _navigationService.NavigateAsync("ResetPasswordPage",
                            ("Username", Username),
                            ("VerficationCode", Token));
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, verifyResult.ErrorMessage), true);
                            }
                        }
                        IsBusy = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception lowers IsBusy and shows a generic failure popup.
                Console.WriteLine(ex.Message);
                IsBusy = false;
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, AppResources.Somthingwentwrong), true);
            }
        }

        /// <summary>
        /// Without parameters, Username and IsValidationVisible keep their defaults.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {

            if (parameters.Count > 0)
            {
                Username = parameters["Username"] as string;
                var msg = parameters["Message"] as string;
                // Only the message "1" hides the validation text; any other value, null included,
                // shows it.
                if (msg == "1")
                {
                    IsValidationVisible = false;
                }
                else
                {
                    IsValidationVisible = true;
                }
            }
        }
    }
}
