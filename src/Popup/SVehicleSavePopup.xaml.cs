/*
 * Shows a popup that summarises a saved vehicle. It displays the registration in upper case, the
 * notes, the w3w text, and the make, model, colour and MOT/SORN/TAX status colours from the DVLA
 * model. The DVLA section is visible only when the flag is set. A tap closes the popup and then
 * runs the supplied callback.
 */
using System;
using PrisaNex.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SVehicleSavePopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        DVLAModel dVLAModel;
        Action _action;
        public SVehicleSavePopup(string Vehiclenumber, string notes, string w3w, DVLAModel _dVLAModel, bool IsDVLAChecked,Action action)
        {
            InitializeComponent();
            // The format gives the weekday and 12-hour time, e.g. "Monday 02:05 PM", with no
            // calendar date.
            date.Text = DateTime.Now.ToString("dddd hh:mm tt");

            Notes.Text = "Notes : " + notes;
            vehiclenumber.Text = Vehiclenumber.ToUpper();
            dVLAModel = _dVLAModel;
            W3W.Text = w3w;
            Model.Text = dVLAModel.Model;
            Make.Text = dVLAModel.Make;

            LColor.Text = dVLAModel.Color;

            // When MOTColor is null, all three badges keep their XAML backgrounds.
            if (dVLAModel.MOTColor != null)
            {
                MOT.BackgroundColor = Color.FromHex(dVLAModel.MOTColor);
                SORN.BackgroundColor = Color.FromHex(dVLAModel.SORNColor);
                TAX.BackgroundColor = Color.FromHex(dVLAModel.TAXColor);
            }

            DVLA_Info.IsVisible = IsDVLAChecked;
            _action = action;
        }
        async void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            // The popup is awaited off the stack before the callback runs, so the callback acts on
            // the page beneath.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            _action?.Invoke();
        }

    }
}
