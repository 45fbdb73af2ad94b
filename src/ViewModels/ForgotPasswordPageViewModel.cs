/*
 * Handles the first step of password recovery. AccessNextCommand passes a button name to
 * ExecuteAccessNextCommand, which goes back, opens TokenPage directly, or requests a reset token
 * for the entered username and then opens TokenPage. TokenPage receives the username and a
 * "Message" value of "1" on the direct path and "0" after a token was just requested.
 */
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using rentaLix.ServiceConfiguration;
using AppResources = PrisaNex.AppResource.AppResources;
using Rg.Plugins.Popup.Services;
using PrisaNex.Model;
using rentaLix.GlobalPopUpAndLoading;

namespace rentaLix.ViewModels
{
    public class ForgotPasswordPageViewModel : ViewModelBase
    {
        string username;
        INavigationService _navigationService;
        WebServiceManager webServiceManager;
        public string Username
        {
            get { return username; }
            set
            {
                SetProperty(ref username, value);
            }
        }


        public ForgotPasswordPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            _navigationService = navigationService;
            webServiceManager = new WebServiceManager();
        }
        #region CommandS

        DelegateCommand<string> _AccessNextCommand;
        /// <summary>
        /// The command is created on first read and cached in _AccessNextCommand.
        /// </summary>
        public DelegateCommand<string> AccessNextCommand =>
            _AccessNextCommand ?? (_AccessNextCommand = new DelegateCommand<string>(async (name) =>
            {
                await ExecuteAccessNextCommand(name);
            }));

        async Task ExecuteAccessNextCommand(string name)
        {
            try
            {
                // Without a connection every action except Cancel is stopped with an alert, while
                // Cancel still navigates back.
                if (!Constants.Internet && name != "Cancel")
                {
                    await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.NoInternetConnection, AppResources.Checkyourinternetconnection));
                    return;
                }
                // A name that matches none of the cases does nothing.
                switch (name)
                {
                    case "Cancel":
                        await _navigationService.GoBackAsync();
                        break;
                    case "Already":
                        NavigationParameters parameter = new NavigationParameters();
                        parameter.Add("Username", Username);
                        parameter.Add("Message", "1");
                        await _navigationService.NavigateAsync(nameof(Views.TokenPage), parameter);
                        break;
                    case "Username":
                        // Null, empty or whitespace-only usernames are rejected before any request
                        // is made.
                        if (string.IsNullOrEmpty(Username?.Trim()))
                        {
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, AppResources.Usrenamecantbe));
                            return;
                        }
                        IsBusy = true;
                        // The app identifier is Constants.AppName cast to a byte.
                        PasswordResetModel passwordResetModel = new PasswordResetModel()
                        {
                            UserName = Username,
                            AppName = (byte)rentaLix.ServiceConfiguration.Constants.AppName
                        };
                        var result = await webServiceManager.ForgotpasswordGenerateToken(passwordResetModel);
                        IsBusy = false;
                        // TokenPage opens only after the service reports success; otherwise the
                        // page stays and shows the service's error message.
                        if (result.IsSuccess)
                        {
                            NavigationParameters tokenParameters = new NavigationParameters();
                            tokenParameters.Add("Username", Username);
                            tokenParameters.Add("Message", "0");
                            await _navigationService.NavigateAsync(nameof(Views.TokenPage), tokenParameters);
                        }
                        else
                            await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, result.ErrorMessage));
                        break;
                }


            }
            catch (Exception e)
            {
                // Exceptions are only written to the console, and no popup is shown.
                Console.WriteLine(e.Message);
            }
        }

        #endregion

        public override void Initialize(INavigationParameters parameters)
        {
            // Pre-fills Username from the "Username" navigation parameter whenever any parameters
            // are passed.
            if (parameters.Count != 0)
            {
                Username = parameters["Username"] as string;
            }
        }


    }
}
