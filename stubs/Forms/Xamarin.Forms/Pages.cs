// Stand-in for Xamarin.Forms (pages, navigation stacks and the application), written for the PrisaNex app: it draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task<Page> PopAsync();
        Task PopToRootAsync();
        Task PushModalAsync(Page page);
        Task<Page> PopModalAsync();
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page));
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public IList<ToolbarItem> ToolbarItems { get; }

        public Page() { ToolbarItems = new ElementCollection<ToolbarItem>(this); }

        // The navigation of the NavigationPage that holds the page, else of the application's modal stack.
        public INavigation Navigation
        {
            get
            {
                for (Element e = this; e != null; e = e.Parent)
                    if (e is NavigationPage nav) return nav.Stack;
                // Outside a NavigationPage, this stub falls back to the application's modal stack,
                // so PushAsync there pushes the page modally. On Android, Xamarin.Forms throws
                // instead, asking for a NavigationPage.
                return Application.Current?.ModalNavigation;
            }
        }

        public bool IsAppearing { get; private set; }

        public void SendAppearing()
        {
            if (IsAppearing) return;
            IsAppearing = true;
            OnAppearing();
            foreach (var child in Children) child.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!IsAppearing) return;
            IsAppearing = false;
            foreach (var child in Children) child.SendDisappearing();
            OnDisappearing();
        }

        // The page that shows now inside this one (a navigation stack's top, a master-detail's detail).
        internal virtual IEnumerable<Page> Children => Enumerable.Empty<Page>();

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        // The phone's back key: true when the page (or what it holds) dealt with it.
        public bool SendBackButtonPressed() => OnBackButtonPressed();
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage),
            propertyChanged: (b, o, n) => { ((Element)b).Release(o); ((Element)b).Adopt(n); });
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage),
            propertyChanged: (b, o, n) => { ((Element)b).Release(o); ((Element)b).Adopt(n); });
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);

        public static void SetTitleView(BindableObject bindable, View value) => bindable.SetValue(TitleViewProperty, value);
        public static View GetTitleView(BindableObject bindable) => (View)bindable.GetValue(TitleViewProperty);
        public static void SetHasNavigationBar(BindableObject bindable, bool value) => bindable.SetValue(HasNavigationBarProperty, value);

        internal readonly NavigationStackImpl Stack;

        public NavigationPage() { Stack = new NavigationStackImpl(this); }
        public NavigationPage(Page root) : this() { Stack.PushAsync(root).Wait(); }

        public Page CurrentPage => Stack.NavigationStack.LastOrDefault();
        public Page RootPage => Stack.NavigationStack.FirstOrDefault();
        internal override IEnumerable<Page> Children => CurrentPage == null ? Enumerable.Empty<Page>() : new[] { CurrentPage };

        public Task PushAsync(Page page) => Stack.PushAsync(page);
        public Task<Page> PopAsync() => Stack.PopAsync();

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed()) return true;
            if (Stack.NavigationStack.Count > 1) { Stack.PopAsync(); return true; }
            return false;
        }

        internal sealed class NavigationStackImpl : INavigation
        {
            readonly NavigationPage owner;
            readonly List<Page> stack = new List<Page>();
            public NavigationStackImpl(NavigationPage owner) { this.owner = owner; }
            public IReadOnlyList<Page> NavigationStack => stack;
            public IReadOnlyList<Page> ModalStack => Application.Current?.ModalNavigation.ModalStack ?? new Page[0];

            public Task PushAsync(Page page)
            {
                var shown = owner.IsAppearing;
                stack.LastOrDefault()?.SendDisappearing();
                stack.Add(page);
                owner.Adopt(page);
                if (shown) page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task<Page> PopAsync()
            {
                if (stack.Count <= 1) return Task.FromResult<Page>(null);
                var page = stack[stack.Count - 1];
                page.SendDisappearing();
                stack.RemoveAt(stack.Count - 1);
                owner.Release(page);
                if (owner.IsAppearing) stack.Last().SendAppearing();
                return Task.FromResult(page);
            }

            public async Task PopToRootAsync()
            {
                while (stack.Count > 1) await PopAsync();
            }

            public Task PushModalAsync(Page page) => Application.Current.ModalNavigation.PushModalAsync(page);
            public Task<Page> PopModalAsync() => Application.Current.ModalNavigation.PopModalAsync();

            // Prism lays a stack out without showing each page on the way.
            internal void Insert(Page page) { stack.Add(page); owner.Adopt(page); }
            internal void Remove(Page page) { stack.Remove(page); owner.Release(page); }
        }
    }

    public class MasterDetailPage : Page
    {
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(MasterDetailPage), false, BindingMode.TwoWay,
            (b, o, n) => ((MasterDetailPage)b).IsPresentedChanged?.Invoke(b, EventArgs.Empty));
        Page master, detail;

        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }
        public event EventHandler IsPresentedChanged;

        /// <summary>
        /// Xamarin.Forms throws InvalidOperationException when the Master page has no Title; this
        /// stub accepts any page, or null.
        /// </summary>
        public Page Master { get => master; set { Release(master); master = value; Adopt(value); } }

        public Page Detail
        {
            get => detail;
            // Detail may be set back to null here. Xamarin.Forms throws ArgumentNullException once
            // a detail has been set.
            set
            {
                detail?.SendDisappearing();
                Release(detail);
                detail = value;
                Adopt(value);
                if (IsAppearing) value?.SendAppearing();
            }
        }

        internal override IEnumerable<Page> Children => detail == null ? Enumerable.Empty<Page>() : new[] { detail };

        protected override bool OnBackButtonPressed() => detail?.SendBackButtonPressed() ?? false;
    }

    public class Application : Element
    {
        static Application current;
        Page mainPage;
        internal readonly ModalStackImpl ModalNavigation = new ModalStackImpl();

        public Application() { current = this; }

        public static Application Current { get => current; set => current = value; }

        public Page MainPage
        {
            get => mainPage;
            set
            {
                mainPage?.SendDisappearing();
                Release(mainPage);
                mainPage = value;
                Adopt(value);
                mainPage?.SendAppearing();
            }
        }

        /// <summary>
        /// This is fixed at Light whatever UserAppTheme holds. In Xamarin.Forms it gives
        /// UserAppTheme when that is set, else the phone's theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public OSAppTheme UserAppTheme { get; set; }

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        // What the phone does when the app is opened, sent to the background and brought back.
        public void SendStart() => OnStart();
        public void SendSleep() => OnSleep();
        public void SendResume() => OnResume();

        internal sealed class ModalStackImpl : INavigation
        {
            readonly List<Page> modal = new List<Page>();
            public IReadOnlyList<Page> NavigationStack => new Page[0];
            public IReadOnlyList<Page> ModalStack => modal;
            public Task PushAsync(Page page) => PushModalAsync(page);
            public Task<Page> PopAsync() => PopModalAsync();
            public Task PopToRootAsync() => Task.CompletedTask;

            public Task PushModalAsync(Page page)
            {
                modal.Add(page);
                current.Adopt(page);
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync()
            {
                if (modal.Count == 0) return Task.FromResult<Page>(null);
                var page = modal[modal.Count - 1];
                modal.RemoveAt(modal.Count - 1);
                page.SendDisappearing();
                current.Release(page);
                return Task.FromResult(page);
            }
        }
    }

    [ContentProperty(nameof(Platforms))]
    public class OnPlatform<T>
    {
        public IList<On> Platforms { get; } = new List<On>();
        public T Android { get; set; }
        public T iOS { get; set; }
        public T Default { get; set; }

        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            var on = onPlatform.Platforms.FirstOrDefault(p => p.Platform.Split(',').Select(x => x.Trim()).Contains(Device.RuntimePlatform));
            if (on != null) return (T)TypeConversion.ConvertTo(on.Value, typeof(T));
            return Device.RuntimePlatform == Device.iOS ? onPlatform.iOS : onPlatform.Android ?? onPlatform.Default;
        }
    }

    public class On
    {
        public string Platform { get; set; }
        public object Value { get; set; }
    }
}
