/*
 * Builds the app's Loading view inside a bare Application and ContentPage, with no phone session,
 * and checks that its visibility and label follow the page's binding context. BusyModel raises
 * PropertyChanged only for IsBusy, so LoadingText has to be set before the model is bound.
 */
using System.ComponentModel;
using System.Linq;
using rentaLix.GlobalPopUpAndLoading;
using Xamarin.Forms;
using Xunit;

namespace PrisaNex.Tests
{
    public class LoadingViewTests
    {
        class BusyModel : INotifyPropertyChanged
        {
            bool isBusy;
            public event PropertyChangedEventHandler PropertyChanged;
            public string LoadingText { get; set; }
            public bool IsBusy
            {
                get => isBusy;
                set { isBusy = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsBusy))); }
            }
        }

        // The app's Loading view, built from its XAML, shows while its page's view model is busy, with the model's text.
        [Fact]
        public void LoadingFollowsTheViewModelOfItsPage()
        {
            // The two resource keys are added to the Application before Loading is constructed.
            var app = new Application();
            app.Resources["Dark"] = Color.Black;
            app.Resources["MeadiumLabel"] = new Style(typeof(Label));
            var page = new ContentPage { Content = new Loading() };
            var model = new BusyModel { LoadingText = "Saving", IsBusy = true };

            // The context is set on the page, and Loading gets it through binding-context
            // inheritance.
            page.BindingContext = model;
            var loading = (Loading)page.Content;
            var label = Descendants(loading).OfType<Label>().Single();

            Assert.True(loading.IsVisible);
            Assert.Equal("Saving", label.Text);
            model.IsBusy = false;
            Assert.False(loading.IsVisible);
        }

        /// <summary>
        /// Depth-first, each element before its own children; Single above fails unless exactly one
        /// Label is found.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Element> Descendants(Element e)
            => e.LogicalChildren.SelectMany(c => new[] { c }.Concat(Descendants(c)));
    }
}
