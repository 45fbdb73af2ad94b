using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace rentaLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailsHorsePage : ContentPage
    {
        public DetailsHorsePage()
        {
            InitializeComponent();
            this.Visual = VisualMarker.Material;
			// iOS 13 safe area layout support.
			On<iOS>().SetUseSafeArea(true);

			Title=PrisaNex.Helpers.TranslateHelper.Translate("MyPossession_Title");

        }
    }
}
