// The stand-in phone's screen: what the app shows now, as text, with a number on each thing that can be touched.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Phone
{
    public class Screen
    {
        readonly List<object> touchable = new List<object>();
        readonly StringBuilder text = new StringBuilder();

        public object this[int number] => number >= 1 && number <= touchable.Count ? touchable[number - 1] : null;

        // The page on top: a modal page, else the main page down to what it shows.
        public static Page TopPage(Application app)
        {
            Page page = app?.MainPage;
            foreach (var modal in app?.LogicalChildren.OfType<Page>() ?? Enumerable.Empty<Page>())
                if (modal != app.MainPage && !(modal is PopupPage)) page = modal;
            while (true)
            {
                if (page is NavigationPage nav && nav.CurrentPage != null) page = nav.CurrentPage;
                else if (page is MasterDetailPage md && !md.IsPresented && md.Detail != null) page = md.Detail;
                else return page;
            }
        }

        public static MasterDetailPage Menu(Application app)
        {
            for (Element e = TopPage(app); e != null; e = e.Parent)
                if (e is MasterDetailPage md) return md;
            return null;
        }

        public string Render(Application app)
        {
            touchable.Clear();
            text.Clear();
            var page = TopPage(app);
            if (page == null) return "(nothing on the screen)\n";
            Line(0, $"== {page.Title ?? page.GetType().Name} ({page.GetType().Name}) ==");
            if (Menu(app) is MasterDetailPage md) Line(0, $"[{Touch(md)}] menu ({(md.IsPresented ? "open" : "closed")})");
            if (page is MasterDetailPage presented) page = presented.Master ?? page;
            foreach (var item in page.ToolbarItems) Line(0, $"[{Touch(item)}] toolbar: {item.Text ?? item.IconImageSource?.ToString()}");
            if (NavigationPage.GetTitleView(page) is View titleView) Walk(titleView, 0);
            Walk(page, 0);
            foreach (var popup in PopupNavigation.Instance.PopupStack)
            {
                Line(0, $"--- popup {popup.GetType().Name} ---");
                Walk(popup, 0);
            }
            if (MediaPicker.OpenFor != null) Line(0, $"(the {MediaPicker.OpenFor} is open: 'picture FILE' hands one over, 'cancel' closes it)");
            return text.ToString();
        }

        int Touch(object o) { touchable.Add(o); return touchable.Count; }

        void Line(int depth, string s) => text.Append(new string(' ', depth * 2)).AppendLine(s);

        static bool Tappable(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        void Walk(Element e, int depth)
        {
            if (e is VisualElement ve && !ve.IsVisible) return;
            var mark = Tappable(e) ? $"[{Touch(e)}] " : "";
            switch (e)
            {
                case Label label:
                    var s = label.FormattedText?.ToString() ?? label.Text;
                    if (!string.IsNullOrWhiteSpace(s) || mark != "") Line(depth, mark + s?.Trim());
                    return;
                case Entry entry:
                    var shown = entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('•', entry.Text.Length) : entry.Text;
                    Line(depth, $"[{Touch(e)}] entry {e.StyleId}: {(string.IsNullOrEmpty(shown) ? "(" + entry.Placeholder + ")" : shown)}{(entry.IsReadOnly ? " (read only)" : "")}");
                    return;
                case InputView input:
                    Line(depth, $"[{Touch(e)}] {e.GetType().Name.ToLowerInvariant()} {e.StyleId}: {(string.IsNullOrEmpty(input.Text) ? "(" + input.Placeholder + ")" : input.Text)}");
                    return;
                case Button button:
                    Line(depth, $"[{Touch(e)}] button: {button.Text}{(button.IsEnabled ? "" : " (disabled)")}");
                    return;
                case CheckBox check:
                    Line(depth, $"[{Touch(e)}] [{(check.IsChecked ? "x" : " ")}] {e.StyleId}");
                    return;
                case RadioButton radio:
                    Line(depth, $"[{Touch(e)}] ({(radio.IsChecked ? "o" : " ")}) {radio.Content ?? radio.Value}");
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning) Line(depth, "(working...)");
                    return;
                case WebView web:
                    Line(depth, $"web view: {web.Source}");
                    return;
                case Image image:
                    if (mark != "") Line(depth, $"{mark}image {image.Source}");
                    return;
                case ItemsView items:
                    Line(depth, $"list {e.StyleId} ({items.ItemViews.Count} items{(items is CollectionView || items is ListView ? ", 'scroll N' for more" : "")})");
                    if (items.ItemViews.Count == 0 && items.EmptyView is View empty) Walk(empty, depth + 1);
                    foreach (var item in items.ItemViews)
                    {
                        if (!item.IsVisible) continue;
                        var choose = items is ListView || (items is CollectionView cv && cv.SelectionMode != SelectionMode.None);
                        if (choose) Line(depth + 1, $"[{Touch(item)}] item:");
                        else Line(depth + 1, "-");
                        Walk(item, depth + 2);
                    }
                    return;
            }
            if (e.GetType().Name == "Map") { Line(depth, "map: " + Describe(e)); return; }
            if (mark != "") Line(depth, mark + "(tap)");
            foreach (var child in e.LogicalChildren.OfType<View>().ToList())
                Walk(child, depth + (mark != "" ? 1 : 0));
        }

        static string Describe(Element map)
        {
            var type = map.GetType();
            var pins = (System.Collections.IEnumerable)type.GetProperty("Pins")?.GetValue(map);
            var labels = pins?.Cast<object>().Select(p => p.GetType().GetProperty("Label")?.GetValue(p) + " at " + p.GetType().GetProperty("Position")?.GetValue(p));
            return $"{type.GetProperty("MapType")?.GetValue(map)}, region {type.GetProperty("VisibleRegion")?.GetValue(map)}, pins: {string.Join("; ", labels ?? new string[0])}";
        }
    }
}
