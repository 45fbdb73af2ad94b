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
        readonly List<(object Thing, string Text)> touchable = new List<(object, string)>();
        readonly StringBuilder text = new StringBuilder();

        // A thing on the screen by its number, else by its text or name (the last one shown, as the top of the screen is last).
        public object Find(string key)
        {
            if (int.TryParse(key, out var number)) return number >= 1 && number <= touchable.Count ? touchable[number - 1].Thing : null;
            return touchable.LastOrDefault(t => string.Equals(System.Text.RegularExpressions.Regex.Replace(t.Text ?? "", @"^\(icon[^)]*\)", "").Trim(), key.Trim(), StringComparison.OrdinalIgnoreCase)
                || (t.Thing is Element e && string.Equals(e.StyleId, key.Trim(), StringComparison.OrdinalIgnoreCase))).Thing;
        }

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
            var popups = PopupNavigation.Instance.PopupStack;
            covered = popups.Count > 0;
            var page = TopPage(app);
            if (page == null) return "(nothing on the screen)\n";
            Line(0, $"== {page.Title ?? page.GetType().Name} ({page.GetType().Name}) ==");
            if (Menu(app) is MasterDetailPage md) Line(0, $"[{Touch(md, "menu")}] menu ({(md.IsPresented ? "open" : "closed")})");
            if (page is MasterDetailPage presented) page = presented.Master ?? page;
            foreach (var item in page.ToolbarItems) Line(0, $"[{Touch(item, item.Text)}] toolbar: {item.Text ?? item.IconImageSource?.ToString()}");
            if (NavigationPage.GetTitleView(page) is View titleView) Walk(titleView, 0);
            Walk(page, 0);
            foreach (var popup in popups)
            {
                covered = popup != popups.Last();
                Line(0, $"--- popup {popup.GetType().Name} ---");
                Walk(popup, 0);
            }
            if (MediaPicker.OpenFor != null) Line(0, $"(the {MediaPicker.OpenFor} is open: 'picture FILE' hands one over, 'cancel' closes it)");
            return text.ToString();
        }

        // Under an open popup nothing can be touched: what shows there gets no number.
        bool covered;

        int Touch(object o, string text = null)
        {
            if (covered) return 0;
            touchable.Add((o, text));
            return touchable.Count;
        }

        void Line(int depth, string s) => text.Append(new string(' ', depth * 2)).AppendLine(s.Replace("[0] ", ""));

        static bool Tappable(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        void Walk(Element e, int depth)
        {
            if (e is VisualElement ve && !ve.IsVisible) return;
            var mark = Tappable(e) ? $"[{Touch(e, e is Label tapped ? tapped.FormattedText?.ToString() ?? tapped.Text : Describe(e))}] " : "";
            switch (e)
            {
                case Label label:
                    var s = Icons(label.FormattedText?.ToString() ?? label.Text);
                    // A label that the app colours shows its colour (the vehicle check's MOT, TAX and SORN states are colours).
                    var on = label.BackgroundColor.ToHex() == "Default" || string.IsNullOrWhiteSpace(s) ? "" : $" (on {label.BackgroundColor.ToHex()})";
                    if (!string.IsNullOrWhiteSpace(s) || mark != "") Line(depth, mark + s?.Trim() + on);
                    return;
                case Entry entry:
                    var shown = entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('•', entry.Text.Length) : entry.Text;
                    Line(depth, $"[{Touch(e, entry.Placeholder)}] entry {e.StyleId}: {(string.IsNullOrEmpty(shown) ? "(" + entry.Placeholder + ")" : shown)}{(entry.IsReadOnly ? " (read only)" : "")}");
                    return;
                case InputView input:
                    Line(depth, $"[{Touch(e, input.Placeholder)}] {e.GetType().Name.ToLowerInvariant()} {e.StyleId}: {(string.IsNullOrEmpty(input.Text) ? "(" + input.Placeholder + ")" : input.Text)}");
                    return;
                case Button button:
                    Line(depth, $"[{Touch(e, button.Text)}] button: {button.Text}{(button.IsEnabled ? "" : " (disabled)")}");
                    return;
                case CheckBox check:
                    Line(depth, $"[{Touch(e)}] [{(check.IsChecked ? "x" : " ")}] {e.StyleId}");
                    return;
                case RadioButton radio:
                    Line(depth, $"[{Touch(e, (radio.Content ?? radio.Value)?.ToString())}] ({(radio.IsChecked ? "o" : " ")}) {radio.Content ?? radio.Value}");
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
                case FFImageLoading.Forms.CachedImage picture:
                    if (mark != "" || picture.Source != null) Line(depth, $"{mark}picture {picture.Source}");
                    return;
                case ItemsView items:
                    Line(depth, $"[{Touch(e)}] list {e.StyleId} ({items.ItemViews.Count} items{(items is CollectionView || items is ListView ? ", 'scroll N' for more" : "")})");
                    if (items.ItemViews.Count == 0 && items.EmptyView is View empty) Walk(empty, depth + 1);
                    foreach (var item in items.ItemViews)
                    {
                        if (!item.IsVisible) continue;
                        var choose = items is ListView || (items is CollectionView cv && cv.SelectionMode != SelectionMode.None);
                        if (!choose || item is InputView || item is Button || item is CheckBox || item is RadioButton) { Walk(item, depth + 1); continue; }
                        Line(depth + 1, $"[{Touch(item, Describe(item))}] {Describe(item)}");
                        if (HasTouchables(item)) foreach (var child in item.LogicalChildren.OfType<View>().ToList()) Walk(child, depth + 2);
                    }
                    return;
            }
            if (e.GetType().Name == "Map") { Line(depth, $"[{Touch(e, "map")}] map: " + DescribeMap(e)); return; }
            if (mark != "")
            {
                Line(depth, mark + Describe(e));
                if (!HasTouchables(e)) return;
            }
            foreach (var child in e.LogicalChildren.OfType<View>().ToList())
                Walk(child, depth + (mark != "" ? 1 : 0));
        }

        // The icon font's glyphs, by the names that the app's Icon class gives them.
        static readonly Dictionary<string, string> iconNames = typeof(rentaLix.Helpers.Icon).GetFields()
            .GroupBy(f => (string)f.GetValue(null)).ToDictionary(g => g.Key, g => g.First().Name);

        static string Icons(string s)
        {
            // A phone draws these private-use glyphs with the icon font; here a text made only of
            // them shows as "(icon Name)" when a field of the Icon class holds exactly that text,
            // and as "(icon)" otherwise.
            if (string.IsNullOrEmpty(s) || !s.All(c => c >= '\uE000' && c <= '\uF8FF' || char.IsSurrogate(c))) return s;
            return iconNames.TryGetValue(s, out var name) ? $"(icon {name})" : "(icon)";
        }

        static bool HasTouchables(Element e) => e.LogicalChildren.OfType<View>().Any(c => c.IsVisible
            && (c is InputView || c is Button || c is CheckBox || c is RadioButton || c is ItemsView || Tappable(c) || HasTouchables(c)));

        // The texts that a tappable view or an item of a list shows, as one line.
        static string Describe(Element item)
            => string.Join(" ", Texts(item).Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Trim()));

        static IEnumerable<string> Texts(Element e)
        {
            if (e is VisualElement v && !v.IsVisible) yield break;
            if (e is Label l) yield return Icons(l.FormattedText?.ToString() ?? l.Text);
            foreach (var child in e.LogicalChildren.OfType<View>())
                foreach (var t in Texts(child)) yield return t;
        }

        static string DescribeMap(Element map)
        {
            var type = map.GetType();
            var pins = (System.Collections.IEnumerable)type.GetProperty("Pins")?.GetValue(map);
            var labels = pins?.Cast<object>().Select(p => p.GetType().GetProperty("Label")?.GetValue(p) + " at " + p.GetType().GetProperty("Position")?.GetValue(p));
            return $"{type.GetProperty("MapType")?.GetValue(map)}, region {type.GetProperty("VisibleRegion")?.GetValue(map)}, pins: {string.Join("; ", labels ?? new string[0])}";
        }
    }
}
