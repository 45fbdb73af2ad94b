/*
 * A popup for entering a number plate and notes, with an optional DVLA lookup; the caller's action
 * receives the result. CheckValidation enables Save and DVLA only for a non-blank plate. A
 * successful lookup is cached together with its plate, and Save reuses it only while the plate
 * text still matches. Otherwise Save sends an empty DVLAModel and then requires notes.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.Popups;
using rentaLix.ServiceConfiguration;
using PrisaNex.AppResource;
using PrisaNex.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NumberPlatePopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Called with the plate, the notes, an empty string, the DVLA data, and "save" or "call".
        /// This popup passes 0 for both decimals on both paths.
        /// </summary>
        Action<string, string, string, DVLAModel, string, decimal, decimal> _action;
        DVLAModel dvlaModel;
        string dvlaPlate;

        public NumberPlatePopup(string plate, Action<string, string, string, DVLAModel, string, decimal, decimal> action)
        {
            InitializeComponent();
            _action = action;
            Plate.Text = plate;
            CheckValidation();
        }

        private void Plate_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckValidation();
        }

        private void CheckValidation()
        {
            Save.IsEnabled = !string.IsNullOrEmpty(Plate.Text?.Trim());
            DVLA.IsEnabled = Save.IsEnabled;
        }

        private async void DVLA_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new DVLAConfirmationPopup(async (x) =>
            {
                if (x == "save")
                {
                    await CheckDVLA();
                }
            }), true);
        }

        private async Task CheckDVLA()
        {
            string plate = Plate.Text.Trim();
            // box is shown only while the request runs.
            box.IsVisible = true;
            var response = await new WebServiceManager().GetDVLADetails(plate);
            box.IsVisible = false;
            // WebService reports a failed call with ErrorCode -1 and the exception text, and the
            // alert below shows that text.
            if (response.ErrorCode == 0 && response.Data != null)
            {
                dvlaModel = response.Data;
                dvlaPlate = plate;
                await PopupNavigation.Instance.PushAsync(new DVLAPopup(plate, dvlaModel, string.Empty, (dvla, data) =>
                {
                    if (data == "save" || data == "call")
                    {
                        // Notes.Text is read when DVLAPopup answers, so edits made in the meantime
                        // are included; any answer other than save or call does nothing.
                        _action.Invoke(plate, Notes.Text, string.Empty, dvla, data, 0, 0);
                    }
                }), true);
            }
            else
            {
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Failed, response.ErrorMessage), true);
            }
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            string plate = Plate.Text.Trim();
            // For example, a lookup for "AB12" followed by editing the plate to "AB13" drops the
            // cached data, so notes become required.
            DVLAModel dvla = plate == dvlaPlate ? dvlaModel : new DVLAModel();
            if ((dvla.Color == null || dvla.Model == null || dvla.Make == null) && string.IsNullOrEmpty(Notes.Text?.Trim()))
            {
                await PopupNavigation.Instance.PushAsync(new AlertPop_Up(AppResources.Alert, AppResources.PleaseFillNotes), true);
                return;
            }
            // Popped first, so the action runs with this popup already off the stack.
            await PopupNavigation.Instance.PopAsync(true);
            _action.Invoke(plate, Notes.Text, string.Empty, dvla, "save", 0, 0);
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Closes the popup without calling the action.
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
