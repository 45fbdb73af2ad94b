/*
 * Code-behind for a page whose button shows the Refresh indicator for two seconds, then hides it.
 */
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using rentaLix.Helpers;
using rentaLix.ViewModels;
using Xamarin.Essentials;

namespace rentaLix.Views
{
	public partial class InternetConnectivity : ContentPage
	{
		public InternetConnectivity()
		{
            InitializeComponent();
			
			Refresh.IsRefreshing = false;
        }
     
		private async void Button_Clicked(object sender, EventArgs e)
		{
			Refresh.IsRefreshing = true;

			// The indicator stays visible for a fixed two seconds, and nothing else runs in
			// between.
			await Task.Delay(2000);
			Refresh.IsRefreshing = false;

		}

		protected override bool OnBackButtonPressed()
		{
			// Returning false keeps the default back navigation instead of cancelling it.
			return false;
		}
	}
}
