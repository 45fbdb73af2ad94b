// Stand-ins for the small packages (FFImageLoading.Forms, PancakeView, Sharpnado.MaterialFrame, ZXing.Net.Mobile.Forms, Xamarin.Forms.GoogleMaps, Xamarin.CommunityToolkit, Plugin.Multilingual, Plugin.InAppBilling, PinchZoomImage, Acr.UserDialogs, Plugin.Media, Rg.Plugins.Popup animations), written for the PrisaNex app: only the members the app calls, plus the phone/test hooks named in their comments.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using XF = Xamarin.Forms;

// ---- Xamarin.FFImageLoading.Forms ----
namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        None,
        Memory,
        Disk,
        All
    }
}

namespace FFImageLoading.Forms
{
    /// <summary>
    /// This stub only stores the values it is given: it downloads, caches and draws no image,
    /// unlike FFImageLoading's CachedImage, so CacheType and DownsampleToViewSize have no effect
    /// here.
    /// </summary>
    public class CachedImage : XF.View
    {
        public static readonly XF.BindableProperty SourceProperty =
            XF.BindableProperty.Create(nameof(Source), typeof(XF.ImageSource), typeof(CachedImage), null);

        public static readonly XF.BindableProperty AspectProperty =
            XF.BindableProperty.Create(nameof(Aspect), typeof(XF.Aspect), typeof(CachedImage), XF.Aspect.AspectFit);

        public static readonly XF.BindableProperty CacheTypeProperty =
            XF.BindableProperty.Create(nameof(CacheType), typeof(FFImageLoading.Cache.CacheType), typeof(CachedImage), FFImageLoading.Cache.CacheType.All);

        public static readonly XF.BindableProperty DownsampleToViewSizeProperty =
            XF.BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public XF.ImageSource Source
        {
            get => (XF.ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public XF.Aspect Aspect
        {
            get => (XF.Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }

        public FFImageLoading.Cache.CacheType CacheType
        {
            get => (FFImageLoading.Cache.CacheType)GetValue(CacheTypeProperty);
            set => SetValue(CacheTypeProperty, value);
        }

        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }
    }
}

// ---- Xamarin.Forms.PancakeView ----
namespace Xamarin.Forms.PancakeView
{
    /// <summary>
    /// CornerRadius is only stored here: the content is not clipped or drawn with rounded corners
    /// as it is in the PancakeView package.
    /// </summary>
    public class PancakeView : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(PancakeView), default(CornerRadius));

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }
}

// ---- Sharpnado.MaterialFrame ----
namespace Sharpnado.MaterialFrame
{
    /// <summary>
    /// MaterialTheme and LightThemeBackgroundColor are only stored; no acrylic, blur or themed
    /// background is drawn, unlike Sharpnado's MaterialFrame.
    /// </summary>
    public class MaterialFrame : XF.Frame
    {
        public enum Theme
        {
            Acrylic,
            AcrylicBlur,
            Dark,
            Light
        }

        public static readonly XF.BindableProperty MaterialThemeProperty =
            XF.BindableProperty.Create(nameof(MaterialTheme), typeof(Theme), typeof(MaterialFrame), Theme.Light);

        public static readonly XF.BindableProperty LightThemeBackgroundColorProperty =
            XF.BindableProperty.Create(nameof(LightThemeBackgroundColor), typeof(XF.Color), typeof(MaterialFrame), XF.Color.White);

        public Theme MaterialTheme
        {
            get => (Theme)GetValue(MaterialThemeProperty);
            set => SetValue(MaterialThemeProperty, value);
        }

        public XF.Color LightThemeBackgroundColor
        {
            get => (XF.Color)GetValue(LightThemeBackgroundColorProperty);
            set => SetValue(LightThemeBackgroundColorProperty, value);
        }
    }
}

// ---- ZXing.Net.Mobile.Forms (ZXing.Result comes from the real ZXing.Net package) ----
namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(global::ZXing.Result result);

    public class ZXingScannerPage : XF.ContentPage
    {
        /// <summary>A scanner page scans from the start (the real one starts when it appears); the app stops it.</summary>
        public bool IsScanning { get; set; } = true;

        public event ScanResultDelegate OnScanResult;

        /// <summary>Stand-in phone hook: the camera is shown a code. Reported only while the page is scanning.</summary>
        public void Show(string code)
        {
            if (!IsScanning)
                return;
            // Every code comes back as CODE_128 with no raw bytes or result points, whereas the
            // real scanner reports the format and points it actually read; the handler also runs
            // synchronously inside Show.
            OnScanResult?.Invoke(new global::ZXing.Result(code, null, null, global::ZXing.BarcodeFormat.CODE_128));
        }
    }
}

