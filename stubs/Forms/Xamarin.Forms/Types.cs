// Stand-in for Xamarin.Forms (value types, enums and image sources), written for the PrisaNex app: it draws nothing.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public struct Color
    {
        public double R, G, B, A;
        bool set;
        public Color(double r, double g, double b, double a = 1) { R = r; G = g; B = b; A = a; set = true; }

        /// <summary>
        /// FromHex goes through Parse, so text without a leading # is looked up as a colour name. A
        /// hex length other than 3, 4, 6 or 8 is read as a raw number or throws. Xamarin.Forms'
        /// FromHex accepts a missing # and gives Color.Default for lengths it cannot read.
        /// </summary>
        public static Color FromHex(string hex) => Parse(hex);
        public static Color FromRgb(int r, int g, int b) => new Color(r / 255.0, g / 255.0, b / 255.0);

        public static readonly Color Default = new Color();
        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color Green = FromRgb(0, 128, 0);
        public static readonly Color Blue = FromRgb(0, 0, 255);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color LightGray = FromRgb(211, 211, 211);
        public static readonly Color LightBlue = FromRgb(173, 216, 230);
        public static readonly Color WhiteSmoke = FromRgb(245, 245, 245);
        public static readonly Color AliceBlue = FromRgb(240, 248, 255);
        public static readonly Color Violet = FromRgb(238, 130, 238);
        public static readonly Color Orange = FromRgb(255, 165, 0);

        public static Color Parse(string text)
        {
            text = text.Trim();
            if (!text.StartsWith("#"))
            {
                // Only the named fields of this struct (Default, Transparent and the twelve
                // colours above) are found. Any other name, such as Purple, throws
                // FormatException, unlike the full named-colour list of Xamarin.Forms.
                var named = typeof(Color).GetField(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (named == null) throw new FormatException("Unknown colour " + text);
                return (Color)named.GetValue(null);
            }
            var h = text.Substring(1);
            if (h.Length == 3 || h.Length == 4) h = string.Concat(h.Select(c => new string(c, 2)));
            if (h.Length == 6) h = "FF" + h;
            uint v = uint.Parse(h, NumberStyles.HexNumber);
            return new Color(((v >> 16) & 255) / 255.0, ((v >> 8) & 255) / 255.0, (v & 255) / 255.0, (v >> 24) / 255.0);
        }

        public string ToHex() => set ? $"#{(int)(A * 255):X2}{(int)(R * 255):X2}{(int)(G * 255):X2}{(int)(B * 255):X2}" : "Default";
        public override string ToString() => ToHex();
        /// <summary>
        /// Colours compare by their truncated hex text, so R 0.5 and R 0.501 both give 7F (127) and
        /// are equal here. Xamarin.Forms compares the component values themselves.
        /// </summary>
        public override bool Equals(object obj) => obj is Color c && c.ToHex() == ToHex();
        public override int GetHashCode() => ToHex().GetHashCode();
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        public static explicit operator System.Drawing.Color(Color c) => System.Drawing.Color.FromArgb((int)(c.A * 255), (int)(c.R * 255), (int)(c.G * 255), (int)(c.B * 255));
    }

    public struct Thickness
    {
        public double Left, Top, Right, Bottom;
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public static implicit operator Thickness(double uniform) => new Thickness(uniform);
        public static Thickness Parse(string text)
        {
            var p = text.Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            return p.Length == 1 ? new Thickness(p[0]) : p.Length == 2 ? new Thickness(p[0], p[1]) : new Thickness(p[0], p[1], p[2], p[3]);
        }
        public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
    }

    public struct CornerRadius
    {
        public double TopLeft, TopRight, BottomLeft, BottomRight;
        public CornerRadius(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public CornerRadius(double topLeft, double topRight, double bottomLeft, double bottomRight) { TopLeft = topLeft; TopRight = topRight; BottomLeft = bottomLeft; BottomRight = bottomRight; }
        public static implicit operator CornerRadius(double uniform) => new CornerRadius(uniform);
        public static CornerRadius Parse(string text)
        {
            var p = text.Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            return p.Length == 1 ? new CornerRadius(p[0]) : new CornerRadius(p[0], p[1], p[2], p[3]);
        }
    }

    public struct Point
    {
        public double X, Y;
        public Point(double x, double y) { X = x; Y = y; }
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength
    {
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public GridLength(double value, GridUnitType type = GridUnitType.Absolute) { Value = value; GridUnitType = type; }
        public static GridLength Star => new GridLength(1, GridUnitType.Star);
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static implicit operator GridLength(double value) => new GridLength(value);
        public static GridLength Parse(string text)
        {
            text = text.Trim();
            // Only the exact spelling Auto matches here; Xamarin.Forms' converter also accepts
            // auto in any case.
            if (text == "Auto") return Auto;
            if (text.EndsWith("*"))
                return new GridLength(text.Length == 1 ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
        }
        public override string ToString() => GridUnitType == GridUnitType.Auto ? "Auto" : GridUnitType == GridUnitType.Star ? Value + "*" : Value.ToString(CultureInfo.InvariantCulture);
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct LayoutOptions
    {
        public LayoutAlignment Alignment { get; }
        public bool Expands { get; }
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
        public static LayoutOptions Parse(string text)
            => (LayoutOptions)typeof(LayoutOptions).GetField(text.Trim()).GetValue(null);
    }

    public enum OSAppTheme { Unspecified, Light, Dark }
    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }
    public enum StackOrientation { Vertical, Horizontal }
    public enum TextAlignment { Start, Center, End }
    public enum TextTransform { None, Default, Lowercase, Uppercase }
    public enum TextType { Text, Html }
    [Flags] public enum TextDecorations { None = 0, Underline = 1, Strikethrough = 2 }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }
    public enum IndicatorShape { Circle, Square }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum ToolbarItemOrder { Default, Primary, Secondary }
    public enum SelectionMode { None, Single, Multiple }
    public enum ItemSizingStrategy { MeasureAllItems, MeasureFirstItem }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum ItemsLayoutOrientation { Vertical, Horizontal }
    public enum ListViewSelectionMode { None, Single }
    [Flags] public enum KeyboardFlags { None = 0, CapitalizeSentence = 1, Spellcheck = 2, Suggestions = 4, CapitalizeWord = 8, CapitalizeCharacter = 16, CapitalizeNone = 32, All = -1 }

    public class Keyboard
    {
        public string Name { get; private set; }
        public KeyboardFlags Flags { get; private set; }
        public static Keyboard Default { get; } = new Keyboard { Name = "Default" };
        public static Keyboard Email { get; } = new Keyboard { Name = "Email" };
        public static Keyboard Numeric { get; } = new Keyboard { Name = "Numeric" };
        public static Keyboard Telephone { get; } = new Keyboard { Name = "Telephone" };
        public static Keyboard Text { get; } = new Keyboard { Name = "Text" };
        public static Keyboard Create(KeyboardFlags flags) => new Keyboard { Name = "Custom", Flags = flags };
        /// <summary>
        /// Only Default, Email, Numeric, Telephone and Text resolve here. Chat, Plain and Url,
        /// which Xamarin.Forms has, find no property, and the call throws NullReferenceException.
        /// </summary>
        public static Keyboard Parse(string text) => (Keyboard)typeof(Keyboard).GetProperty(text.Trim()).GetValue(null);
    }

    public interface IVisual { }
    public static class VisualMarker
    {
        class Marker : IVisual { public string Name; public override string ToString() => Name; }
        public static IVisual Default { get; } = new Marker { Name = "Default" };
        public static IVisual Material { get; } = new Marker { Name = "Material" };
        internal static IVisual Parse(string text) => text == "Material" ? Material : Default;
    }

    public abstract class ImageSource : Element
    {
        public static implicit operator ImageSource(string source)
            => source == null ? null : Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http") ? new UriImageSource { Uri = uri } : (ImageSource)new FileImageSource { File = source };
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };
        public static ImageSource FromStream(Func<System.IO.Stream> stream) => new StreamImageSource { Stream = stream };
        public static ImageSource Parse(string text) => text;
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public override string ToString() => File;
    }

    public sealed class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }
        public bool CachingEnabled { get; set; } = true;
        public override string ToString() => Uri?.ToString();
    }

    public sealed class StreamImageSource : ImageSource
    {
        public Func<System.IO.Stream> Stream { get; set; }
        public override string ToString() => "(picture)";
    }

    public class FontImageSource : ImageSource
    {
        public string Glyph { get; set; }
        public double Size { get; set; }
        public Color Color { get; set; }
        public string FontFamily { get; set; }
        public override string ToString() => Glyph;
    }

    public abstract class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
    }

    public class UrlWebViewSource : WebViewSource
    {
        public string Url { get; set; }
        public override string ToString() => Url;
    }

    public class Font
    {
        /// <summary>
        /// The text is ignored and an empty Font is returned; Xamarin.Forms parses the size and
        /// attributes.
        /// </summary>
        public static Font Parse(string text) => new Font();
    }

    public static class Device
    {
        public const string Android = "Android";
        public const string iOS = "iOS";
        /// <summary>
        /// This is fixed at Android, so iOS values in OnPlatform are never chosen here.
        /// </summary>
        public static string RuntimePlatform => Android;

        // Work handed to the app's main thread: the phone's loop when there is one, else at once.
        public static System.Threading.SynchronizationContext MainThread { get; set; }

        public static void BeginInvokeOnMainThread(Action action)
        {
            var main = MainThread;
            // The action runs inline when there is no MainThread or the caller is already on it.
            // In Xamarin.Forms it is always queued to the UI thread.
            if (main == null || System.Threading.SynchronizationContext.Current == main) action();
            else main.Post(_ => action(), null);
        }

        public static void SetFlags(System.Collections.Generic.IReadOnlyList<string> flags) { }

        public static double GetNamedSize(NamedSize size, Type targetElementType) => (double)TypeConversion.ConvertTo(size.ToString(), typeof(double));
    }

    public static class DependencyService
    {
        static readonly System.Collections.Generic.Dictionary<Type, object> services = new System.Collections.Generic.Dictionary<Type, object>();

        // What a platform project registers with [assembly: Dependency]: the stand-in phone registers its own.
        public static void Register<T, TImpl>() where TImpl : T, new() { lock (services) services[typeof(T)] = new TImpl(); }

        /// <summary>
        /// Each Get returns the one instance built when Register was called. Xamarin.Forms builds
        /// it on the first Get and can give a new instance per call with
        /// DependencyFetchTarget.NewInstance.
        /// </summary>
        public static T Get<T>() where T : class
        {
            lock (services) return services.TryGetValue(typeof(T), out var s) ? (T)s : null;
        }
    }
}
