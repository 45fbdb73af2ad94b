/*
 * Popup page that fills three text elements with a model's name, what3words and GPS values, and
 * when tapped closes itself and then runs an optional callback.
 */
using Rg.Plugins.Popup.Services;
using System;
using PrisaNex.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace rentaLix.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class W3WPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        W3WModel _obj;
        Action _action;

        public W3WPopup(W3WModel obj, Action action = null)
        {
            InitializeComponent();
            _obj = obj;
            Name.Text = obj.Name;
            w3w.Text = obj.what3words;
            GPS.Text = obj.GPS;
            _action = action;

        }

        async void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            // Awaiting the close first means the callback runs only after this popup has left the
            // stack; with no callback, nothing more happens.
            await PopupNavigation.Instance.PopAsync(true);
            _action?.Invoke();
        }
    }
}
