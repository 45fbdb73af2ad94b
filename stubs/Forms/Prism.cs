// Stand-in for Prism (Prism.Core, Prism.Forms, Prism.DryIoc.Forms), written for the PrisaNex app: only the members that it calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    // Gives a page its view model: the one registered with the page, else the one named after it.
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached("AutowireViewModel", typeof(bool?), typeof(ViewModelLocator),
            propertyChanged: (b, o, n) => { if ((bool?)n == true) Autowire(b); });

        internal static readonly Dictionary<Type, Type> Registered = new Dictionary<Type, Type>();

        internal static void Autowire(BindableObject view)
        {
            if (view.BindingContext != null) return;
            var type = view.GetType();
            if (!Registered.TryGetValue(type, out var vmType))
            {
                var name = type.FullName.Replace(".Views.", ".ViewModels.");
                vmType = type.Assembly.GetType(name + (name.EndsWith("View") ? "Model" : "ViewModel"));
                if (vmType == null) return;
            }
            view.BindingContext = PrismApplicationBase.Container.Resolve(vmType, new PageNavigationService((Page)view));
        }
    }
}

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;
        public abstract bool CanExecute(object parameter);
        public abstract void Execute(object parameter);
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        readonly Action execute;
        readonly Func<bool> canExecute;
        /// <summary>
        /// A null execute or canExecute method is stored as given and fails only when the command
        /// is used; Prism's DelegateCommand constructors throw ArgumentNullException for a null
        /// method.
        /// </summary>
        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true) { }
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod) { execute = executeMethod; canExecute = canExecuteMethod; }
        public void Execute() => execute();
        public bool CanExecute() => canExecute();
        public override bool CanExecute(object parameter) => canExecute();
        public override void Execute(object parameter) => execute();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        readonly Action<T> execute;
        readonly Func<T, bool> canExecute;
        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true) { }
        /// <summary>
        /// No null check and no check on T are made here; Prism's DelegateCommand&lt;T&gt; throws
        /// ArgumentNullException for a null method and InvalidCastException when T is a value type
        /// that is not nullable.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod) { execute = executeMethod; canExecute = canExecuteMethod; }
        public void Execute(T parameter) => execute(parameter);
        public bool CanExecute(T parameter) => canExecute(parameter);
        /// <summary>
        /// The parameter goes through TypeConversion, so a string "3" reaches a
        /// DelegateCommand&lt;int&gt; as 3; Prism casts the object straight to T, which throws
        /// InvalidCastException for that string.
        /// </summary>
        public override bool CanExecute(object parameter) => canExecute((T)TypeConversion.ConvertTo(parameter, typeof(T)));
        public override void Execute(object parameter) => execute((T)TypeConversion.ConvertTo(parameter, typeof(T)));
    }
}

