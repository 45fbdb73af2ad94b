/*
 * Backs the local data screen: on Initialize it awaits the inherited DisplayLocalDataMethod, and
 * the constructor only keeps the navigation service and creates a WebServiceManager.
 */
using rentaLix.ServiceConfiguration;
using Prism.Navigation;
using PrisaNex.Model;
using PrisaNex.ViewModels;
using Prism.Services;
using System;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace rentaLix.ViewModels
{
    public class LocalDataPageViewModel : ViewModelBase
    {
        public INavigationService _navigationService;
        WebServiceManager webServiceManager;
        public LocalDataPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            webServiceManager = new WebServiceManager();
        }

        public override async void Initialize(INavigationParameters parameters)
        {
            // Initialize is async void, so its caller does not wait for the load to finish.
            await DisplayLocalDataMethod();
        }
    }
}
