/*
 * Shows a confirmation popup with guidance text for a vehicle check, then reports the user's
 * choice to a caller-supplied callback as "cancel" or "save" once the popup has closed.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DVLAConfirmationPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        string _registrationNo;
        /// <summary>
        /// Callback that receives the choice string; each button handler calls it exactly once.
        /// </summary>
        Action<string> action;
        public DVLAConfirmationPopup(Action<string> action)
        {
            InitializeComponent();
            // Set after InitializeComponent, which must run first so that NotesLabel1 exists.
            NotesLabel1.Text = "Only use this feature if you believe a criminal offence may have occurred.\n\nThe DVLA check identifies if the vehicle is taxed and has a valid MOT, or has been SORN’d.\n\nIf a vehicle fails the check or does not match the description, first check the registration number is correct.\n\nIf it is and the vehicle is still in view you could dial 999 or if it is out of view dial 101.\n\nDepending on your GSM connection the check may take a few seconds. This feature can be used once per day.";
            this.action = action;
        }

        public async void Exit_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
            // Runs only after PopAsync finishes, so the callback sees this popup already closed.
            action.Invoke("cancel");
        }

        public async void Save_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
            // Awaiting the pop first means the caller acts on "save" with the popup gone.
            action.Invoke("save");
        }
    }
}