// ---- Xamarin.Forms.GoogleMaps ----
namespace Xamarin.Forms.GoogleMaps
{
    public readonly struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override string ToString() => FormattableString.Invariant($"{Latitude:0.####}, {Longitude:0.####}");
    }

    public readonly struct Distance
    {
        const double MetersPerMile = 1609.344;

        Distance(double meters) => Meters = meters;

        public double Meters { get; }
        public double Miles => Meters / MetersPerMile;

        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
    }

    public sealed class MapSpan
    {
        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }
        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);

        public override string ToString() => FormattableString.Invariant($"{Center} ({Radius.Miles:0.##} mi)");
    }

    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(Color color) => Color = color;

        internal Color Color { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor DefaultMarker(Color color) => new BitmapDescriptor(color);
    }

    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }

    public class Pin
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public BitmapDescriptor Icon { get; set; }
    }

    public enum MapType
    {
        Street,
        Satellite,
        Hybrid,
        None
    }

    public sealed class UiSettings
    {
        public bool CompassEnabled { get; set; }
        public bool MyLocationButtonEnabled { get; set; }
        public bool ScrollGesturesEnabled { get; set; } = true;
        public bool RotateGesturesEnabled { get; set; } = true;
        public bool TiltGesturesEnabled { get; set; } = true;
        public bool ZoomControlsEnabled { get; set; } = true;
        public bool ZoomGesturesEnabled { get; set; } = true;
    }

    public sealed class MapClickedEventArgs : EventArgs
    {
        internal MapClickedEventArgs(Position point) => Point = point;

        public Position Point { get; }
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        public static readonly BindableProperty MyLocationEnabledProperty =
            BindableProperty.Create(nameof(MyLocationEnabled), typeof(bool), typeof(Map), false);

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public bool MyLocationEnabled
        {
            get => (bool)GetValue(MyLocationEnabledProperty);
            set => SetValue(MyLocationEnabledProperty, value);
        }

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public UiSettings UiSettings { get; } = new UiSettings();

        public MapSpan VisibleRegion { get; private set; }

        public event EventHandler<MapClickedEventArgs> MapClicked;

        /// <summary>
        /// animate is ignored and VisibleRegion is set at once, while in Xamarin.Forms.GoogleMaps
        /// it is set by the native map after its camera has moved.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
        }

        /// <summary>Stand-in phone hook: the user taps the map at a position.</summary>
        public void SendMapClicked(Position point) => MapClicked?.Invoke(this, new MapClickedEventArgs(point));
    }
}

// ---- Xamarin.CommunityToolkit ----
namespace Xamarin.CommunityToolkit.Behaviors
{
    /// <summary>Runs Command when the attached element raises the event named EventName.</summary>
    public class EventToCommandBehavior : XF.Behavior<XF.VisualElement>
    {
        static readonly MethodInfo handlerMethod =
            typeof(EventToCommandBehavior).GetMethod(nameof(OnEventRaised), BindingFlags.Instance | BindingFlags.NonPublic);

        public static readonly XF.BindableProperty CommandProperty =
            XF.BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior), null);

        public static readonly XF.BindableProperty CommandParameterProperty =
            XF.BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior), null);

        XF.VisualElement element;
        EventInfo eventInfo;
        Delegate handler;

        public string EventName { get; set; }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        protected override void OnAttachedTo(XF.VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            element = bindable;
            SyncBindingContext();
            if (string.IsNullOrWhiteSpace(EventName))
                return;
            eventInfo = bindable.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException($"EventToCommandBehavior: no event '{EventName}' on {bindable.GetType().Name}");
            handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, handlerMethod);
            eventInfo.AddEventHandler(bindable, handler);
        }

        protected override void OnDetachingFrom(XF.VisualElement bindable)
        {
            if (eventInfo != null && handler != null)
                eventInfo.RemoveEventHandler(bindable, handler);
            eventInfo = null;
            handler = null;
            element = null;
            base.OnDetachingFrom(bindable);
        }

        // The behavior takes the element's binding context (as the toolkit's behaviors do), so that a binding on Command resolves
        // against the page's view model; it is taken again when the event fires, since the view model may be set after attaching.
        void SyncBindingContext()
        {
            if (element != null && !ReferenceEquals(BindingContext, element.BindingContext))
                BindingContext = element.BindingContext;
        }

        void OnEventRaised(object sender, object eventArgs)
        {
            SyncBindingContext();
            var command = Command;
            var parameter = CommandParameter;
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    internal static class NamespaceMarker { }
}

namespace Xamarin.CommunityToolkit.UI.Views
{
    internal static class NamespaceMarker { }
}

