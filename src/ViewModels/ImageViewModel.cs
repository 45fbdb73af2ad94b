/*
 * Holds an image and a title that arrive through navigation parameters, so a page can bind to them
 * once Initialize has copied them in.
 */
using Prism.Navigation;
using Newtonsoft.Json;
using Xamarin.Forms;
using Plugin.Multilingual;
namespace rentaLix.ViewModels
{
    public class ImageViewModel : ViewModelBase
    {
        ImageSource _Image;
        public ImageSource Image
        {
            get { return _Image; }
            set { SetProperty(ref _Image, value); }
        }

        public ImageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
        }

        public override void Initialize(INavigationParameters parameters)
        {
            // With no parameters at all, Image and Title keep their current values.
            if (parameters.Count != 0)
            {
                Image = parameters["Image"] as ImageSource;
                // A null or non-string title falls back to "Image".
                Title = parameters["Title"] as string ?? "Image";
            }
        }
    }
}
