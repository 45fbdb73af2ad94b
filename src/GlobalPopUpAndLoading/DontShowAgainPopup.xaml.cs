/*
 * Shows a popup that closes itself and then runs a caller-supplied action when its button is
 * pressed, while its checkbox writes the opposite of its checked state to the "VehiclePopup"
 * preference.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.GlobalPopUpAndLoading
    {
    [XamlFilePath("GlobalPopUpAndLoading\\DontShowAgainPopup.xaml")]
    public partial class DontShowAgainPopup : PopupPage
        {
        private Action _action;
        public DontShowAgainPopup(Action action)
            {
            InitializeComponent();
            _action = action;
            }

        async void Button_Clicked(object sender, EventArgs e)
            {
            // Awaiting the pop first means the action runs only after this popup has left the
            // popup stack.
            await PopupNavigation.Instance.PopAsync();
            _action();
            }

        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
            {
            if (e.Value == true)
                {
                Preferences.Set("VehiclePopup", false);
                }
            else
                {
                Preferences.Set("VehiclePopup", true);
                }

            }
        }
    }
