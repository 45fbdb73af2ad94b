// Stand-in for Xamarin.Forms (layouts and controls), written for the PrisaNex app: it draws nothing, it holds what a screen shows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    [ContentProperty(nameof(Content))]
    public class ContentView : View
    {
        /// <summary>
        /// Unlike Xamarin.Forms, ContentView here keeps no ControlTemplate, so Content is simply
        /// adopted as the only child.
        /// </summary>
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView),
            propertyChanged: (b, o, n) => { ((Element)b).Release(o); ((Element)b).Adopt(n); });
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(ContentView));
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    public class ScrollView : ContentView { }

    public class RefreshView : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(RefreshView), false, BindingMode.TwoWay);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(RefreshView));
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        // The user pulls the list down.
        public void SendRefresh()
        {
            // Unlike Xamarin.Forms, setting IsRefreshing to true here does not run Command; only
            // SendRefresh does. In Xamarin.Forms, turning IsRefreshing on runs the command itself.
            // That Command is also called with a null parameter, because this stub has no
            // CommandParameter.
            IsRefreshing = true;
            if (Command?.CanExecute(null) == true) Command.Execute(null);
        }
    }

    [ContentProperty(nameof(Children))]
    public abstract class Layout<T> : View where T : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout<T>));
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public IList<T> Children { get; }
        protected Layout() { Children = new ElementCollection<T>(this); }
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout));
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6.0);
        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    public class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);
        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);
        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public class RowDefinitionCollection : List<RowDefinition>
    {
        public static RowDefinitionCollection Parse(string text)
        {
            var list = new RowDefinitionCollection();
            list.AddRange(text.Split(',').Select(p => new RowDefinition { Height = GridLength.Parse(p) }));
            return list;
        }
    }

    public class ColumnDefinitionCollection : List<ColumnDefinition>
    {
        public static ColumnDefinitionCollection Parse(string text)
        {
            var list = new ColumnDefinitionCollection();
            list.AddRange(text.Split(',').Select(p => new ColumnDefinition { Width = GridLength.Parse(p) }));
            return list;
        }
    }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6.0);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6.0);

        public RowDefinitionCollection RowDefinitions { get; set; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new ColumnDefinitionCollection();
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var row in RowDefinitions) row.InheritBindingContext(BindingContext);
            foreach (var column in ColumnDefinitions) column.InheritBindingContext(BindingContext);
        }

        public static int GetRow(BindableObject view) => (int)view.GetValue(RowProperty);
        public static int GetColumn(BindableObject view) => (int)view.GetValue(ColumnProperty);
        public static void SetRow(BindableObject view, int value) => view.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject view, int value) => view.SetValue(ColumnProperty, value);
        public static void SetRowSpan(BindableObject view, int value) => view.SetValue(RowSpanProperty, value);
        public static void SetColumnSpan(BindableObject view, int value) => view.SetValue(ColumnSpanProperty, value);
    }

    public class Span : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Span));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Span), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Span), -1.0);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(Span));
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(Span), propertyChanged: (b, o, n) => ((Style)n)?.Apply(b));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers { get; }
        public Span() { GestureRecognizers = new ElementCollection<IGestureRecognizer>(this); }
    }

    [ContentProperty(nameof(Spans))]
    public class FormattedString : Element
    {
        public IList<Span> Spans { get; }
        public FormattedString() { Spans = new ElementCollection<Span>(this); }
        public override string ToString() => string.Concat(Spans.Select(s => s.Text));
    }

    [ContentProperty(nameof(Text))]
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Label), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Label), -1.0);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(Label));
        public static readonly BindableProperty FormattedTextProperty = BindableProperty.Create(nameof(FormattedText), typeof(FormattedString), typeof(Label),
            propertyChanged: (b, o, n) => { ((Element)b).Release(o); ((Element)b).Adopt(n); });
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Label));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(Label));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public FormattedString FormattedText { get => (FormattedString)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Button));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Button));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Button));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public event EventHandler Clicked;

        // A touch on the button: nothing happens while it is disabled.
        public void SendClicked()
        {
            // Unlike Xamarin.Forms, where a Button with a Command has IsEnabled follow
            // Command.CanExecute and CanExecuteChanged, this stub never changes IsEnabled.
            // CanExecute is checked only when the click arrives, so a button whose command cannot
            // run still raises Clicked.
            if (!IsEnabled) return;
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public abstract class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView), null, BindingMode.TwoWay,
            (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(InputView));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(InputView), Color.Default);
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(InputView), int.MaxValue);
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(InputView));
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(InputView), Keyboard.Default);
        public static readonly BindableProperty TextTransformProperty = BindableProperty.Create(nameof(TextTransform), typeof(TextTransform), typeof(InputView));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public TextTransform TextTransform { get => (TextTransform)GetValue(TextTransformProperty); set => SetValue(TextTransformProperty, value); }
        public event EventHandler<TextChangedEventArgs> TextChanged;
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(Entry));
        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
    }

    public class Editor : InputView { }

    public class SearchBar : InputView
    {
        public static readonly BindableProperty SearchCommandProperty = BindableProperty.Create(nameof(SearchCommand), typeof(ICommand), typeof(SearchBar));
        public ICommand SearchCommand { get => (ICommand)GetValue(SearchCommandProperty); set => SetValue(SearchCommandProperty, value); }
    }

    public class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public class CheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
            (b, o, n) => ((CheckBox)b).CheckedChanged?.Invoke(b, new CheckedChangedEventArgs((bool)n)));
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
    }

    public class RadioButton : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(RadioButton), false, BindingMode.TwoWay,
            (b, o, n) => ((RadioButton)b).OnCheckedChanged((bool)n));
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(object), typeof(RadioButton));
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(RadioButton));
        public static readonly BindableProperty GroupNameProperty = BindableProperty.Create(nameof(GroupName), typeof(string), typeof(RadioButton));
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public string GroupName { get => (string)GetValue(GroupNameProperty); set => SetValue(GroupNameProperty, value); }
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

        string Group => GroupName ?? RadioButtonGroup.GetGroupName(Parent);

        void OnCheckedChanged(bool value)
        {
            if (value)
            {
                // The other buttons of the group go off: those under the same page, or under the same parent when the group has no name.
                Element scope = Parent;
                if (Group != null) while (scope?.Parent != null && !(scope is Page)) scope = scope.Parent;
                foreach (var other in Descendants(scope).OfType<RadioButton>())
                    if (other != this && other.Group == Group) other.IsChecked = false;
                for (Element e = Parent; e != null; e = e.Parent)
                    if (e.IsSet(RadioButtonGroup.GroupNameProperty)) { e.SetValue(RadioButtonGroup.SelectedValueProperty, Value); break; }
            }
            CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(value));
        }

        static IEnumerable<Element> Descendants(Element root)
        {
            if (root == null) yield break;
            foreach (var child in root.LogicalChildren.ToList())
            {
                yield return child;
                foreach (var d in Descendants(child)) yield return d;
            }
        }
    }

    public static class RadioButtonGroup
    {
        public static readonly BindableProperty GroupNameProperty = BindableProperty.CreateAttached("GroupName", typeof(string), typeof(RadioButtonGroup));
        public static readonly BindableProperty SelectedValueProperty = BindableProperty.CreateAttached("SelectedValue", typeof(object), typeof(RadioButtonGroup), null, BindingMode.TwoWay);
        public static string GetGroupName(BindableObject b) => (string)b?.GetValue(GroupNameProperty);
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(Image));
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ActivityIndicator));
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(ActivityIndicator), Color.Default);
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class ProgressBar : View
    {
        public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(ProgressBar));
        public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
    }

    public class BoxView : View { }

    public class WebNavigatingEventArgs : EventArgs
    {
        public WebNavigatingEventArgs(string url) { Url = url; }
        public string Url { get; }
        public bool Cancel { get; set; }
    }

    public class WebNavigatedEventArgs : EventArgs
    {
        public WebNavigatedEventArgs(string url) { Url = url; }
        public string Url { get; }
    }

    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView),
            propertyChanged: (b, o, n) => ((WebView)b).Load((WebViewSource)n));
        public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;

        // The page is not fetched: the view holds the address that it was given, as the phone shows it.
        void Load(WebViewSource source)
        {
            var url = source?.ToString();
            var e = new WebNavigatingEventArgs(url);
            Navigating?.Invoke(this, e);
            if (!e.Cancel) Navigated?.Invoke(this, new WebNavigatedEventArgs(url));
        }
    }

    public class Cell : Element { }

    [ContentProperty(nameof(View))]
    public class ViewCell : Cell
    {
        View view;
        public View View { get => view; set { Release(view); view = value; Adopt(value); } }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class ItemsViewScrolledEventArgs : EventArgs
    {
        public int FirstVisibleItemIndex { get; set; }
        public int CenterItemIndex { get; set; }
        public int LastVisibleItemIndex { get; set; }
    }

    public class PositionChangedEventArgs : EventArgs
    {
        public int PreviousPosition { get; set; }
        public int CurrentPosition { get; set; }
    }

    // The items of a list built from ItemsSource and ItemTemplate: one child per item, its BindingContext the item.
    public static class ItemsBuilder
    {
        /// <summary>
        /// Any CollectionChanged notification rebuilds every item view, so a view built for an item
        /// that did not change is replaced too. Xamarin.Forms instead adds, removes or moves only
        /// the views for the items named in the notification.
        /// </summary>
        public static void Watch(BindableObject owner, object oldSource, object newSource, Action rebuild)
        {
            if (oldSource is INotifyCollectionChanged o) o.CollectionChanged -= Handler(owner, rebuild);
            if (newSource is INotifyCollectionChanged n) n.CollectionChanged += Handler(owner, rebuild);
            rebuild();
        }

        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<BindableObject, NotifyCollectionChangedEventHandler> handlers =
            new System.Runtime.CompilerServices.ConditionalWeakTable<BindableObject, NotifyCollectionChangedEventHandler>();

        static NotifyCollectionChangedEventHandler Handler(BindableObject owner, Action rebuild)
            => handlers.GetValue(owner, _ => (s, e) => rebuild());

        public static View Build(DataTemplate template, object item)
        {
            var content = template?.CreateContent() ?? new Label { Text = item?.ToString() };
            // Only ViewCell is unwrapped here. A template whose content is any other Cell, such as
            // TextCell or ImageCell, fails the View cast on the next line. In Xamarin.Forms,
            // ListView accepts any Cell.
            if (content is ViewCell cell) content = cell.View;
            var view = (View)content;
            view.BindingContext = item;
            return view;
        }
    }

    public abstract class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView),
            propertyChanged: (b, o, n) => ItemsBuilder.Watch(b, o, n, ((ItemsView)b).Rebuild));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView),
            propertyChanged: (b, o, n) => ((ItemsView)b).Rebuild());
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.Create(nameof(EmptyView), typeof(object), typeof(ItemsView));
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object EmptyView { get => GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }

        readonly List<View> items = new List<View>();
        public IReadOnlyList<View> ItemViews => items;

        public event EventHandler<ItemsViewScrolledEventArgs> Scrolled;

        internal virtual void Rebuild()
        {
            // Unlike Xamarin.Forms CollectionView and ListView, which realize item views lazily as
            // they scroll into sight, this stub builds a view for every item at once on each
            // rebuild.
            foreach (var v in items) Release(v);
            items.Clear();
            foreach (var item in ItemsSource?.Cast<object>().ToList() ?? new List<object>())
            {
                var view = ItemsBuilder.Build(ItemTemplate, item);
                items.Add(view);
                Adopt(view);
            }
        }

        // The user scrolls to the end of the list.
        public void SendScrolled()
        {
            int count = ItemsSource?.Cast<object>().Count() ?? 0;
            Scrolled?.Invoke(this, new ItemsViewScrolledEventArgs { FirstVisibleItemIndex = 0, CenterItemIndex = count / 2, LastVisibleItemIndex = count - 1 });
        }
    }

    public class GridItemsLayout
    {
        public GridItemsLayout() { }
        public GridItemsLayout(ItemsLayoutOrientation orientation) { Orientation = orientation; }
        public ItemsLayoutOrientation Orientation { get; set; }
        public int Span { get; set; } = 1;
    }

    public class CollectionView : ItemsView
    {
        /// <summary>
        /// SelectionChanged carries EventArgs.Empty here, with no previous or current selection. In
        /// Xamarin.Forms, CollectionView raises it with SelectionChangedEventArgs. Setting
        /// SelectedItem also raises the event whatever SelectionMode is.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CollectionView), null, BindingMode.TwoWay,
            (b, o, n) => ((CollectionView)b).SelectionChanged?.Invoke(b, EventArgs.Empty));
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public SelectionMode SelectionMode { get; set; }
        public object ItemsLayout { get; set; }
        public event EventHandler SelectionChanged;
    }

    public class CarouselView : ItemsView
    {
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay,
            (b, o, n) => ((CarouselView)b).OnPosition((int)o, (int)n));
        public static readonly BindableProperty IndicatorViewProperty = BindableProperty.Create(nameof(IndicatorView), typeof(IndicatorView), typeof(CarouselView));
        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public IndicatorView IndicatorView { get => (IndicatorView)GetValue(IndicatorViewProperty); set => SetValue(IndicatorViewProperty, value); }
        public bool IsScrollAnimated { get; set; }
        public event EventHandler<PositionChangedEventArgs> PositionChanged;

        void OnPosition(int old, int position)
        {
            // In Xamarin.Forms, Count and Position on IndicatorView are bindable properties. This
            // stub instead copies them as plain values from the CarouselView whenever its position
            // changes or it is rebuilt.
            if (IndicatorView != null) IndicatorView.Position = position;
            PositionChanged?.Invoke(this, new PositionChangedEventArgs { PreviousPosition = old, CurrentPosition = position });
        }

        internal override void Rebuild()
        {
            base.Rebuild();
            if (IndicatorView != null) IndicatorView.Count = ItemViews.Count;
        }

        public void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true)
        {
            // Here an index outside the built items is silently ignored. Position then changes at
            // once, with no scroll or animation, whatever the animate and position arguments say.
            if (index >= 0 && index < ItemViews.Count) Position = index;
        }
    }

    public class IndicatorView : View
    {
        public static readonly BindableProperty IndicatorColorProperty = BindableProperty.Create(nameof(IndicatorColor), typeof(Color), typeof(IndicatorView), Color.Default);
        public static readonly BindableProperty SelectedIndicatorColorProperty = BindableProperty.Create(nameof(SelectedIndicatorColor), typeof(Color), typeof(IndicatorView), Color.Default);
        public Color IndicatorColor { get => (Color)GetValue(IndicatorColorProperty); set => SetValue(IndicatorColorProperty, value); }
        public Color SelectedIndicatorColor { get => (Color)GetValue(SelectedIndicatorColorProperty); set => SetValue(SelectedIndicatorColorProperty, value); }
        public int Count { get; set; }
        public int Position { get; set; }
        public IndicatorShape IndicatorsShape { get; set; }
        public double IndicatorSize { get; set; }
    }

    public class ListView : ItemsView
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.TwoWay,
            (b, o, n) => ((ListView)b).OnSelected(n));
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ListViewSelectionMode SelectionMode { get; set; } = ListViewSelectionMode.Single;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        void OnSelected(object item)
        {
            // The index is found with the item's Equals, so for an item that appears twice, the
            // first match is reported. A SelectedItem that is not in ItemsSource gives -1.
            int index = ItemsSource?.Cast<object>().ToList().IndexOf(item) ?? -1;
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, index));
        }
    }

    // Items of a StackLayout made from the attached ItemsSource and ItemTemplate.
    public static class BindableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(BindableLayout),
            propertyChanged: (b, o, n) => ItemsBuilder.Watch(b, o, n, () => Rebuild(b)));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(BindableLayout),
            propertyChanged: (b, o, n) => Rebuild(b));

        static void Rebuild(BindableObject bindable)
        {
            if (!(bindable is Layout<View> layout) || !(layout.GetValue(ItemsSourceProperty) is IEnumerable source)) return;
            // Every child the layout already had is removed, not only views made for earlier
            // items. Unlike Xamarin.Forms, this stub has no EmptyView or EmptyViewTemplate for an
            // empty source.
            layout.Children.Clear();
            foreach (var item in source.Cast<object>().ToList())
                layout.Children.Add(ItemsBuilder.Build((DataTemplate)layout.GetValue(ItemTemplateProperty), item));
        }
    }
}
