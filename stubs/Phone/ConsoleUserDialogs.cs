// Stand-in for the phone's dialogs (Acr.UserDialogs' platform part, and Xamarin.Forms' DisplayAlert/DisplayActionSheet):
// each dialog is printed and the person answers on the next line of input.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace MivoTro.Phone
{
    public class ConsoleUserDialogs : IUserDialogs
    {
        int _openProgressDialogs;

        /// <summary>True while a loading/progress dialog is on screen.</summary>
        public bool IsLoading => Volatile.Read(ref _openProgressDialogs) > 0;

        /// <summary>
        /// onCancel, cancelText and maskType are ignored here, so the dialog offers no cancel,
        /// unlike the library's.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            return new ProgressDialog(this, title ?? "Loading", show);
        }

        public IProgressDialog Progress(ProgressDialogConfig config)
        {
            return new ProgressDialog(this, config.Title ?? "Loading", config.AutoShow);
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            Alert(title, message, okText ?? "OK");
            return Task.CompletedTask;
        }

        public Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
        {
            // An empty line means cancel, so an OK answer can never carry empty text, which the
            // library allows.
            var text = Terminal.Ask($"[prompt] {Heading(config.Title, config.Message)} (type the text for {config.OkText}; empty line = {config.CancelText}):");
            return Task.FromResult(string.IsNullOrEmpty(text) ? new PromptResult(false, "") : new PromptResult(true, text));
        }

        public Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null)
        {
            var selected = config.SelectedDate ?? DateTime.Today;
            while (true)
            {
                var text = Terminal.Ask($"[date] {config.Title} (now {selected:yyyy-MM-dd}; answer yyyy-MM-dd for {config.OkText}; empty line = {config.CancelText}):")?.Trim();
                if (string.IsNullOrEmpty(text))
                    return Task.FromResult(new DatePromptResult(false, selected));
                if (DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                {
                    if (config.MinimumDate == null || date >= config.MinimumDate.Value.Date)
                        return Task.FromResult(new DatePromptResult(true, date));
                    Terminal.Say($"The date may not be before {config.MinimumDate:yyyy-MM-dd}.");
                }
                else
                {
                    Terminal.Say("Please answer with a date like 2024-03-31.");
                }
            }
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            return Task.FromResult(ActionSheet(title, cancel, destructive, buttons));
        }

        /// <summary>Xamarin.Forms' DisplayAlert: one button when <paramref name="accept"/> is null.</summary>
        public static Task<bool> DisplayAlert(Page page, string title, string message, string accept, string cancel)
        {
            // No check is made on cancel here, unlike Xamarin.Forms, which throws
            // ArgumentNullException when cancel is null or empty.
            if (accept == null)
            {
                Alert(title, message, cancel);
                return Task.FromResult(false);
            }
            var answer = Terminal.Ask($"[confirm] {Heading(title, message)} 1) {accept} 2) {cancel} (answer the number or the text; empty line = {cancel}):")?.Trim();
            bool accepted = answer == "1" || string.Equals(answer, accept, StringComparison.OrdinalIgnoreCase)
                || string.Equals(answer, "y", StringComparison.OrdinalIgnoreCase) || string.Equals(answer, "yes", StringComparison.OrdinalIgnoreCase);
            return Task.FromResult(accepted);
        }

        /// <summary>Xamarin.Forms' DisplayActionSheet.</summary>
        public static Task<string> DisplayActionSheet(Page page, string title, string cancel, string destruction, string[] buttons)
        {
            return Task.FromResult(ActionSheet(title, cancel, destruction, buttons));
        }

        static void Alert(string title, string message, string okText)
        {
            Terminal.Ask($"[alert] {Heading(title, message)} [{okText}] (press Enter):");
        }

        /// <summary>Lists the buttons (numbered) and reads the number or the text of one; an empty line is Cancel.</summary>
        static string ActionSheet(string title, string cancel, string destructive, string[] buttons)
        {
            var choices = new[] { destructive }.Concat(buttons ?? new string[0]).Where(b => b != null).ToList();
            var lines = choices.Select((b, i) => $"  {i + 1}) {b}");
            Terminal.Say($"[choose] {title}" + Environment.NewLine + string.Join(Environment.NewLine, lines));
            while (true)
            {
                var answer = Terminal.Ask($"(answer the number or the text; empty line = {cancel ?? "Cancel"}):")?.Trim();
                if (string.IsNullOrEmpty(answer) || string.Equals(answer, cancel, StringComparison.OrdinalIgnoreCase))
                    return cancel;
                if (int.TryParse(answer, out var number) && number >= 1 && number <= choices.Count)
                    return choices[number - 1];
                var match = choices.FirstOrDefault(c => string.Equals(c, answer, StringComparison.OrdinalIgnoreCase));
                if (match != null)
                    return match;
                Terminal.Say($"There is no choice '{answer}'.");
            }
        }

        static string Heading(string title, string message)
        {
            return string.IsNullOrEmpty(title) ? message : string.IsNullOrEmpty(message) ? title : $"{title}: {message}";
        }

        sealed class ProgressDialog : IProgressDialog
        {
            readonly ConsoleUserDialogs _owner;
            readonly string _title;
            bool _shown, _open;

            public ProgressDialog(ConsoleUserDialogs owner, string title, bool show)
            {
                _owner = owner;
                _title = title;
                if (show)
                    Show();
            }

            public void Show()
            {
                if (_open)
                    return;
                _open = true;
                Interlocked.Increment(ref _owner._openProgressDialogs);
                if (!_shown)
                    Terminal.Say($"[loading] {_title}");
                _shown = true;
            }

            public void Dispose()
            {
                if (!_open)
                    return;
                _open = false;
                Interlocked.Decrement(ref _owner._openProgressDialogs);
            }
        }
    }
}
