using Xamarin.Forms;

namespace rentaLix.Views {
    public partial class SubscriptionPage : global::Xamarin.Forms.ContentPage {
    }
}
