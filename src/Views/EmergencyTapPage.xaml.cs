/*
 * Runs the follow-up steps after an emergency call, using a stage number in the view model's
 * CallAgain. The page keeps its view model in a static property so that both the static PhoneCall
 * method and the Android-only OnAppearing handler can read the location and the stage. At stage 1
 * the page shows the what3words/GPS popup and then asks whether to call a second emergency number.
 * The "Yes" preference then decides whether that number is dialled (moving to stage 2) or an SMS
 * is offered instead. At stage 2 the page goes straight to the SMS offer, and each stage is reset
 * to 0 before its popups are pushed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using rentaLix.DependencyServices;
using rentaLix.GlobalPopUpAndLoading;
using rentaLix.Popup;
using rentaLix.ViewModels;
using PrisaNex.AppResource;
using PrisaNex.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using rentaLix.Helpers;
namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmergencyTapPage : ContentPage
    {
        public EmergencyTapPage()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Static so that PhoneCall can reach it without a page instance; it is assigned only in
        /// OnAppearing, so PhoneCall needs the page to have appeared first.
        /// </summary>
        public static EmergencyTapPageViewModel ViewModels { get; private set; }

        /// <summary>
        /// Acts only when CallAgain is 1 or 2; any other value leaves it doing nothing beyond
        /// parsing the location strings.
        /// </summary>
        public static async Task PhoneCall()
        {
            // W3W is split on dots, and GPS on the first space, then each half on dots. For
            // example, GPS "51.30.12 0.7.39" gives "51", "30", "12" and "0", "7", "39". A GPS
            // value without a space throws here; a W3W value with fewer than three parts only
            // fails later, when the SMS text is built.
            string[] w3wmain = ViewModels.W3W.Split('.');
            string[] gps = ViewModels.GPS.Split(' ');
            string[] gps2north = gps[0].Split('.');
            string[] gps2west = gps[1].Split('.');
            // Stage 1: show the location, then offer a call to the second emergency number.
            if (ViewModels.CallAgain == 1)
            {
                // Cleared before any popup is pushed, so calling PhoneCall again while the popups
                // are open does not start stage 1 a second time.
                ViewModels.CallAgain = 0;
                // The second PushAsync argument turns on animation; the lambda is handed to
                // W3WPopup, which decides when it runs.
                await PopupNavigation.Instance.PushAsync(
                    new W3WPopup(
                        new W3WModel() {
                            Name = ViewModels.Name,
                            GPS = ViewModels.GPS,
                            what3words = ViewModels.W3W
                        }, async () =>
                        {
                            await PopupNavigation.Instance.PushAsync(
                                new NewConfirmPopup(
                                    AppResources.Confirmation,
                                    AppResources.callanotherEmergancy,
                                    async () =>
                                    {
                                        // Read only when the confirmation callback runs, not when
                                        // PhoneCall starts; if the preference was never set, the
                                        // default false sends the flow to the SMS offer.
                                        if (Preferences.Get("Yes", false))
                                        {
                                            // Only this stage-1 path in PhoneCall sets the "Phone"
                                            // preference; the Android OnAppearing path does not.
                                            Preferences.Set("Phone", true);
                                            // Stage 2 makes the next PhoneCall or Android
                                            // OnAppearing skip the call offer and go straight to
                                            // the SMS prompt.
                                            ViewModels.CallAgain = 2;
                                            // Dialling goes through the platform-specific
                                            // IPhoneCall service, which must be registered with
                                            // DependencyService for this call to work.
                                            DependencyService.Get<IPhoneCall>().MakeQuickCall(CommanHelper.EmergencyNo2);
                                        }
                                        else
                                        {
                                            ViewModels.CallAgain = 0;
                                            await PopupNavigation.Instance.PushAsync(
                                                new NewConfirmPopup(AppResources.Confirmation,
                                                    AppResources.DoYouWantSendThisNumberSMS, async () =>
                                                {
                                                    // Sms.ComposeAsync only opens the SMS composer,
                                                    // prefilled for both emergency numbers; the user
                                                    // still sends the message. Each location part is
                                                    // separated by spaces, and a null Type adds nothing
                                                    // to the text.
                                                    await Sms.ComposeAsync(new SmsMessage(
                                                        "Tack Register " + ViewModels.Type?.ToLower() + " from " +
                                                            Preferences.Get("Name", "") + " \n\n\n" +
                                                            "Their What three words location is:\n" + "\n" +
                                                            w3wmain[0] + "    " + w3wmain[1] + "    " + w3wmain[2] + " \n\n\n" +
                                                            "Their GPS Location is: \n" + "\n" +
                                                            gps2north[0] + "   " + gps2north[1] + "   " + gps2north[2] + "   North\n" + "\n" +
                                                            gps2west[0] + "   " + gps2west[1] + "   " + gps2west[2] + "   West\n",
                                                        new List<string> { CommanHelper.EmergencyNo1, CommanHelper.EmergencyNo2 }
                                                        ));

                                                }), true);
                                        }
                                    }), true);
                        }), true);

            }

            // Stage 2: the second number has already been dialled, so only the SMS is offered.
            if (ViewModels.CallAgain == 2)
            {
                // Reset first, so the SMS offer appears at most once per stage-2 pass.
                ViewModels.CallAgain = 0;
                await PopupNavigation.Instance.PushAsync(
                    new NewConfirmPopup(AppResources.Confirmation,
                        AppResources.DoYouWantSendThisNumberSMS, async () =>
                    {
                        await Sms.ComposeAsync(new SmsMessage(
                            "Tack Register " + ViewModels.Type?.ToLower() + " from " + Preferences.Get("Name", "") + " \n\n\n" +
                            "Their What three words location is:\n" + "\n" +
                            w3wmain[0] + "    " + w3wmain[1] + "    " + w3wmain[2] + " \n\n\n" +
                            "Their GPS Location is: \n" + "\n" +
                            gps2north[0] + "   " + gps2north[1] + "   " + gps2north[2] + "   North\n" + "\n" +
                            gps2west[0] + "   " + gps2west[1] + "   " + gps2west[2] + "   West\n",
                            new List<string> { CommanHelper.EmergencyNo1, CommanHelper.EmergencyNo2 }
                            ));

                    }), true);

            }
        }
        /// <summary>
        /// async void, so the delays and popups below run after the framework's appearing call has
        /// already returned.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The as-cast yields null if the BindingContext is some other type, and the CallAgain
            // reads below would then throw.
            ViewModels = this.BindingContext as EmergencyTapPageViewModel;
            // On Android only, returning to the page after a call resumes the pending stage from
            // here.
            if (Device.RuntimePlatform == "Android")
            {
                if (ViewModels.CallAgain == 1)
                {

                    string[] w3wmain = ViewModels.W3W.Split('.');
                    string[] gps = ViewModels.GPS.Split(' ');
                    string[] gps2north = gps[0].Split('.');
                    string[] gps2west = gps[1].Split('.');
                    // The two-second pause comes before CallAgain is cleared, so an appearance
                    // during the wait still sees stage 1.
                    await Task.Delay(2000);
                    ViewModels.CallAgain = 0;
                    await PopupNavigation.Instance.PushAsync(
                        new W3WPopup(
                            new W3WModel()
                            {
                                Name = ViewModels.Name,
                                GPS = ViewModels.GPS,
                                what3words = ViewModels.W3W
                            }, async () =>
                            {
                                await PopupNavigation.Instance.PushAsync(
                                    new NewConfirmPopup(
                                        AppResources.Confirmation,
                                        AppResources.callanotherEmergancy,
                                        async () =>
                                        {
                                            if (Preferences.Get("Yes", false))
                                            {
                                                // Unlike PhoneCall, this path leaves the "Phone"
                                                // preference untouched.
                                                ViewModels.CallAgain = 2;
                                                DependencyService.Get<IPhoneCall>().MakeQuickCall(CommanHelper.EmergencyNo2);
                                            }
                                            else
                                            {
                                                ViewModels.CallAgain = 0;
                                                await PopupNavigation.Instance.PushAsync(
                                                    new NewConfirmPopup(AppResources.Confirmation,
                                                        AppResources.DoYouWantSendThisNumberSMS, async () =>
                                                        {
                                                            await Sms.ComposeAsync(new SmsMessage(
                                                                "Tack Register " + ViewModels.Type?.ToLower() + " from " +
                                                                Preferences.Get("Name", "") + " \n\n\n" +
                                                                "Their What three words location is:\n" + "\n" +
                                                                w3wmain[0] + "    " + w3wmain[1] + "    " + w3wmain[2] + " \n\n\n" +
                                                                "Their GPS Location is: \n" + "\n" +
                                                                gps2north[0] + "   " + gps2north[1] + "   " + gps2north[2] + "   North\n" + "\n" +
                                                                gps2west[0] + "   " + gps2west[1] + "   " + gps2west[2] + "   West\n",
                                                                new List<string>
                                                                    { CommanHelper.EmergencyNo1, CommanHelper.EmergencyNo2 }
                                                                ));

                                                        }), true);
                                            }
                                        }), true);
                            }), true);

                }
                if (ViewModels.CallAgain == 2)
                {

                    string[] w3wmain = ViewModels.W3W.Split('.');
                    string[] gps = ViewModels.GPS.Split(' ');
                    string[] gps2north = gps[0].Split('.');
                    string[] gps2west = gps[1].Split('.');
                    // Cleared before the delay, so an appearance during the two-second wait sees 0
                    // and skips this branch.
                    ViewModels.CallAgain = 0;
                    await Task.Delay(2000);
                    await PopupNavigation.Instance.PushAsync(
                        new NewConfirmPopup(AppResources.Confirmation,
                            AppResources.DoYouWantSendThisNumberSMS, async () =>
                            {
                                await Sms.ComposeAsync(new SmsMessage(
                                    "Tack Register " + ViewModels.Type?.ToLower() + " from " +
                                    Preferences.Get("Name", "") + " \n\n\n" +
                                    "Their What three words location is:\n" + "\n" +
                                    w3wmain[0] + "    " + w3wmain[1] + "    " + w3wmain[2] + " \n\n\n" +
                                    "Their GPS Location is: \n" + "\n" +
                                    gps2north[0] + "   " + gps2north[1] + "   " + gps2north[2] + "   North\n" + "\n" +
                                    gps2west[0] + "   " + gps2west[1] + "   " + gps2west[2] + "   West\n",
                                    new List<string> { CommanHelper.EmergencyNo1, CommanHelper.EmergencyNo2 }
                                    ));

                            }), true);

                }
            }

        }

        /// <summary>
        /// Intercepts the hardware back button on this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // The navigation task is started but not awaited, so the handler returns at once.
            ViewModels._navigationService.NavigateAsync("/DashBoardPage/NavigationPage/HomePage");
            // Returning true stops the default back action, so the navigation above is the only
            // effect of pressing back.
            return true;
        }
    }
}
