/*
 * Shows a popup where the user picks a report reason, then hands the matching ReportType to a
 * callback from the caller. The page is its own binding context, so Selection carries the picked
 * text and raises change notices through SetProperty. On button press that text is matched against
 * three localized strings. The page then either pushes an alert popup or pops itself and runs the
 * callback.
 */
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using static PrisaNex.AppResource.AppResources;
using System.ComponentModel;
using PrisaNex.AppResource;
using System.Runtime.CompilerServices;
using rentaLix.ServiceConfiguration;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ReportType = rentaLix.ServiceConfiguration.Constants.ReportType;

namespace rentaLix.GlobalPopUpAndLoading
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportPopup : PopupPage, INotifyPropertyChanged
    {
        Action<ReportType> _action;
        ReportType reportType;

        string _Selection;
        public string Selection
        {
            get { return _Selection; }
            set { SetProperty(ref _Selection, value); }
        }

        public ReportPopup(Action<ReportType> action, bool _IsSold = true)
        {
            InitializeComponent();
            BindingContext = this;
            _action = action;
            // When _IsSold is false, the element named IsSold is hidden.
            IsSold.IsVisible = _IsSold;
        }
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }


        private async void Button_Clicked(object sender, EventArgs e)
        {
            if (Selection == AppResources.Lost)
            {
                reportType = ReportType.Lost;
            }
            else if (Selection == AppResources.Stolen)
            {
                reportType = ReportType.Stolen;
            }
            else if (Selection == AppResources.Sold)
            {
                reportType = ReportType.Sold;
            }

            // A Selection matching none of the three strings leaves reportType unchanged. If it
            // equals ReportType.None, an alert is shown and this popup stays open.
            if (reportType == ReportType.None)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertPop_Up(Alert, PleaseSelectReportType));
            }
            else
            {
                // Popping first means the callback runs only after this popup has left the popup
                // stack.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                _action.Invoke(reportType);
            }

        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values return false without raising PropertyChanged, so setting the same text
            // again sends no notice.
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
