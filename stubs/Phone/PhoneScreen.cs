// Stand-in for the phone's display: the page on screen written out as text, each thing the person can touch numbered.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MivoTro.Controls;
using MivoTro.Core;
using MivoTro.EventArguments;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;
using AppCheckBox = MivoTro.Controls.CheckBox;

namespace MivoTro.Phone
{
    /// <summary>Something on screen with a number: a view, a list row (Cell + List), or a toolbar item.</summary>
    public sealed class Target
    {
        public Element Element { get; set; }
        public ListView List { get; set; }
        public string Text { get; set; }

        /// <summary>The list row's item, when this is a row.</summary>
        public object Item => Element is Cell cell ? cell.BindingContext : null;
    }

    /// <summary>A page written out as text, with the numbered targets the commands refer to.</summary>
    public sealed class PhoneScreen
    {
        readonly StringBuilder _text = new StringBuilder();
        readonly List<Target> _targets = new List<Target>();
        int _depth;
        bool _quiet;

        PhoneScreen(Page page)
        {
            Page = page;
        }

        public Page Page { get; }
        public IReadOnlyList<Target> Targets => _targets;
        public string Text => _text.ToString();

        /// <summary>The page on screen: the top modal page, else the master-detail page's detail (its navigation page's current page).</summary>
        public static Page CurrentPage()
        {
            var page = PlatformHooks.TopPage;
            while (true)
            {
                if (page is MasterDetailPage masterDetail)
                    page = masterDetail.IsPresented && masterDetail.Master != null ? masterDetail.Master : masterDetail.Detail;
                else if (page is NavigationPage navigation)
                    page = navigation.CurrentPage;
                else
                    return page;
            }
        }

        public static PhoneScreen Read(Page page)
        {
            var screen = new PhoneScreen(page);
            if (page == null)
            {
                screen.Line("(nothing on screen yet)");
                return screen;
            }
            var title = string.IsNullOrEmpty(page.Title) ? page.GetType().Name : $"{page.Title} ({page.GetType().Name})";
            screen._text.AppendLine($"== {title} ==");
            if (page.IsBusy)
                screen.Line("(busy)");
            screen.Walk(page);
            int toolbar = ToolbarItems(page).Count(i => i is MenuItem);
            if (toolbar > 0)
                screen.Line($"(toolbar: {toolbar} item{(toolbar == 1 ? "" : "s")}; see `toolbar`)");
            return screen;
        }

        /// <summary>The menu: the rows of the first list on the master page, numbered from 1.</summary>
        public static PhoneScreen ReadMenu(Page master)
        {
            var screen = new PhoneScreen(master);
            var list = master == null ? null : Descendants(master).OfType<ListView>().FirstOrDefault();
            if (list == null)
            {
                screen.Line("(there is no menu)");
                return screen;
            }
            screen._text.AppendLine("== Menu ==");
            foreach (var label in Descendants(master).TakeWhile(e => e != list).OfType<Label>().Where(IsShown))
                screen.Line(label.Text);
            foreach (var cell in list.TemplatedItems.Where(c => !list.IsGroupHeader(c)))
                screen.Item(cell, Summary(cell) + Disabled(cell.IsEnabled), list);
            return screen;
        }

        /// <summary>The toolbar: the pages' toolbar items and the navigation bar's own views, numbered from 1.</summary>
        public static PhoneScreen ReadToolbar(Page page)
        {
            var screen = new PhoneScreen(page);
            var items = ToolbarItems(page);
            screen._text.AppendLine(items.Count == 0 ? "(the toolbar is empty)" : "== Toolbar ==");
            foreach (var item in items)
                screen.Item(item, item is MenuItem menuItem ? menuItem.Text + Disabled(menuItem.IsEnabled) : Summary(item));
            return screen;
        }

        /// <summary>Toolbar items of the page and the pages holding it, then the custom navigation bar's views.</summary>
        public static List<Element> ToolbarItems(Page page)
        {
            var items = new List<Element>();
            for (Element element = page; element != null; element = element.Parent)
            {
                if (element is Page holder)
                    items.AddRange(holder.ToolbarItems.Where(i => i != null));
                if (element is CustomNavigationView navigation)
                    items.AddRange(navigation.BarRightItems.Where(IsShown));
            }
            return items;
        }

