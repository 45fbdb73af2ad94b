/*
 * Shows a message's location on a Google map: each time the page appears, it reads coordinates
 * from the bound view model, replaces the map's pins with one red marker there, centres a
 * half-mile view on it and sets the map's controls. Tapping the map runs the view model's location
 * command.
 */
using System;
using rentaLix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageDetailsPage : ContentPage
    {
        public MessageDetailsPage()
        {
            InitializeComponent();         
        }
        MessageDetailsPageViewModel model;

        protected override void OnAppearing()
        {
            // The BindingContext must already be a MessageDetailsPageViewModel when the page
            // appears; otherwise model is null and the next line throws.
            model = BindingContext as MessageDetailsPageViewModel;
            MapFrame.IsVisible = model.Latitude == 0;
            var pin = new Pin
            {
                Type = PinType.Place,
                Position = new Position(model.Latitude, model.Longitude),
                Label = "",
                Icon = BitmapDescriptorFactory.DefaultMarker(Color.Red),
            };
            // Clearing first keeps a single pin when the page reappears.
            map.Pins.Clear();
            map.Pins.Add(pin);
            map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(model.Latitude, model.Longitude), Distance.FromMiles(0.5)), true);

            map.UiSettings.CompassEnabled = false;
            map.UiSettings.MyLocationButtonEnabled = true;
            map.UiSettings.ScrollGesturesEnabled = true;
            map.UiSettings.RotateGesturesEnabled = true;
            map.UiSettings.TiltGesturesEnabled = true;
            map.UiSettings.ZoomControlsEnabled = true;
            map.UiSettings.ZoomGesturesEnabled = true;
            map.MapType = MapType.Street;
        }

        private void map_MapClicked(object sender, MapClickedEventArgs e)
        {
            // Relies on OnAppearing having set model before any map tap.
            model.LocationCommand.Execute();
        }
    }
}
