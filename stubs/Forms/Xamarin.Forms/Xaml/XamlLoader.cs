// Stand-in for Xamarin.Forms.Xaml, written for the PrisaNex app: it builds a page's tree at run time from its embedded .xaml.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    /// <summary>
    /// Builds a page's object tree at run time. The first load for an assembly indexes its embedded
    /// .xaml resources by x:Class, and the matching document is parsed. Each element is then
    /// created and given its attributes, property elements and content. x:Reference targets, views
    /// named by plain strings, and bindings whose source is a reference are set only after the
    /// whole tree exists. Unlike Xamarin.Forms, the XamlCompilation attribute is never read, so
    /// every page is parsed at run time.
    /// </summary>
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly | AttributeTargets.Module)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath = "") { FilePath = filePath; }
        public string FilePath { get; }
    }

    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public class XamlParseException : Exception
    {
        /// <summary>
        /// Unlike the Xamarin.Forms XamlParseException, which also carries the line and position of
        /// the failing node, errors here hold only a message and an inner exception.
        /// </summary>
        public XamlParseException(string message, Exception inner = null) : base(message, inner) { }
    }

    public static class Extensions
    {
        // What InitializeComponent() calls: fills the object from the .xaml whose x:Class names its type.
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            XamlLoader.Load(view, callingType);
            return view;
        }
    }

    internal static class XamlLoader
    {
        const string FormsUri = "http://xamarin.com/schemas/2014/forms";
        const string XUri = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string PrismUri = "http://prismlibrary.com";
        static readonly ConcurrentDictionary<string, string> sources = new ConcurrentDictionary<string, string>();
        static readonly ConcurrentDictionary<Assembly, bool> indexed = new ConcurrentDictionary<Assembly, bool>();
        static readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>();

        static string Source(Type type)
        {
            if (indexed.TryAdd(type.Assembly, true))
                foreach (var name in type.Assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                {
                    using (var reader = new StreamReader(type.Assembly.GetManifestResourceStream(name)))
                    {
                        var text = reader.ReadToEnd();
                        var m = Regex.Match(text, "x:Class=\"([^\"]+)\"");
                        if (m.Success) sources[m.Groups[1].Value] = text;
                    }
                }
            return sources.TryGetValue(type.FullName, out var xaml) ? xaml : throw new XamlParseException("No embedded XAML has x:Class=\"" + type.FullName + "\"");
        }

        public static void Load(object root, Type type)
        {
            var doc = XDocument.Parse(Source(type));
            var ctx = new Context { Root = root, Scope = new NameScope() };
            if (root is Element e) e.NameScope = ctx.Scope;
            Populate(root, doc.Root, ctx);
            ctx.Finish();
        }

        sealed class Context
        {
            public object Root;
            public NameScope Scope;
            public readonly List<object> Parents = new List<object>();
            public readonly List<Action> Deferred = new List<Action>();
            public void Finish() { foreach (var a in Deferred.ToList()) a(); Deferred.Clear(); }
        }

        // ---- types ----

        static Type ResolveType(XName name)
        {
            var ns = name.NamespaceName;
            var local = name.LocalName;
            return types.GetOrAdd(ns + "|" + local, _ =>
            {
                if (ns == XUri)
                    switch (local)
                    {
                        case "String": return typeof(string);
                        case "Int32": return typeof(int);
                        case "Double": return typeof(double);
                        case "Boolean": return typeof(bool);
                        case "Object": return typeof(object);
                    }
                string[] namespaces;
                if (ns == FormsUri) namespaces = new[] { "Xamarin.Forms" };
                else if (ns == PrismUri) namespaces = new[] { "Prism.Mvvm", "Prism.Navigation", "Prism" };
                else if (ns.StartsWith("clr-namespace:")) namespaces = new[] { ns.Substring(14).Split(';')[0] };
                else throw new XamlParseException("Unknown xmlns " + ns);
                foreach (var n in namespaces)
                    foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        var t = asm.GetType(n + "." + local) ?? asm.GetType(n + "." + local + "`1");
                        if (t != null) return t;
                    }
                throw new XamlParseException($"Type {local} not found in {ns}");
            });
        }

        static Type ResolveTypeName(string prefixed, XElement scope)
        {
            var parts = prefixed.Trim().Split(':');
            var ns = parts.Length == 2 ? scope.GetNamespaceOfPrefix(parts[0]) : scope.GetDefaultNamespace();
            return ResolveType(ns + parts.Last());
        }

        // ---- objects ----

        static object Create(XElement node, Context ctx)
        {
            if (node.Name == XName.Get("StaticResource", FormsUri))
                return FindResource(node.Attribute("Key").Value, ctx);
            var type = ResolveType(node.Name);
            var typeArgs = node.Attribute(XName.Get("TypeArguments", XUri));
            if (typeArgs != null) type = type.MakeGenericType(typeArgs.Value.Split(',').Select(a => ResolveTypeName(a, node)).ToArray());

            if (type == typeof(DataTemplate))
            {
                var content = node.Elements().FirstOrDefault();
                if (content == null) return new DataTemplate();
                var parents = ctx.Parents.ToList();
                var outer = ctx.Scope;
                return new DataTemplate(() =>
                {
                    var inner = new Context { Root = ctx.Root, Scope = new NameScope { Parent = outer } };
                    inner.Parents.AddRange(parents);
                    var made = Create(content, inner);
                    if (made is Element e) e.NameScope = inner.Scope;
                    inner.Finish();
                    return made;
                });
            }
            var factory = node.Attribute(XName.Get("FactoryMethod", XUri));
            if (factory != null)
            {
                var args = node.Element(XName.Get("Arguments", XUri))?.Elements().Select(a => Create(a, ctx)).ToArray() ?? new object[0];
                return type.GetMethods(BindingFlags.Public | BindingFlags.Static).First(m => m.Name == factory.Value && m.GetParameters().Length == args.Length).Invoke(null, args);
            }

            if (!node.HasElements && !string.IsNullOrWhiteSpace(node.Value) && (type.IsValueType || type == typeof(string)))
                return TypeConversion.ConvertTo(node.Value.Trim(), type);

            object obj = type == typeof(Style)
                ? new Style(ResolveTypeName(node.Attribute("TargetType").Value, node))
                : Activator.CreateInstance(type);
            Populate(obj, node, ctx);

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(OnPlatform<>))
                return TypeConversion.ConvertTo(obj, type.GetGenericArguments()[0]);
            return obj;
        }

        static void Populate(object obj, XElement node, Context ctx)
        {
            // An implicit style is applied once, when the element is built, from resources of its
            // ancestors in this document or of the application, and never to the root object.
            if (obj is Element element && obj != ctx.Root && TryFindResource(obj.GetType().FullName, ctx, out var implicitStyle) && implicitStyle is Style style)
                style.Apply(element);

            var name = node.Attribute(XName.Get("Name", XUri));
            if (name != null)
            {
                ctx.Scope.RegisterName(name.Value, obj);
                if (obj is Element named && named.StyleId == null) named.StyleId = name.Value;
            }

            ctx.Parents.Add(obj);
            try
            {
                foreach (var attr in node.Attributes())
                {
                    if (attr.IsNamespaceDeclaration || attr.Name.NamespaceName == XUri) continue;
                    if (obj is Style && attr.Name.LocalName == "TargetType") continue;
                    SetMember(obj, attr.Name.LocalName, attr.Name.NamespaceName == "" ? node.GetDefaultNamespace() : attr.Name.Namespace, attr.Value, node, ctx);
                }

                foreach (var child in node.Elements())
                {
                    if (child.Name.NamespaceName == XUri) continue;
                    if (child.Name.LocalName.Contains('.'))
                    {
                        var values = child.Elements().Select(c => Create(c, ctx)).ToList();
                        var owner = child.Name.LocalName.Split('.');
                        var ownerType = ResolveType(child.Name.Namespace + owner[0]);
                        if (ownerType.IsAssignableFrom(obj.GetType()))
                            SetOrAdd(obj, owner[1], values, null, ctx);
                        else
                            SetOrAdd(obj, owner[1], values, ownerType, ctx);
                    }
                    else
                    {
                        var value = Create(child, ctx);
                        AddContent(obj, value, child, ctx);
                    }
                }

                if (!node.HasElements && !string.IsNullOrWhiteSpace(node.Value) && ContentProperty(obj.GetType()) is string content)
                    SetMember(obj, content, null, node.Value.Trim(), node, ctx);
            }
            finally { ctx.Parents.RemoveAt(ctx.Parents.Count - 1); }
        }

        static string ContentProperty(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var attr = t.GetCustomAttribute<ContentPropertyAttribute>(false);
                if (attr != null) return attr.Name;
            }
            return null;
        }

        static void AddContent(object obj, object value, XElement child, Context ctx)
        {
            if (obj is ResourceDictionary dictionary)
            {
                var key = child.Attribute(XName.Get("Key", XUri))?.Value;
                if (key != null) dictionary[key] = value;
                else if (value is Style style) dictionary.Add(style);
                return;
            }
            var content = ContentProperty(obj.GetType());
            if (content != null) SetOrAdd(obj, content, new List<object> { value }, null, ctx);
            else if (obj is IList list) list.Add(value);
            else throw new XamlParseException($"{obj.GetType().Name} takes no content ({child.Name.LocalName})");
        }

        static void SetOrAdd(object obj, string name, List<object> values, Type attachedOwner, Context ctx)
        {
            if (attachedOwner == null)
            {
                var info = obj.GetType().GetProperty(name);
                var existing = info?.GetValue(obj);
                if (existing is ResourceDictionary rd && values.Count == 1 && values[0] is ResourceDictionary filled)
                {
                    if (info.CanWrite) info.SetValue(obj, filled);
                    else foreach (var pair in filled) rd[pair.Key] = pair.Value;
                    return;
                }
                if (existing is IList list && !(existing is string) && (values.Count != 1 || !info.PropertyType.IsInstanceOfType(values[0])))
                {
                    foreach (var v in values) list.Add(v);
                    return;
                }
            }
            SetValue(obj, name, attachedOwner, values.Count == 1 ? values[0] : values, ctx);
        }

        // ---- members ----

        static void SetMember(object obj, string name, XNamespace ns, string raw, XElement node, Context ctx)
        {
            Type attachedOwner = null;
            if (name.Contains('.'))
            {
                var parts = name.Split('.');
                attachedOwner = ResolveType(ns + parts[0]);
                name = parts[1];
                if (attachedOwner.IsAssignableFrom(obj.GetType()) && obj.GetType().GetProperty(name) != null) attachedOwner = null;
            }
            else
            {
                var ev = obj.GetType().GetEvent(name);
                if (ev != null)
                {
                    var method = ctx.Root.GetType().GetMethod(raw, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        ?? throw new XamlParseException($"No handler {raw} on {ctx.Root.GetType().Name}");
                    ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, ctx.Root, method));
                    return;
                }
            }
            object value = raw;
            if (raw.StartsWith("{") && !raw.StartsWith("{}"))
                value = MarkupValue(raw, node, ctx);
            else if (raw.StartsWith("{}"))
                value = raw.Substring(2);
            SetValue(obj, name, attachedOwner, value, ctx);
        }

        static void SetValue(object obj, string name, Type attachedOwner, object value, Context ctx)
        {
            var bindable = obj as BindableObject;
            var property = bindable == null ? null : BindableProperty.Find(attachedOwner ?? obj.GetType(), name);
            var info = attachedOwner == null ? obj.GetType().GetProperty(name) : null;
            var targetType = property?.ReturnType ?? info?.PropertyType;

            if (value is Reference reference)
            {
                ctx.Deferred.Add(() => SetValue(obj, name, attachedOwner, reference.Resolve(), ctx));
                return;
            }
            // A view named by a plain string (CarouselView.IndicatorView="Indicator") is found by its x:Name once the page is built.
            if (value is string s && targetType != null && typeof(Element).IsAssignableFrom(targetType))
            {
                var scope = ctx.Scope;
                ctx.Deferred.Add(() => SetValue(obj, name, attachedOwner, scope.FindByName(s), ctx));
                return;
            }
            if (value is Binding binding)
            {
                if (bindable == null) throw new XamlParseException($"{{Binding}} on {obj.GetType().Name}.{name}, which is not bindable");
                bindable.SetBinding(property ?? BindableProperty.Loose(attachedOwner ?? obj.GetType(), name), binding);
                if (binding.Source is Func<object>) ctx.Deferred.Add(binding.Reapply);
                return;
            }
            if (property != null) { bindable.SetValue(property, value); return; }
            if (info != null && info.CanWrite)
            {
                if (value is AppThemeValue theme) value = theme.Current;
                info.SetValue(obj, TypeConversion.ConvertTo(value, info.PropertyType));
                return;
            }
            if (bindable != null) { bindable.SetValue(BindableProperty.Loose(attachedOwner ?? obj.GetType(), name), value); return; }
            // A value that only draws on an object that keeps none is dropped.
        }

        // ---- resources ----

        static bool TryFindResource(string key, Context ctx, out object value)
        {
            for (int i = ctx.Parents.Count - 1; i >= 0; i--)
            {
                var p = ctx.Parents[i];
                if (p is ResourceDictionary rd && rd.TryGetValue(key, out value)) return true;
                if (p is Element e && e.Resources != null && e.Resources.TryGetValue(key, out value)) return true;
            }
            value = null;
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out value);
        }

        static object FindResource(string key, Context ctx)
            => TryFindResource(key, ctx, out var value) ? value : throw new XamlParseException($"StaticResource not found for key {key}");

        // ---- markup extensions ----

        sealed class Reference
        {
            public NameScope Scope;
            public string Name;
            public object Resolve() => Scope.FindByName(Name);
        }

        static object MarkupValue(string text, XElement node, Context ctx)
        {
            var (typeName, positional, named) = ParseMarkup(text);
            object Arg(string key) => named.TryGetValue(key, out var v) ? Value(v) : null;
            object Value(string v) => v.StartsWith("{") ? MarkupValue(v, node, ctx) : v;
            string First(string key) => (positional ?? (named.TryGetValue(key, out var v) ? v : null));

            var parts = typeName.Split(':');
            var ns = parts.Length == 2 ? node.GetNamespaceOfPrefix(parts[0]) : node.GetDefaultNamespace();
            var local = parts.Last();
            if (ns == XUri)
            {
                switch (local)
                {
                    case "Reference": return new Reference { Scope = ctx.Scope, Name = First("Name") };
                    case "Null": return null;
                    case "Type": return ResolveTypeName(First("TypeName"), node);
                    case "Static":
                        var member = First("Member");
                        var dot = member.LastIndexOf('.');
                        var owner = ResolveTypeName(member.Substring(0, dot), node);
                        var field = member.Substring(dot + 1);
                        return (object)owner.GetField(field)?.GetValue(null) ?? owner.GetProperty(field).GetValue(null);
                }
            }
            if (ns == FormsUri)
            {
                switch (local)
                {
                    // Only Path, Mode, StringFormat, Converter, ConverterParameter and Source are
                    // read. FallbackValue and TargetNullValue, which Xamarin.Forms bindings
                    // accept, are ignored.
                    case "Binding":
                        var binding = new Binding(First("Path") ?? ".");
                        if (named.TryGetValue("Mode", out var mode)) binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), mode);
                        if (named.TryGetValue("StringFormat", out var format)) binding.StringFormat = format;
                        if (named.ContainsKey("Converter")) binding.Converter = (IValueConverter)Arg("Converter");
                        if (named.ContainsKey("ConverterParameter")) binding.ConverterParameter = Arg("ConverterParameter");
                        if (named.ContainsKey("Source"))
                        {
                            var source = Arg("Source");
                            binding.Source = source is Reference r ? (Func<object>)r.Resolve : source;
                        }
                        return binding;
                    case "StaticResource":
                        return FindResource(First("Key"), ctx);
                    case "AppThemeBinding":
                        return new AppThemeValue { Light = Arg("Light"), Dark = Arg("Dark"), Default = Arg("Default") };
                    case "OnPlatform":
                        return Arg(Device.RuntimePlatform) ?? Arg("Default");
                }
            }
            // Any other extension, such as the app's {i18n:Translate}: made, filled, then asked for its value.
            Type type;
            try { type = ResolveType(ns + local + "Extension"); }
            catch (XamlParseException) { type = ResolveType(ns + local); }
            var ext = Activator.CreateInstance(type);
            if (positional != null) type.GetProperty(ContentProperty(type) ?? "Text").SetValue(ext, positional);
            foreach (var pair in named)
            {
                var info = type.GetProperty(pair.Key);
                info.SetValue(ext, TypeConversion.ConvertTo(Value(pair.Value), info.PropertyType));
            }
            // The extension gets a null service provider, so one that asks for a target or a type
            // resolver receives no services. Xamarin.Forms passes a provider that offers these.
            return ((IMarkupExtension)ext).ProvideValue(null);
        }

        // "{Name positional, Key=Value, Key2={Nested ...}}" into its parts; 'quoted' values keep their commas and braces.
        static (string, string, Dictionary<string, string>) ParseMarkup(string text)
        {
            text = text.Trim();
            var body = text.Substring(1, text.Length - 2).Trim();
            int space = body.IndexOfAny(new[] { ' ', ',' });
            var typeName = space < 0 ? body : body.Substring(0, space);
            var rest = space < 0 ? "" : body.Substring(space).Trim();
            var args = new List<string>();
            var current = new StringBuilder();
            int depth = 0;
            bool quoted = false;
            foreach (var c in rest)
            {
                if (c == '\'' && depth == 0) { quoted = !quoted; continue; }
                if (!quoted && c == '{') depth++;
                if (!quoted && c == '}') depth--;
                if (!quoted && depth == 0 && c == ',') { args.Add(current.ToString().Trim()); current.Clear(); continue; }
                current.Append(c);
            }
            if (current.Length > 0) args.Add(current.ToString().Trim());
            string positional = null;
            var named = new Dictionary<string, string>();
            foreach (var arg in args.Where(a => a.Length > 0))
            {
                int eq = arg.IndexOf('=');
                int brace = arg.IndexOf('{');
                if (eq > 0 && (brace < 0 || eq < brace)) named[arg.Substring(0, eq).Trim()] = arg.Substring(eq + 1).Trim();
                else positional = arg;
            }
            return (typeName, positional, named);
        }
    }
}
