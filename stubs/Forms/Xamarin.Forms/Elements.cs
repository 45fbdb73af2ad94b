// Stand-in for Xamarin.Forms (the element tree, resources, styles, templates and gestures), written for the PrisaNex app: it draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public string Name { get; }
        public ContentPropertyAttribute(string name) { Name = name; }
    }

    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
    }

    public class NameScope : INameScope
    {
        readonly Dictionary<string, object> names = new Dictionary<string, object>();
        public NameScope Parent { get; set; }
        public object FindByName(string name) => names.TryGetValue(name, out var o) ? o : Parent?.FindByName(name);
        public void RegisterName(string name, object scopedElement) => names[name] = scopedElement;
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.NameScope?.FindByName(name);
    }

    public class Element : BindableObject
    {
        Element parent;
        readonly List<Element> logicalChildren = new List<Element>();

        public string StyleId { get; set; }
        public static readonly BindableProperty ClassIdProperty = BindableProperty.Create(nameof(ClassId), typeof(string), typeof(Element));
        public string ClassId { get => (string)GetValue(ClassIdProperty); set => SetValue(ClassIdProperty, value); }
        public string AutomationId { get; set; }
        internal NameScope NameScope { get; set; }

        // The children that the element holds (content, layout children, items, spans, gestures): what the phone walks to show a screen.
        public IReadOnlyList<Element> LogicalChildren => logicalChildren;

        public Element Parent
        {
            get => parent;
            set
            {
                // Setting Parent here also adds the element to the new parent's LogicalChildren
                // and hands it the parent's BindingContext. In Xamarin.Forms the Parent setter
                // does not add to that list; each container keeps its own children.
                if (parent == value) return;
                parent?.logicalChildren.Remove(this);
                parent = value;
                if (parent != null)
                {
                    if (!parent.logicalChildren.Contains(this)) parent.logicalChildren.Add(this);
                    InheritBindingContext(parent.BindingContext);
                }
                OnParentSet();
            }
        }

        protected virtual void OnParentSet() { }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var child in logicalChildren.ToList()) child.InheritBindingContext(BindingContext);
        }

        internal void Adopt(object child) { if (child is Element e) e.Parent = this; }
        internal void Release(object child) { if (child is Element e && e.parent == this) e.Parent = null; }

        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        // A resource looked up as {StaticResource} does: this element, its parents, then the application.
        internal bool TryFindResource(string key, out object value)
        {
            for (var e = this; e != null; e = e.Parent)
                if (e.Resources != null && e.Resources.TryGetValue(key, out value)) return true;
            value = null;
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out value);
        }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1.0);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1.0);
        /// <summary>
        /// Only the new style's setters are written, through plain SetValue. They overwrite values
        /// set on the element itself, and nothing is undone when the style is replaced or cleared.
        /// In Xamarin.Forms, local values win over style values, and the previous style is
        /// unapplied.
        /// </summary>
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement),
            propertyChanged: (b, o, n) => ((Style)n)?.Apply(b));
        public static readonly BindableProperty VisualProperty = BindableProperty.Create(nameof(Visual), typeof(IVisual), typeof(VisualElement), VisualMarker.Default);

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public IVisual Visual { get => (IVisual)GetValue(VisualProperty); set => SetValue(VisualProperty, value); }
        public bool IsFocused { get; private set; }

        public IList<Behavior> Behaviors { get; }

        public VisualElement()
        {
            var behaviors = new ObservableCollection<Behavior>();
            // Clear raises a Reset whose OldItems is null, so behaviors removed by Clear are never
            // detached here. Xamarin.Forms' behavior collection detaches each one on Clear.
            behaviors.CollectionChanged += (s, e) =>
            {
                foreach (Behavior b in e.NewItems ?? new Behavior[0]) b.AttachTo(this);
                foreach (Behavior b in e.OldItems ?? new Behavior[0]) b.DetachFrom(this);
            };
            Behaviors = behaviors;
        }

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        public bool Focus()
        {
            // Focus always succeeds and returns true in this stub. In Xamarin.Forms, the platform
            // renderer decides, and with no renderer the call fails.
            if (!IsFocused) { IsFocused = true; Focused?.Invoke(this, new FocusEventArgs(this, true)); }
            return true;
        }

        public void Unfocus()
        {
            if (IsFocused) { IsFocused = false; Unfocused?.Invoke(this, new FocusEventArgs(this, false)); }
        }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }

        public IList<IGestureRecognizer> GestureRecognizers { get; }

        public View() { GestureRecognizers = new ElementCollection<IGestureRecognizer>(this); }
    }

    // A list whose items become children of its owner, so that they share its BindingContext.
    public class ElementCollection<T> : ObservableCollection<T>
    {
        readonly Element owner;
        public ElementCollection(Element owner) { this.owner = owner; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); owner.Adopt(item); }
        protected override void SetItem(int index, T item) { owner.Release(this[index]); base.SetItem(index, item); owner.Adopt(item); }
        protected override void RemoveItem(int index) { owner.Release(this[index]); base.RemoveItem(index); }
        protected override void ClearItems() { foreach (var item in this) owner.Release(item); base.ClearItems(); }
    }

    /// <summary>
    /// This dictionary has no MergedDictionaries or Source, so lookups see only the keys added to
    /// it.
    /// </summary>
    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public object this[string key]
        {
            get => values.TryGetValue(key, out var v) ? v : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            set => values[key] = value;
        }
        public void Add(string key, object value) => values.Add(key, value);
        public void Add(Style implicitStyle) => values[implicitStyle.TargetType.FullName] = implicitStyle;
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public bool TryGetValue(string key, out object value) => values.TryGetValue(key, out value);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal void Apply(BindableObject target)
        {
            foreach (var setter in Setters) setter.Apply(target, TargetType);
        }
    }

    public sealed class Setter
    {
        public object Property { get; set; }
        public object Value { get; set; }

        internal void Apply(BindableObject target, Type targetType)
        {
            var property = Property as BindableProperty ?? BindableProperty.Find(target.GetType(), (string)Property) ?? BindableProperty.Loose(targetType, (string)Property);
            target.SetValue(property, Value);
        }
    }

    public class DataTemplate
    {
        readonly Func<object> factory;
        public DataTemplate() { }
        public DataTemplate(Func<object> loadTemplate) { factory = loadTemplate; }
        public DataTemplate(Type type) { factory = () => Activator.CreateInstance(type); }
        /// <summary>
        /// With the parameterless constructor this gives null. Xamarin.Forms throws
        /// InvalidOperationException when a template has nothing to load.
        /// </summary>
        public object CreateContent() => factory?.Invoke();
    }

    public interface IGestureRecognizer { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer));
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }
        public event EventHandler Tapped;

        // A touch on the view that holds this recognizer.
        public void SendTapped(View sender)
        {
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) { Parameter = parameter; }
        public object Parameter { get; }
    }

    public abstract class Behavior : BindableObject
    {
        internal void AttachTo(BindableObject bindable) => OnAttachedTo(bindable);
        internal void DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);
        protected virtual void OnAttachedTo(BindableObject bindable) { }
        protected virtual void OnDetachingFrom(BindableObject bindable) { }
    }

    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        protected override void OnAttachedTo(BindableObject bindable) { base.OnAttachedTo(bindable); OnAttachedTo((T)bindable); }
        protected override void OnDetachingFrom(BindableObject bindable) { OnDetachingFrom((T)bindable); base.OnDetachingFrom(bindable); }
        protected virtual void OnAttachedTo(T bindable) { }
        protected virtual void OnDetachingFrom(T bindable) { }
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuItem));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem));
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem));
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(MenuItem));
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public event EventHandler Clicked;

        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }

    public class ToolbarItem : MenuItem
    {
        public ToolbarItemOrder Order { get; set; }
        public int Priority { get; set; }
    }
}
