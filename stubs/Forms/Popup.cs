// Stand-in for Rg.Plugins.Popup (Pages and Services), written for the PrisaNex app: a stack of popups over the app's pages.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
        public object Animation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation : Contracts.IPopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();

        public static Contracts.IPopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack => stack;

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (stack) stack.Add(page);
            page.Parent = Application.Current;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        // The popup on top when the pop is asked leaves once its animation has run, after the caller's next step:
        // a second pop asked meanwhile finds the same popup and does nothing more.
        public async Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (stack)
            {
                if (stack.Count == 0) return;
                page = stack.Last();
            }
            await Task.Yield();
            Close(page);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            List<PopupPage> all;
            lock (stack) all = stack.ToList();
            await Task.Yield();
            all.Reverse();
            foreach (var page in all) Close(page);
        }

        void Close(PopupPage page)
        {
            lock (stack)
                if (!stack.Remove(page)) return;
            page.SendDisappearing();
            if (page.Parent == Application.Current) page.Parent = null;
        }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class iOS { }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    // The iOS safe-area setting: kept on the page, it changes nothing here.
    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.CreateAttached("UseSafeArea", typeof(bool), typeof(Page), false);
    }
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific { internal static class NamespaceMarker { } }
