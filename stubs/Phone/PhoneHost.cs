// Stand-in for the phone (Android's MainActivity and the person holding it): starts MivoTro on its own UI thread,
// shows the screen as text and carries out the person's commands. Program.cs and the tests drive it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Acr.UserDialogs;
using MivoTro.Controls;
using MivoTro.Services;
using MivoTro.ViewFactory;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;
using AppCheckBox = MivoTro.Controls.CheckBox;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace MivoTro.Phone
{
    public sealed class PhoneHost : IDisposable
    {
        public const string Help = "Commands: tap N | type N TEXT | pick N ITEM | date N yyyy-MM-dd | toggle N | longpress N | refresh [N] | back | "
            + "menu [N] | toolbar [N] | scan TEXT | screen | wait SECONDS | quit";

        static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(300);
        static readonly TimeSpan GiveUp = TimeSpan.FromSeconds(15);

        UiThread _ui;
        ConsoleUserDialogs _dialogs;
        HttpWatch _http;
        Bootstrapper _bootstrapper;
        PhoneScreen _screen;

        public App App { get; private set; }

        /// <summary>The page on screen (see <see cref="PhoneScreen.CurrentPage"/>).</summary>
        public Page CurrentPage => _ui.Invoke(PhoneScreen.CurrentPage);

        /// <summary>The screen last shown: its text and numbered targets.</summary>
        public PhoneScreen LastScreen => _screen;

        /// <summary>Starts the app with its data in <paramref name="dataFolder"/> (null: the default folder) and returns the first screen.</summary>
        public string Start(string dataFolder = null)
        {
            if (_ui != null)
                throw new InvalidOperationException("The phone is already on.");
            if (dataFolder != null)
                LocalFolder.Path = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(LocalFolder.Path);

            _ui = new UiThread { UnhandledException = Report, IsAppBusy = IsAppBusy };
            _dialogs = new ConsoleUserDialogs();
            _http = new HttpWatch(_ui.Touch);
            UserDialogs.Instance = _dialogs;
            PlatformHooks.MainThreadContext = _ui;
            PlatformHooks.BeginInvokeOnMainThreadHandler = null;
            PlatformHooks.AlertHandler = ConsoleUserDialogs.DisplayAlert;
            PlatformHooks.ActionSheetHandler = ConsoleUserDialogs.DisplayActionSheet;
            PlatformHooks.OpenUriHandler = uri => Terminal.Say($"[browser] {uri}");
            NavigationLock.ReleaseLock();
            GlobalInfo.Init(typeof(PhoneHost).Assembly.GetName().Version ?? new Version(1, 0, 0, 0));

            Run(() =>
            {
                App = new App();
                _bootstrapper = new Bootstrapper(App);
                _bootstrapper.Run();
            });
            return Show();
        }

        /// <summary>Queues answers for the next dialogs (the same as typing them on the next lines).</summary>
        public void Answer(params string[] answers) => Terminal.Answer(answers);

        /// <summary>Waits until the app is idle and returns the screen.</summary>
        public string Screen()
        {
            Settle();
            return Show();
        }

        /// <summary>Carries out one command; returns what the phone shows afterwards (the screen, or the menu/toolbar listing).</summary>
        public string Execute(string command)
        {
            var shown = Perform(command);
            return shown.Length == 0 || shown.EndsWith("\n") ? shown : shown + Environment.NewLine;
        }

        string Perform(string command)
        {
            var words = (command ?? "").Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            var verb = words.Length == 0 ? "" : words[0].ToLowerInvariant();
            var rest = words.Length > 1 ? words[1].Trim() : "";
            var parts = rest.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            var argument = parts.Length > 1 ? parts[1] : "";

            switch (verb)
            {
                case "":
                    return "";
                case "screen":
                    return Screen();
                case "wait":
                    if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) || seconds < 0)
                        return "wait SECONDS: how many seconds?";
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    return Screen();
                case "back":
                    return Run(Back);
                case "menu":
                case "toolbar":
                    {
                        var listing = _ui.Invoke(() => verb == "menu" ? PhoneScreen.ReadMenu((Application.Current?.MainPage as MasterDetailPage)?.Master)
                            : PhoneScreen.ReadToolbar(PhoneScreen.CurrentPage()));
                        if (rest.Length == 0)
                            return listing.Text;
                        var target = Find(listing, rest, true);
                        return target == null ? $"There is no {verb} item {rest}." : Run(() => Tap(target));
                    }
                case "scan":
                    return rest.Length == 0 ? "scan TEXT: what does the camera see? (\"\" for an empty code)" : Run(() => Scan(rest == "\"\"" ? "" : rest));
                case "refresh":
                    {
                        var target = rest.Length == 0 ? _screen?.Targets.FirstOrDefault(t => IsRefreshable(t.Element)) : Find(_screen, rest, false);
                        return target == null ? "There is nothing to refresh on screen." : Run(() => Refresh(target.Element));
                    }
            }

            if (verb != "tap" && verb != "type" && verb != "pick" && verb != "date" && verb != "toggle" && verb != "longpress")
                return Help;
            var chosen = parts.Length == 0 ? null : Find(_screen, parts[0], false);
            if (chosen == null)
                return parts.Length == 0 ? Help : $"There is no [{parts[0]}] on this screen.";
            switch (verb)
            {
                case "tap":
                    return Run(() => Tap(chosen));
                case "type":
                    return Run(() => Type(chosen.Element, argument));
                case "pick":
                    return Pick(chosen, argument);
                case "date":
                    if (!DateTime.TryParseExact(argument, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                        return "date N yyyy-MM-dd: which date?";
                    return Run(() => SetDate(chosen.Element, date));
                case "toggle":
                    return Run(() => Toggle(chosen));
                default:
                    return Run(() => LongPress(chosen));
            }
        }

        public void Dispose()
        {
            if (_ui == null)
                return;
            try
            {
                _ui.Invoke(() =>
                {
                    var navigation = (Application.Current?.MainPage ?? new ContentPage()).Navigation;
                    while (navigation.ModalStack.Count > 0)
                        navigation.PopModalAsync(false);
                    _bootstrapper?.Container?.Dispose();
                });
            }
            catch (Exception e)
            {
                Report(e);
            }
            _ui.Dispose();
            _ui = null;
            _http.Dispose();
            Application.Current = null;
            UserDialogs.Instance = null;
            PlatformHooks.MainThreadContext = null;
            PlatformHooks.AlertHandler = null;
            PlatformHooks.ActionSheetHandler = null;
            PlatformHooks.OpenUriHandler = null;
            NavigationLock.ReleaseLock();
            Terminal.ClearAnswers();
            // MessagingCenter is static: forget this phone's subscribers (the app's view models) so the next phone starts clean.
            (typeof(MessagingCenter).GetField("s_subscriptions", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) as System.Collections.IDictionary)?.Clear();
        }

        /// <summary>Runs <paramref name="action"/> on the UI thread, waits until the app is idle and returns the screen.</summary>
        string Run(Action action)
        {
            try
            {
                _ui.Invoke(action);
            }
            catch (Exception e)
            {
                Report(e);
            }
            return Screen();
        }

        string Show()
        {
            _screen = _ui.Invoke(() => PhoneScreen.Read(PhoneScreen.CurrentPage()));
            return _screen.Text;
        }

        /// <summary>Waits until no UI work has been queued for a while, no HTTP request is in flight and no loading dialog is open
        /// (at most 15 s, not counting time spent answering).</summary>
        void Settle()
        {
            var clock = Stopwatch.StartNew();
            while (!_ui.IsIdleFor(Quiet) || _http.IsBusy || _dialogs.IsLoading || Terminal.IsAsking)
            {
                if (Terminal.IsAsking)
                    clock.Restart();
                else if (clock.Elapsed > GiveUp)
                {
                    Terminal.Say($"[phone] still busy after {GiveUp.TotalSeconds:0} s{(_dialogs.IsLoading ? " (a loading dialog is open)" : _http.IsBusy ? " (waiting for the server)" : "")}");
                    return;
                }
                Thread.Sleep(10);
            }
        }

        /// <summary>A page that is busy or shows a running activity indicator is still working.</summary>
        static bool IsAppBusy()
        {
            var page = PhoneScreen.CurrentPage();
            return page != null && (page.IsBusy || PhoneScreen.Descendants(page).Any(e => e is ActivityIndicator a && a.IsRunning
                || e is ListView l && l.IsRefreshing || e is PullToRefreshLayout p && p.IsRefreshing));
        }

        static void Report(Exception e) => Terminal.Say($"[unhandled exception] {e}");

        static Target Find(PhoneScreen screen, string key, bool byText)
        {
            if (screen == null)
                return null;
            if (int.TryParse(key, out var number))
                return number >= 1 && number <= screen.Targets.Count ? screen.Targets[number - 1] : null;
            return byText ? Match(screen.Targets, key) : null;
        }

        /// <summary>The target whose text is <paramref name="text"/> (else the first containing it), ignoring case.</summary>
        static Target Match(IEnumerable<Target> targets, string text)
        {
            var list = targets.ToList();
            return list.FirstOrDefault(t => string.Equals(t.Text?.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase))
                ?? list.FirstOrDefault(t => t.Text?.IndexOf(text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
        }

        static void Tap(Target target)
        {
            switch (target.Element)
            {
                case Cell cell when target.List != null:
                    if (cell.IsEnabled)
                        target.List.NotifyRowTapped(cell.BindingContext);
                    else
                        Terminal.Say("[phone] that row is disabled");
                    return;
                case MenuItem item:
                    if (item.IsEnabled)
                        item.Activate();
                    else
                        Terminal.Say("[phone] that item is disabled");
                    return;
                case VisualElement visual when !visual.IsEnabled:
                    Terminal.Say("[phone] that is disabled: nothing happens");
                    return;
                // SendClicked raises only the button's Clicked event and Command, while a finger
                // on a real button also raises Pressed and then Released, so handlers of those two
                // events never run here.
                case Button button:
                    button.SendClicked();
                    return;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return;
                case InputView input:
                    input.Focus();
                    return;
                // Every TapGestureRecognizer on the view fires, whatever its NumberOfTapsRequired,
                // whereas one real tap sets off only the recognizers that need a single tap, so a
                // double-tap handler runs here on a single tap.
                case View view when PhoneScreen.IsTappable(view):
                    foreach (var gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        gesture.SendTapped(view);
                    return;
                default:
                    Terminal.Say("[phone] nothing happens");
                    return;
            }
        }

        static void Type(Element element, string text)
        {
            if (!(element is InputView input))
            {
                Terminal.Say("[phone] you cannot type there");
                return;
            }
            if (!input.IsEnabled || input.IsReadOnly)
            {
                Terminal.Say("[phone] that field does not take input");
                return;
            }
            // The whole text is set in one assignment, so TextChanged fires once with the final
            // value instead of once per key as when a person types on the keyboard; a search bar
            // then searches straight away, where on the phone the person must also press the
            // keyboard's search key.
            input.Focus();
            input.Text = text.Length > input.MaxLength ? text.Substring(0, input.MaxLength) : text;
            input.Unfocus();
            (input as SearchBar)?.OnSearchButtonPressed();
        }

        /// <summary>Picks ITEM: a row of a list, a slide of a carousel, or (tapping the control) the dialog choice or the row of the list page it opens.</summary>
        string Pick(Target target, string item)
        {
            if (item.Length == 0)
                return "pick N ITEM: which item?";
            if (target.Element is ListView list)
            {
                var row = _ui.Invoke(() => Match(PhoneScreen.Read(PhoneScreen.CurrentPage()).Targets.Where(t => t.List == list), item));
                return row == null ? $"The list has no row '{item}'." : Run(() => Tap(row));
            }
            if (target.Element is CarouselView carousel)
            {
                if (!int.TryParse(item, out var slide) || slide < 1 || slide > carousel.ItemViews.Count)
                    return $"pick N <number>: there are {carousel.ItemViews.Count} slides.";
                return Run(() => carousel.Position = slide - 1);
            }
            Terminal.Answer(item);
            Run(() => Tap(target));
            if (!Terminal.TakeBack(item))
                return Show();
            var choice = _ui.Invoke(() => Match(PhoneScreen.Read(PhoneScreen.CurrentPage()).Targets.Where(t => t.List != null && t.Element is Cell), item));
            return choice == null ? Show() + $"There is no choice '{item}'." : Run(() => Tap(choice));
        }

        static void SetDate(Element element, DateTime date)
        {
            if (!(element is DatePicker picker) || !picker.IsEnabled)
            {
                Terminal.Say("[phone] that is not a date you can change");
                return;
            }
            picker.Focus();
            picker.Date = date;
            picker.Unfocus();
        }

        static void Toggle(Target target)
        {
            if (target.Element is Switch || target.Element is AppCheckBox || target.Element is ListCheckbox)
                Tap(target);
            else
                Terminal.Say("[phone] that is not a switch or a check box");
        }

        static void LongPress(Target target)
        {
            // A long press on a row of a plain ListView does nothing here, while on Android it
            // opens the cell's ContextActions, if it has any.
            if (target.List is CustomListView list && target.Element is Cell)
                list.NotifyItemLongPressed(target.Item);
            else
                Terminal.Say("[phone] a long press does nothing there");
        }

        static bool IsRefreshable(Element element) => element is ListView list && list.IsPullToRefreshEnabled || element is PullToRefreshLayout;

        static void Refresh(Element element)
        {
            if (element is ListView list && list.IsPullToRefreshEnabled)
                list.SendRefreshing();
            else if (element is PullToRefreshLayout layout)
                layout.Refresh();
            else
                Terminal.Say("[phone] that cannot be pulled to refresh");
        }

        static void Back()
        {
            var page = PhoneScreen.CurrentPage();
            var actionMode = page == null ? null : PhoneScreen.Descendants(page).OfType<CustomListView>().FirstOrDefault(l => l.IsActionMode);
            if (actionMode != null)
                actionMode.ActionModeDismissalTriggered?.Invoke(actionMode, EventArgs.Empty);
            else if (PlatformHooks.TopPage?.SendBackButtonPressed() != true)
                Terminal.Say("[phone] back on the first page: Android would close the app (ignored)");
        }

        static void Scan(string text)
        {
            // The scan result raised below has a QR code's format and text but no raw bytes and no
            // result points, unlike a result the ZXing decoder produces from a camera image, so
            // code reading those gets null.
            var page = PhoneScreen.CurrentPage();
            var scanner = page == null ? null : PhoneScreen.Descendants(page).OfType<ZXingScannerView>().FirstOrDefault();
            if (scanner == null)
                Terminal.Say("[phone] there is no camera view on screen");
            else if (!scanner.IsScanning || !scanner.IsAnalyzing)
                Terminal.Say("[phone] the camera is not reading codes now");
            else
                scanner.RaiseScanResult(new ZXing.Result(text, null, null, ZXing.BarcodeFormat.QR_CODE));
        }
    }
}
