/*
 * Shows the result of a vehicle registration lookup in a popup. When colour, make and model are
 * all present it fills the labels and status colours from the DVLAModel; otherwise it shows a
 * not-found notice and hides the status boxes and the first button. Each button closes popups and
 * passes the model and a command string back through the callback given to the constructor.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using PrisaNex.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Popups
{
    public partial class DVLAPopup : PopupPage
    {
        Action<DVLAModel, string> _action;
        DVLAModel dvlaModel;
        string w3w;
        public DVLAPopup(string Vehiclenumber, DVLAModel dVLAModel, string w3w, Action<DVLAModel, string> action)
        {
            InitializeComponent();
            _action = action;
            dvlaModel = dVLAModel;
            W3WLabel.Text = w3w;
            VehicleNumberLabel.Text = Vehiclenumber.ToUpper();
            // All three fields must be non-null for the record layout; any single null gives the
            // not-found layout.
            if (dvlaModel.Color != null && dvlaModel.Model != null && dvlaModel.Make != null)
            {
                MOT.BackgroundColor = Color.FromHex(dvlaModel.MOTColor);
                TAX.BackgroundColor = Color.FromHex(dvlaModel.TAXColor);
                SORN.BackgroundColor = Color.FromHex(dvlaModel.SORNColor);
                ColorLabel.Text = dvlaModel.Color;
                MakeLabel.Text = dvlaModel.Make;
                ModelLabel.Text = dvlaModel.Model;
                Btn1.BackgroundColor = Color.FromHex("#800080");
                Btn2.Text = "Add notes";
            }
            else
            {
                Btn1.BackgroundColor = Color.FromHex("#800080");
                Btn1.Text = "Save";
                Btn2.Text = "Add notes";
                Btn2.BackgroundColor = Color.Green;
                noDVLA.Text = "No DVLA record found";
                noDVLA.BackgroundColor = Color.Red;
                noDVLA.IsVisible = true;
                MOT.IsVisible = false;
                TAX.IsVisible = false;
                SORN.IsVisible = false;
                Message.Text = "Check registration number, if correct  add description of vehicle in notes, then save";
                Message.IsVisible = true;
                // With Btn1 hidden, Btn2 is the only way to continue when no record was found.
                Btn1.IsVisible = false;
            }
        }

        public async void Btn1_Clicked(object sender, EventArgs e)
        {

            // For "call" the callback runs before every popup is closed; for "save" the popups are
            // closed first and then the callback runs.
            if (dvlaModel.ShowCallButton)
            {
                _action(dvlaModel, "call");
                await PopupNavigation.Instance.PopAllAsync(true);
            }
            else
            {
                await PopupNavigation.Instance.PopAllAsync(true);
                _action(dvlaModel, "save");
            }

        }

        public async void Btn2_Clicked(object sender, EventArgs e)
        {
            // Only the top popup is removed here, unlike Btn1, which closes all of them.
            await PopupNavigation.Instance.PopAsync(true);
            // The constructor makes Message visible only when no record was found, so its
            // visibility decides between "invalid_no" and "Add_Notes".
            if (Message.IsVisible)
            {
                _action(dvlaModel, "invalid_no");
            }
            else
            {
                _action(dvlaModel, "Add_Notes");
            }
        }
    }
}