namespace Prism.Navigation
{
    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        int Count { get; }
        object this[string key] { get; }
        bool ContainsKey(string key);
        void Add(string key, object value);
    }

    public class NavigationParameters : INavigationParameters
    {
        readonly List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();
        public NavigationParameters() { }
        public int Count => entries.Count;
        public object this[string key] => entries.FirstOrDefault(e => e.Key == key).Value;
        public bool ContainsKey(string key) => entries.Any(e => e.Key == key);
        public void Add(string key, object value) => entries.Add(new KeyValuePair<string, object>(key, value));
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }
        public Exception Exception { get; set; }
    }

    public interface IInitialize { void Initialize(INavigationParameters parameters); }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware { }

    public interface IDestructible { void Destroy(); }

    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);
        Task<INavigationResult> GoBackAsync();
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);
        Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters = null);
    }

    public static class INavigationServiceExtensions
    {
        public static Task<INavigationResult> NavigateAsync(this INavigationService navigationService, string name, params (string Key, object Value)[] parameters)
        {
            var p = new NavigationParameters();
            foreach (var (key, value) in parameters) p.Add(key, value);
            return navigationService.NavigateAsync(name, p);
        }
    }

    // The navigation service of one page (or of the application, with no page): it lays out the pages that a URI names.
    public class PageNavigationService : INavigationService
    {
        readonly Page page;
        public PageNavigationService(Page page) { this.page = page; }

        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null);

        /// <summary>
        /// The work is done synchronously and the task returned is already complete; Prism's
        /// navigation service awaits its page pushes and pops.
        /// </summary>
        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters)
        {
            try
            {
                Navigate(name, parameters ?? new NavigationParameters());
                return Task.FromResult<INavigationResult>(new NavigationResult { Success = true });
            }
            catch (Exception e)
            {
                Console.WriteLine("Navigation to " + name + " failed: " + e);
                return Task.FromResult<INavigationResult>(new NavigationResult { Exception = e });
            }
        }

        void Navigate(string uri, INavigationParameters parameters)
        {
            // Each segment is used whole as a registered page name, so query text such as
            // "ViewA?id=3" is not split off into parameters and the page lookup throws; Prism
            // parses such query strings into navigation parameters.
            var segments = uri.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var app = Application.Current;
            var before = Shown(app);
            var from = before.LastOrDefault();
            var created = new List<Page>();
            Page Make(string segment) { var p = PrismApplicationBase.CreatePage(segment); created.Add(p); return p; }

            Page Chain(int start)
            {
                var root = Make(segments[start]);
                var parent = root;
                for (int i = start + 1; i < segments.Count; i++)
                {
                    var next = Make(segments[i]);
                    if (parent is MasterDetailPage md) md.Detail = next;
                    else if (parent is NavigationPage nav) nav.Stack.Insert(next);
                    else throw new InvalidOperationException($"{segments[i]} cannot be shown inside {segments[i - 1]}");
                    parent = next;
                }
                return root;
            }

            foreach (var p in created) Initialize(p, parameters);
            if (uri.StartsWith("/") || page == null)
            {
                var root = Chain(0);
                foreach (var p in created) Initialize(p, parameters);
                NavigatedFrom(from, parameters);
                app.MainPage = root;
                foreach (var p in before) Destroy(p);
            }
            else if (page is MasterDetailPage md)
            {
                var root = Chain(0);
                foreach (var p in created) Initialize(p, parameters);
                NavigatedFrom(from, parameters);
                var old = md.Detail;
                md.Detail = root;
                md.IsPresented = false;
                Destroy(old);
            }
            else if (page.Parent is NavigationPage nav)
            {
                // "NavigationPage/X" from a page that a navigation stack already holds goes onto that stack.
                if (segments[0] == nameof(NavigationPage)) segments.RemoveAt(0);
                var pages = segments.Select(Make).ToList();
                foreach (var p in created) Initialize(p, parameters);
                NavigatedFrom(from, parameters);
                foreach (var p in pages.Take(pages.Count - 1)) nav.Stack.Insert(p);
                nav.PushAsync(pages.Last());
            }
            else
            {
                var root = Chain(0);
                foreach (var p in created) Initialize(p, parameters);
                NavigatedFrom(from, parameters);
                app.ModalNavigation.PushModalAsync(root);
            }
            foreach (var p in created) Action<INavigatedAware>(p, a => a.OnNavigatedTo(parameters));
        }

        public Task<INavigationResult> GoBackAsync() => GoBackAsync(null);

        public Task<INavigationResult> GoBackAsync(INavigationParameters parameters)
        {
            parameters = parameters ?? new NavigationParameters();
            var app = Application.Current;
            Page popped = null;
            if (page?.Parent is NavigationPage nav && nav.Stack.NavigationStack.Count > 1 && nav.CurrentPage == page)
            {
                NavigatedFrom(page, parameters);
                popped = nav.PopAsync().Result;
            }
            else if (app.ModalNavigation.ModalStack.LastOrDefault() is Page modal && Contains(modal, page))
            {
                NavigatedFrom(page, parameters);
                popped = app.ModalNavigation.PopModalAsync().Result;
            }
            if (popped == null) return Task.FromResult<INavigationResult>(new NavigationResult());
            Destroy(popped);
            Action<INavigatedAware>(Shown(app).LastOrDefault(), a => a.OnNavigatedTo(parameters));
            return Task.FromResult<INavigationResult>(new NavigationResult { Success = true });
        }

        public Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters = null)
        {
            parameters = parameters ?? new NavigationParameters();
            if (!(page?.Parent is NavigationPage nav) || nav.Stack.NavigationStack.Count < 2) return Task.FromResult<INavigationResult>(new NavigationResult());
            NavigatedFrom(nav.CurrentPage, parameters);
            while (nav.Stack.NavigationStack.Count > 1) Destroy(nav.PopAsync().Result);
            Action<INavigatedAware>(nav.CurrentPage, a => a.OnNavigatedTo(parameters));
            return Task.FromResult<INavigationResult>(new NavigationResult { Success = true });
        }

        static bool Contains(Element root, Element e)
        {
            for (; e != null; e = e.Parent) if (e == root) return true;
            return false;
        }

        // The pages that show now, from the main page down to the one on top.
        internal static List<Page> Shown(Application app)
        {
            var list = new List<Page>();
            var p = app?.ModalNavigation.ModalStack.LastOrDefault() ?? app?.MainPage;
            while (p != null)
            {
                list.Add(p);
                p = p is NavigationPage n ? n.CurrentPage : p is MasterDetailPage md ? md.Detail : null;
            }
            return list;
        }

        static void Initialize(Page p, INavigationParameters parameters)
        {
            if (p.IsSet(BindableObject.BindingContextProperty) && p.BindingContext is IInitialize init && !initialized.Contains(p))
            {
                initialized.Add(p);
                init.Initialize(parameters);
            }
        }

        static readonly HashSet<Page> initialized = new HashSet<Page>();

        static void NavigatedFrom(Page p, INavigationParameters parameters) => Action<INavigatedAware>(p, a => a.OnNavigatedFrom(parameters));

        static void Action<T>(Page p, Action<T> action) where T : class
        {
            if (p == null) return;
            if (p is T page) action(page);
            if (p.BindingContext is T vm) action(vm);
        }

        static void Destroy(Page p)
        {
            if (p == null) return;
            if (p is NavigationPage n) foreach (var child in n.Stack.NavigationStack.ToList()) Destroy(child);
            if (p is MasterDetailPage md) Destroy(md.Detail);
            initialized.Remove(p);
            Action<IDestructible>(p, d => d.Destroy());
        }
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry Register(Type from, Type to);
        IContainerRegistry RegisterInstance(Type type, object instance);
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public static class IContainerRegistryExtensions
    {
        public static void RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null) where TView : Page
            => PrismApplicationBase.Pages[name ?? typeof(TView).Name] = typeof(TView);

        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry, string name = null) where TView : Page where TViewModel : class
        {
            registry.RegisterForNavigation<TView>(name);
            ViewModelLocator.Registered[typeof(TView)] = typeof(TViewModel);
        }
    }

    // A small container: registered types and instances, else the class itself, built through its longest constructor.
    public class Container : IContainerRegistry, IContainerProvider
    {
        readonly Dictionary<Type, Type> types = new Dictionary<Type, Type>();
        readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public IContainerRegistry Register(Type from, Type to) { types[from] = to; return this; }
        public IContainerRegistry RegisterInstance(Type type, object instance) { instances[type] = instance; return this; }

        public object Resolve(Type type) => Resolve(type, null);

        public object Resolve(Type type, INavigationService navigation)
        {
            if (navigation != null && type == typeof(INavigationService)) return navigation;
            if (instances.TryGetValue(type, out var instance)) return instance;
            if (types.TryGetValue(type, out var to)) type = to;
            var ctor = type.GetConstructors(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? throw new InvalidOperationException(type.Name + " has no public constructor");
            return ctor.Invoke(ctor.GetParameters().Select(p => Resolve(p.ParameterType, navigation)).ToArray());
        }
    }
}

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public abstract class PrismApplicationBase : Application
    {
        internal static readonly Dictionary<string, Type> Pages = new Dictionary<string, Type>();
        internal static Ioc.Container Container { get; private set; }

        protected INavigationService NavigationService { get; private set; }

        protected PrismApplicationBase(IPlatformInitializer initializer = null)
        {
            Container = new Ioc.Container();
            NavigationService = new PageNavigationService(null);
            // The app's registrations run before the platform's, so a platform registration for
            // the same type replaces the app's; Prism calls the platform initializer first, so
            // there the app's registration wins.
            RegisterTypes(Container);
            initializer?.RegisterTypes(Container);
            OnInitialized();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);
        protected abstract void OnInitialized();

        internal static Page CreatePage(string segment)
        {
            if (!Pages.TryGetValue(segment, out var type)) throw new InvalidOperationException(segment + " is not registered for navigation");
            var page = (Page)Activator.CreateInstance(type);
            if (!page.IsSet(ViewModelLocator.AutowireViewModelProperty) || (bool?)page.GetValue(ViewModelLocator.AutowireViewModelProperty) == true)
                ViewModelLocator.Autowire(page);
            return page;
        }
    }
}

namespace Prism.DryIoc
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        /// <summary>
        /// No DryIoc container is created; resolution goes through Prism.Ioc.Container, which
        /// builds unregistered classes through their longest public constructor.
        /// </summary>
        protected PrismApplication(IPlatformInitializer initializer = null) : base(initializer) { }
    }
}

namespace Prism.Services { internal static class NamespaceMarker { } }
namespace Prism.Services.Dialogs { internal static class NamespaceMarker { } }
namespace Prism.AppModel { internal static class NamespaceMarker { } }
namespace Prism.Events { internal static class NamespaceMarker { } }