        /// <summary>All elements under <paramref name="root"/> that are shown, depth first (list rows included).</summary>
        public static IEnumerable<Element> Descendants(Element root)
        {
            foreach (var child in Children(root).Where(IsShown))
            {
                yield return child;
                foreach (var grandChild in Descendants(child))
                    yield return grandChild;
            }
        }

        /// <summary>The texts of the labels in <paramref name="element"/>, joined.</summary>
        public static string Summary(Element element)
        {
            var texts = new[] { element }.Concat(Descendants(element)).SelectMany(Texts).Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
            if (texts.Count > 0)
                return string.Join(" | ", texts.Select(t => t.Trim()));
            if (element is ImageMenu menu && !string.IsNullOrEmpty(menu.Text))
                return menu.Text;
            if (element is Image image && image.Source is FileImageSource file && !string.IsNullOrEmpty(file.File))
                return $"(image {file.File})";
            if (new[] { element }.Concat(Descendants(element)).OfType<BoxView>().FirstOrDefault() is BoxView box)
                return $"({element.GetType().Name}: {ColorName(box.BackgroundColor)})";
            return !string.IsNullOrEmpty(element.AutomationId) ? element.AutomationId : $"({element.GetType().Name})";
        }

        public static bool IsTappable(Element element) => element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static IEnumerable<string> Texts(Element element)
        {
            switch (element)
            {
                case Label label:
                    return new[] { label.Text };
                case TextCell cell:
                    return new[] { cell.Text, cell.Detail };
                case Button button:
                    return new[] { button.Text };
                default:
                    return Enumerable.Empty<string>();
            }
        }