// ---- Plugin.Multilingual ----
namespace Plugin.Multilingual
{
    public interface IMultilingual
    {
        CultureInfo CurrentCultureInfo { get; set; }
    }

    public static class CrossMultilingual
    {
        static readonly Lazy<IMultilingual> current = new Lazy<IMultilingual>(() => new Multilingual());

        public static IMultilingual Current => current.Value;

        sealed class Multilingual : IMultilingual
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;

            public CultureInfo CurrentCultureInfo
            {
                get => culture;
                set
                {
                    culture = value;
                    CultureInfo.CurrentUICulture = value;
                }
            }
        }
    }
}

// ---- Plugin.InAppBilling ----
namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public enum PurchaseState
    {
        Purchased,
        Canceled,
        PaymentPending,
        Failed,
        Unknown
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string Name { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public PurchaseState State { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public string PurchaseToken { get; set; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null);
    }

    public static class CrossInAppBilling
    {
        static readonly Lazy<IInAppBilling> current = new Lazy<IInAppBilling>(() => new StandInStore());
        static Func<string, InAppBillingPurchase> nextPurchase;

        public static IInAppBilling Current => current.Value;

        /// <summary>
        /// Test hook, null by default: the answer of the store to the next PurchaseAsync (given the product id). It is used once and
        /// then cleared. While it is null the store answers unpaid (no purchase).
        /// </summary>
        public static Func<string, InAppBillingPurchase> NextPurchase
        {
            get => Volatile.Read(ref nextPurchase);
            set => Volatile.Write(ref nextPurchase, value);
        }

        sealed class StandInStore : IInAppBilling
        {
            /// <summary>
            /// Connecting always succeeds and DisconnectAsync does nothing, whereas the real plugin
            /// connects to the phone's store and can report false.
            /// </summary>
            public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(true);

            public Task DisconnectAsync() => Task.CompletedTask;

            // The products that the app's store listing offers, with their prices in the phone's currency.
            static readonly Dictionary<string, InAppBillingProduct> catalogue = new Dictionary<string, InAppBillingProduct>
            {
                ["tradesmanprisanex"] = new InAppBillingProduct { ProductId = "tradesmanprisanex", Name = "Tradesman", LocalizedPrice = "£4.99" },
                ["commercialprisanex"] = new InAppBillingProduct { ProductId = "commercialprisanex", Name = "Commercial", LocalizedPrice = "£19.99" },
            };

            // Like a real store, it answers the asked ids that it lists and leaves out the others.
            public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds) =>
                Task.FromResult<IEnumerable<InAppBillingProduct>>(Array.ConvertAll(Array.FindAll(productIds, catalogue.ContainsKey), id => catalogue[id]));

            /// <summary>
            /// itemType and the account and profile ids are ignored, unlike the real plugin, which
            /// passes them to the store; the answer comes only from NextPurchase, swapped out
            /// atomically so that each hook answers at most one purchase.
            /// </summary>
            public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null)
            {
                var answer = Interlocked.Exchange(ref nextPurchase, null);
                var purchase = answer?.Invoke(productId);
                Console.WriteLine(purchase == null
                    ? $"[phone] app store: purchase of {productId} not paid"
                    : $"[phone] app store: purchase of {productId} {purchase.State}");
                return Task.FromResult(purchase);
            }
        }
    }
}

// ---- Xamarin.Forms.PinchZoomImage ----
namespace Xamarin.Forms.PinchZoomImage
{
    /// <summary>
    /// This stub has an empty body with no pinch or pan gesture recognizers, so its content neither
    /// zooms nor pans, unlike the package's PinchZoom.
    /// </summary>
    public class PinchZoom : ContentView
    {
    }
}

// ---- Rg.Plugins.Popup (animations only; Pages and Services are in the Forms stand-in) ----
namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }
}

namespace Rg.Plugins.Popup.Animations
{
    using Rg.Plugins.Popup.Enums;

    /// <summary>Draws nothing: it only keeps the values that the XAML sets. Easings are kept as their names ("CubicOut").</summary>
    public class ScaleAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; } = MoveAnimationOptions.Center;
        public MoveAnimationOptions PositionOut { get; set; } = MoveAnimationOptions.Center;
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public string EasingIn { get; set; } = "SinOut";
        public string EasingOut { get; set; } = "SinIn";
        public bool HasBackgroundAnimation { get; set; } = true;
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    internal static class NamespaceMarker { }
}

// ---- Acr.UserDialogs, Xam.Plugin.Media: the app only imports their namespaces ----
namespace Acr.UserDialogs
{
    internal static class NamespaceMarker { }
}

namespace Plugin.Media
{
    internal static class NamespaceMarker { }
}

namespace Plugin.Media.Abstractions
{
    internal static class NamespaceMarker { }
}
