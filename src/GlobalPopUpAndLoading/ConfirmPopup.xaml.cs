using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;


namespace rentaLix.GlobalPopUpAndLoading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        Action<string> Yes;
        public ConfirmPopup(string _Heading, string _Message, Action<string> _Yes, string CancelButtenText = "", string OkButtenText = "", string _Note = null)
        {
            InitializeComponent();
            Heading.Text = _Heading;
            Message.Text = _Message;
            Note.Text = _Note;
            Yes = _Yes;
            if (!string.IsNullOrEmpty(CancelButtenText))
                BtnN.Text = CancelButtenText;
            if (!string.IsNullOrEmpty(OkButtenText))
                BtnY.Text = OkButtenText;
        }

        private async void BtnN_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
            Yes("no");
        }

        private async void BtnY_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
            Yes("yes");
        }
    }
}