        static IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case ContentPage page:
                    return new Element[] { page.Content };
                case ScrollView scroll:
                    return new Element[] { scroll.Content };
                case ContentView content:
                    return new Element[] { content.Content };
                case Layout<View> layout:
                    return layout.Children;
                case ViewCell cell:
                    return new Element[] { cell.View };
                case ListView list:
                    return new[] { list.Header as Element }.Concat(list.TemplatedItems).Concat(new[] { list.Footer as Element });
                case CarouselView carousel:
                    return new Element[] { carousel.ItemViews.ElementAtOrDefault(carousel.Position) };
                default:
                    return Enumerable.Empty<Element>();
            }
        }

        /// <summary>The name of a colour (Red, LimeGreen, ...) as the person would call it, else its value.</summary>
        static string ColorName(Color color) => typeof(Color).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
            .FirstOrDefault(f => f.FieldType == typeof(Color) && color.Equals(f.GetValue(null)))?.Name ?? color.ToString();

        /// <summary>
        /// Only IsVisible decides what is shown: a view with Opacity 0, no size or covered by
        /// another view is still written out and numbered, though nobody could see it on a real
        /// phone.
        /// </summary>
        static bool IsShown(Element element) => element != null && (!(element is VisualElement visual) || visual.IsVisible);

        static string Disabled(bool isEnabled) => isEnabled ? "" : " [disabled]";

        void Line(string text)
        {
            if (_quiet || string.IsNullOrWhiteSpace(text))
                return;
            var indent = new string(' ', 5 + 2 * _depth);
            foreach (var line in text.Trim().Split('\n').Select(l => l.TrimEnd()))
                _text.AppendLine(line.Length == 0 ? "" : indent + line);
        }

        void Item(Element element, string text, ListView list = null)
        {
            _targets.Add(new Target { Element = element, List = list, Text = text });
            var number = $"[{_targets.Count}]";
            _text.Append(new string(' ', 2 * _depth)).Append(number.PadRight(4)).Append(' ').AppendLine(Regex.Replace(text.Trim(), @"\s*\n\s*", " / "));
        }

        /// <summary>
        /// Controls with no case below and no children in Children, such as Picker, TimePicker,
        /// Slider, Stepper and ProgressBar, write nothing unless they carry a tap gesture, whereas
        /// the phone displays them.
        /// </summary>
        void Walk(Element element)
        {
            if (!IsShown(element))
                return;
            var enabled = Disabled((element as VisualElement)?.IsEnabled ?? true);
            switch (element)
            {
                case AppCheckBox box:
                    Item(box, $"[{(box.Checked ? "x" : " ")}] (check box{Name(box)})" + enabled);
                    return;
                case ListCheckbox box:
                    Item(box, $"[{(box.Checked == ListCheckState.All ? "x" : box.Checked == ListCheckState.Partial ? "-" : " ")}] (check box{Name(box)})" + enabled);
                    return;
                case CaptionText caption when !IsTappable(caption):
                    Line(string.IsNullOrEmpty(caption.Text) ? caption.Caption : $"{caption.Caption}: {caption.Text}");
                    return;
                // The label's whole text is written, ignoring MaxLines and a truncating
                // LineBreakMode, which on the phone would cut it short with an ellipsis.
                case Label label:
                    if (IsTappable(label))
                        Item(label, label.Text + (label is LinkLabel ? " (link)" : "") + enabled);
                    else
                        Line(label.Text);
                    return;
                case Button button:
                    Item(button, $"({(string.IsNullOrEmpty(button.Text) ? "button" + Name(button) : button.Text)})" + enabled);
                    return;
                case Entry entry:
                    var text = entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text;
                    Item(entry, $"(entry{Hint(entry.Placeholder, entry)}) {text}" + enabled);
                    return;
                case Editor editor:
                    Item(editor, $"(text box{Hint(editor.Placeholder, editor)}) {editor.Text}" + enabled);
                    return;
                case SearchBar search:
                    Item(search, $"(search{Hint(search.Placeholder, search)}) {search.Text}" + enabled);
                    return;
                case DatePicker date:
                    Item(date, $"(date{Name(date)}) {date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}" + enabled);
                    return;
                case Switch toggle:
                    Item(toggle, $"(switch{Name(toggle)}) {(toggle.IsToggled ? "on" : "off")}" + enabled);
                    return;
                case Image picture when picture.Source is StreamImageSource && !IsTappable(picture):
                    Line("(photo)");
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        Line("(busy...)");
                    return;
                case ZXingScannerView scanner:
                    Line(scanner.IsScanning ? "(camera: looking for a QR code; `scan TEXT` shows it one)" : "(camera: off)");
                    return;
                case WebView web:
                    var link = web.Source is HtmlWebViewSource html ? Regex.Match(html.Html ?? "", "href=\"([^\"]+)\"").Groups[1].Value : null;
                    Line(web.Source is UrlWebViewSource url ? $"(web page {url.Url})" : string.IsNullOrEmpty(link) ? "(web page)" : $"(web page linking to {link})");
                    return;
                case ListView list:
                    WalkList(list, enabled);
                    return;
                case CarouselView carousel:
                    Item(carousel, $"(slides: {carousel.Position + 1} of {carousel.ItemViews.Count}; `pick N <number>` shows another)");
                    break;
                case PullToRefreshLayout pull:
                    Item(pull, $"(pull to refresh{(pull.IsRefreshing ? ": refreshing" : "")})");
                    break;
                case View view when IsTappable(view):
                    Item(view, Summary(view) + enabled);
                    WalkInside(view);
                    return;
            }
            foreach (var child in Children(element))
                Walk(child);
        }

        /// <summary>Writes the numbered things inside a row or a tappable view (their texts are in its summary).</summary>
        void WalkInside(Element element)
        {
            var quiet = _quiet;
            _quiet = true;
            _depth++;
            foreach (var child in Children(element))
                Walk(child);
            _depth--;
            _quiet = quiet;
        }

        void WalkList(ListView list, string enabled)
        {
            var rows = list.TemplatedItems;
            var refresh = list.IsPullToRefreshEnabled ? list.IsRefreshing ? ", refreshing" : ", pull to refresh" : "";
            Item(list, $"(list{Name(list)}: {rows.Count(c => !list.IsGroupHeader(c))} rows{refresh})" + enabled);
            if (list is CustomListView custom && custom.IsActionMode)
            {
                Line("(action mode; `back` leaves it)");
                foreach (var menu in custom.LeftActionMenus.Concat(custom.RightActionMenus))
                    Walk(menu);
            }
            _depth++;
            Walk(list.Header as Element);
            // Every row is written and numbered, however long the list, while a real ListView
            // shows only the rows that fit on screen and the person must scroll to reach the
            // others.
            foreach (var cell in rows)
            {
                if (list.IsGroupHeader(cell))
                {
                    Line($"-- {Summary(cell)} --");
                    continue;
                }
                Item(cell, Summary(cell) + Disabled(cell.IsEnabled), list);
                WalkInside(cell);
            }
            Walk(list.Footer as Element);
            _depth--;
        }

        static string Name(Element element)
        {
            return string.IsNullOrEmpty(element.AutomationId) ? "" : " " + element.AutomationId;
        }

        static string Hint(string placeholder, Element element) => string.IsNullOrEmpty(placeholder) ? Name(element) : $" \"{placeholder}\"";
    }
}
