/*
 * Shows a Google map with one pin at coordinates handed over by Prism navigation, and lets the
 * user switch between street and hybrid views. MapPageViewModel.Initialize stores the "lat" and
 * "lang" parameters, and OnAppearing reads them through the page's BindingContext to place the pin
 * and center a half-mile region on it. Both buttons follow one color rule: the button for the
 * active map type is gray and the other has the accent color.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.GoogleMaps;
using rentaLix.ViewModels;
using Prism.Navigation;
    
namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPage : ContentPage
    {
        public MapPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selecting hybrid grays BtnHybrid and gives BtnStreet the accent color, the mirror image
        /// of BtnStreet_Clicked.
        /// </summary>
        public void BtnHybrid_Clicked(object sender, EventArgs e)
        {
            map.MapType = Xamarin.Forms.GoogleMaps.MapType.Hybrid;
            BtnStreet.BackgroundColor = Color.FromHex("#5c1513");
            BtnHybrid.BackgroundColor = Color.Gray;
        }

        private void BtnStreet_Clicked(object sender, EventArgs e)
        {
            map.MapType = Xamarin.Forms.GoogleMaps.MapType.Street;
            BtnStreet.BackgroundColor = Color.Gray;
            BtnHybrid.BackgroundColor = Color.FromHex("#5c1513");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // If BindingContext is not a MapPageViewModel, viewModel is null and both the pin and
            // the map center fall back to latitude 0, longitude 0.
            var viewModel = this.BindingContext as MapPageViewModel;

            //WARNING: To use current location, make sure to request permission to the user to access to.

            // Adds a marker on the map.
            var pin = new Pin
            {
                Type = PinType.Place,
                Position = new Position(viewModel?.Lat ?? 0, viewModel?.Lang ?? 0),
                Icon = BitmapDescriptorFactory.DefaultMarker(Color.Blue),
                Label = "My Location"
            };
            // Clearing first keeps exactly one pin when the page appears again.
            map.Pins.Clear();
            map.Pins.Add(pin);

            // Moves to the pin's position
            map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(viewModel?.Lat ?? 0, viewModel?.Lang ?? 0), Distance.FromMiles(0.5)), true);

            // The following settings are optional.
            // https://developers.google.com/maps/documentation/android-api/map?hl=ja#zoom
            // https://developers.google.com/maps/documentation/ios-sdk/controls?hl=ja#gesture
            map.UiSettings.CompassEnabled = false;
            map.UiSettings.MyLocationButtonEnabled = true;
            map.UiSettings.ScrollGesturesEnabled = true;
            map.UiSettings.RotateGesturesEnabled = true;
            map.UiSettings.TiltGesturesEnabled = true;
            map.UiSettings.ZoomControlsEnabled = true;
            map.UiSettings.ZoomGesturesEnabled = true;
            // Every appearance resets the map to street view, and the button colors are set to
            // match.
            map.MapType = MapType.Street;
            BtnStreet.BackgroundColor = Color.Gray;
            BtnHybrid.BackgroundColor = Color.FromHex("#5c1513");
        }
    }

    public class MapPageViewModel : ViewModelBase
    {
        public MapPageViewModel(INavigationService navigationService) : base(navigationService)
        {
        }
        public double Lat { get; set; }
        public double Lang { get; set; }
        
    public override void Initialize(INavigationParameters parameters)
    {
            if (parameters.Count != 0)
            {
                Lat = Convert.ToDouble(parameters["lat"]);
                Lang = Convert.ToDouble(parameters["lang"]);
            }
        }
    }
}
