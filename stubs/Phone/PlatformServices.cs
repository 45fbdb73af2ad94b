// The stand-in phone's platform services, registered as a platform project registers them: each prints what a phone would do.
using System;
using System.Threading;
using System.Threading.Tasks;
using rentaLix.DependencyServices;

namespace Phone
{
    public class PhoneCall : IPhoneCall
    {
        // The call takes the screen; when it ends the app comes back to the front, and Android shows its page again.
        public void MakeQuickCall(string PhoneNumber)
        {
            Console.WriteLine($"[phone] calling {PhoneNumber}");
            SynchronizationContext.Current?.Post(_ =>
            {
                var app = Xamarin.Forms.Application.Current;
                app.MainPage?.SendDisappearing();
                app.SendSleep();
                Console.WriteLine("[phone] the call has ended: back to the app");
                app.SendResume();
                app.MainPage?.SendAppearing();
            }, null);
        }
    }

    public class PhoneLocation : ILocationPopUp
    {
        // The phone has no image codec here: the picture is handed back as it is.
        public byte[] ImageResizer(byte[] imageData, float width, float height)
        {
            Console.WriteLine($"[phone] resizes the picture to fit {width}x{height}");
            return imageData;
        }

        public Task LocationPopup()
        {
            Console.WriteLine("[phone] asks the user to turn on location");
            return Task.CompletedTask;
        }

        public void OpenAppSettings() => Console.WriteLine("[phone] opens the app's settings");
    }
}
