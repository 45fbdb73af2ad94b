// Stand-in for Xamarin.Forms (bindable properties and bindings), written for the PrisaNex app: it draws nothing.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

    public sealed class BindableProperty
    {
        static readonly Dictionary<(Type, string), BindableProperty> loose = new Dictionary<(Type, string), BindableProperty>();

        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        internal BindingPropertyChangedDelegate Changed;

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
        {
            if (defaultValue == null && returnType.IsValueType) defaultValue = Activator.CreateInstance(returnType);
            return new BindableProperty { PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType, DefaultValue = defaultValue, DefaultBindingMode = defaultBindingMode, Changed = propertyChanged };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
            => Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, propertyChanged);

        // A property that only draws and that no code declares: kept as a plain value under its name.
        internal static BindableProperty Loose(Type owner, string name)
        {
            lock (loose)
            {
                if (!loose.TryGetValue((owner, name), out var p))
                    loose[(owner, name)] = p = Create(name, typeof(object), owner);
                return p;
            }
        }

        // The static XProperty field of a type (or its bases), as the XAML loader and styles look it up.
        internal static BindableProperty Find(Type type, string name)
        {
            var field = type.GetField(name + "Property", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            return field?.GetValue(null) as BindableProperty;
        }

        public override string ToString() => DeclaringType?.Name + "." + PropertyName;
    }

    public class BindableObject : INotifyPropertyChanged
    {
        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, BindingBase> bindings = new Dictionary<BindableProperty, BindingBase>();
        internal bool ContextSetExplicitly;

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject),
            propertyChanged: (b, o, n) => b.OnBindingContextChanged());

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set { ContextSetExplicitly = true; SetValue(BindingContextProperty, value); }
        }

        internal void InheritBindingContext(object context)
        {
            if (ContextSetExplicitly || bindings.ContainsKey(BindingContextProperty)) return;
            SetValueCore(BindingContextProperty, context, false);
        }

        public object GetValue(BindableProperty property)
            => values.TryGetValue(property, out var v) ? v : property.DefaultValue;

        public bool IsSet(BindableProperty property) => values.ContainsKey(property);

        public void SetValue(BindableProperty property, object value) => SetValueCore(property, value, false);

        /// <summary>
        /// The default is stored as a local value, so IsSet stays true afterwards; Xamarin.Forms'
        /// ClearValue removes the local value, after which IsSet returns false.
        /// </summary>
        public void ClearValue(BindableProperty property) => SetValueCore(property, property.DefaultValue, false);

        internal void SetValueCore(BindableProperty property, object value, bool fromBinding)
        {
            // An AppThemeValue is read once, here, so a later change of theme leaves the stored
            // value as it was; Xamarin.Forms' AppThemeBinding updates the property when the app's
            // theme changes.
            if (value is AppThemeValue theme) value = theme.Current;
            value = TypeConversion.ConvertTo(value, property.ReturnType);
            var old = GetValue(property);
            bool same = Equals(old, value);
            values[property] = value;
            if (same) return;
            property.Changed?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);
            if (!fromBinding && bindings.TryGetValue(property, out var b)) b.TargetChanged(value);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (bindings.TryGetValue(targetProperty, out var old)) old.Unapply();
            bindings[targetProperty] = binding;
            binding.Apply(this, targetProperty);
        }

        public void RemoveBinding(BindableProperty property)
        {
            if (bindings.TryGetValue(property, out var b)) { b.Unapply(); bindings.Remove(property); }
        }

        internal BindingBase GetBinding(BindableProperty property) => bindings.TryGetValue(property, out var b) ? b : null;

        protected virtual void OnBindingContextChanged()
        {
            foreach (var pair in bindings.ToList())
                if (pair.Key != BindingContextProperty) pair.Value.ContextChanged();
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Empty here, and there is no PropertyChanging event to raise; in Xamarin.Forms this
        /// method raises PropertyChanging before a bindable property changes.
        /// </summary>
        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null) { }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default)
            => self.SetBinding(targetProperty, new Binding(path, mode));

        public static void SetOnAppTheme<T>(this BindableObject self, BindableProperty targetProperty, T light, T dark)
            => self.SetValue(targetProperty, new AppThemeValue { Light = light, Dark = dark });

        public static void SetAppThemeColor(this BindableObject self, BindableProperty targetProperty, Color light, Color dark)
            => self.SetOnAppTheme(targetProperty, light, dark);
    }

    // The value of an {AppThemeBinding}: the light or the dark one, after the app's theme.
    public class AppThemeValue
    {
        public object Light { get; set; }
        public object Dark { get; set; }
        public object Default { get; set; }
        public object Current
        {
            get
            {
                var theme = Application.Current?.UserAppTheme ?? OSAppTheme.Unspecified;
                if (theme == OSAppTheme.Unspecified) theme = Application.Current?.RequestedTheme ?? OSAppTheme.Light;
                return (theme == OSAppTheme.Dark ? Dark : Light) ?? Default;
            }
        }
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        internal abstract void Apply(BindableObject target, BindableProperty property);
        internal abstract void Unapply();
        internal abstract void ContextChanged();
        internal abstract void TargetChanged(object value);
    }

    public sealed class Binding : BindingBase
    {
        BindableObject target;
        BindableProperty property;
        readonly List<(INotifyPropertyChanged, PropertyChangedEventHandler)> watched = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        bool updating;

        public Binding() { }
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
        }

        public string Path { get; set; } = ".";
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }

        BindingMode EffectiveMode => Mode == BindingMode.Default ? property.DefaultBindingMode : Mode;

        internal override void Apply(BindableObject target, BindableProperty property)
        {
            this.target = target; this.property = property;
            Refresh();
        }

        internal override void Unapply() { Unwatch(); target = null; }

        internal override void ContextChanged() { if (Source == null) Refresh(); }

        internal void Reapply() => Refresh();

        object Root => Source is Func<object> lazy ? lazy() : Source ?? target?.BindingContext;

        string[] Parts => string.IsNullOrWhiteSpace(Path) || Path.Trim() == "." ? new string[0] : Path.Trim().Split('.');

        void Refresh()
        {
            if (target == null) return;
            Unwatch();
            object current = Root;
            var parts = Parts;
            bool resolved = current != null;
            for (int i = 0; i < parts.Length && current != null; i++)
            {
                Watch(current, parts[i]);
                // Only plain public properties are looked up, so an indexer step such as
                // "Items[0]" resolves to nothing and the property's default is used; Xamarin.Forms
                // binding paths accept indexers.
                var info = current.GetType().GetProperty(parts[i]);
                if (info == null) { current = null; resolved = false; break; }
                current = info.GetValue(current);
                if (current == null && i < parts.Length - 1) resolved = false;
            }
            if (EffectiveMode == BindingMode.OneWayToSource) return;
            object value = property.DefaultValue;
            if (resolved)
            {
                value = current;
                if (Converter != null) value = Converter.Convert(value, property.ReturnType, ConverterParameter, CultureInfo.CurrentUICulture);
                if (StringFormat != null && value != null) value = string.Format(StringFormat, value);
            }
            updating = true;
            try { target.SetValueCore(property, value, true); }
            finally { updating = false; }
        }

        void Watch(object source, string name)
        {
            if (!(source is INotifyPropertyChanged npc) || EffectiveMode == BindingMode.OneTime) return;
            PropertyChangedEventHandler handler = (s, e) => { if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) Refresh(); };
            npc.PropertyChanged += handler;
            watched.Add((npc, handler));
        }

        void Unwatch()
        {
            foreach (var (npc, handler) in watched) npc.PropertyChanged -= handler;
            watched.Clear();
        }

        internal override void TargetChanged(object value)
        {
            var mode = EffectiveMode;
            if (updating || (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource)) return;
            var parts = Parts;
            if (parts.Length == 0) return;
            object current = Root;
            for (int i = 0; i < parts.Length - 1 && current != null; i++)
                current = current.GetType().GetProperty(parts[i])?.GetValue(current);
            var info = current?.GetType().GetProperty(parts[parts.Length - 1]);
            if (info == null || !info.CanWrite) return;
            if (Converter != null) value = Converter.ConvertBack(value, info.PropertyType, ConverterParameter, CultureInfo.CurrentUICulture);
            updating = true;
            try { info.SetValue(current, TypeConversion.ConvertTo(value, info.PropertyType)); }
            finally { updating = false; }
        }
    }

    // The conversions that Xamarin.Forms' type converters make from XAML strings and between CLR types.
    public static class TypeConversion
    {
        public static object ConvertTo(object value, Type type)
        {
            if (type == null || type == typeof(object)) return value;
            if (value == null) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null) return ConvertTo(value, underlying);
            if (type == typeof(string)) return value is IFormattable f ? f.ToString(null, CultureInfo.CurrentCulture) : value.ToString();
            var implicitOp = FindImplicit(type, value.GetType());
            if (implicitOp != null) return implicitOp.Invoke(null, new[] { value });
            if (value is string s) return FromString(s.Trim(), type);
            if (type.IsEnum) return Enum.ToObject(type, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            return value;
        }

        static MethodInfo FindImplicit(Type to, Type from)
        {
            foreach (var t in new[] { to, from })
                foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    if (m.Name == "op_Implicit" && m.ReturnType == to && m.GetParameters()[0].ParameterType.IsAssignableFrom(from))
                        return m;
            return null;
        }

        static object FromString(string s, Type type)
        {
            var parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
            if (type.IsEnum) return Enum.Parse(type, s.Replace("|", ","), true);
            if (type == typeof(double) || type == typeof(float))
            {
                // Any text that is not a number becomes a named size or else 14, so "abc" set on a
                // double property gives 14 rather than an error; Xamarin.Forms throws for such
                // text.
                if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) d = NamedSizes(s);
                return System.Convert.ChangeType(d, type, CultureInfo.InvariantCulture);
            }
            if (type == typeof(bool)) return bool.Parse(s);
            if (type == typeof(IVisual)) return VisualMarker.Parse(s);
            if (parse != null && parse.DeclaringType == type && !type.IsPrimitive) return parse.Invoke(null, new object[] { s });
            if (typeof(IConvertible).IsAssignableFrom(type)) return System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
            throw new FormatException($"Cannot convert \"{s}\" to {type.Name}");
        }

        static double NamedSizes(string s)
        {
            switch (s)
            {
                // These sizes are fixed; Xamarin.Forms takes named font sizes from the platform
                // through Device.GetNamedSize, so there they differ by device.
                case "Micro": return 10;
                case "Small": return 14;
                case "Medium": return 17;
                case "Large": return 22;
                case "Title": return 24;
                default: return 14;
            }
        }
    }
}
