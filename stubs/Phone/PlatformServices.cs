// The stand-in phone's platform services, registered as a platform project registers them: each prints what a phone would do.
using System;
using System.Threading.Tasks;
using rentaLix.DependencyServices;

namespace Phone
{
    public class PhoneCall : IPhoneCall
    {
        public void MakeQuickCall(string PhoneNumber) => Console.WriteLine($"[phone] calling {PhoneNumber}");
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
