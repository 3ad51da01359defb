// Stand-in for Xamarin.Forms 4.8 (not served by any registry here): only the members MivoTro uses.
// Commands, MessagingCenter, Device, and the hooks a host uses in place of a platform.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class Command : ICommand
    {
        readonly Action<object> _execute;

        public Command(Action<object> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public Command(Action execute) : this(execute == null ? (Action<object>)null : o => execute())
        {
        }

        /// <summary>Never raised: a Command here can always execute.</summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }

    public static class MessagingCenter
    {
        sealed class Subscription
        {
            public object Source;
            public Action<object> Callback;
        }

        static readonly Dictionary<(string, Type), List<Subscription>> s_subscriptions = new Dictionary<(string, Type), List<Subscription>>();

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            if (sender == null)
                throw new ArgumentNullException(nameof(sender));
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            Subscription[] targets;
            lock (s_subscriptions)
            {
                if (!s_subscriptions.TryGetValue((message, typeof(TSender)), out var list))
                    return;
                targets = list.ToArray();
            }
            foreach (var subscription in targets)
            {
                if (subscription.Source == null || ReferenceEquals(subscription.Source, sender))
                    subscription.Callback(sender);
            }
        }

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            lock (s_subscriptions)
            {
                var key = (message, typeof(TSender));
                if (!s_subscriptions.TryGetValue(key, out var list))
                    s_subscriptions[key] = list = new List<Subscription>();
                list.Add(new Subscription { Source = source, Callback = s => callback((TSender)s) });
            }
        }
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        /// <summary>Stand-in: settable by the host (XF sets it from the platform); defaults to Android.</summary>
        public static string RuntimePlatform { get; set; } = Android;

        public static TargetIdiom Idiom { get; set; } = TargetIdiom.Phone;

        /// <summary>Runs <paramref name="action"/> through PlatformHooks.BeginInvokeOnMainThreadHandler, else posts it to
        /// the SynchronizationContext captured when the Application was created, else runs it at once.</summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            var handler = Internals.PlatformHooks.BeginInvokeOnMainThreadHandler;
            var context = Internals.PlatformHooks.MainThreadContext;
            if (handler != null)
                handler(action);
            else if (context != null)
                context.Post(_ => action(), null);
            else
                action();
        }

        public static void OpenUri(Uri uri) => Internals.PlatformHooks.OpenUriHandler?.Invoke(uri);
    }
}

namespace Xamarin.Forms.Internals
{
    /// <summary>Stand-in only (not an XF API): hooks through which a host plays the platform's part.</summary>
    public static class PlatformHooks
    {
        /// <summary>Page.DisplayAlert(page, title, message, accept, cancel): true when accept was chosen. Default: completed with false.</summary>
        public static Func<Page, string, string, string, string, Task<bool>> AlertHandler { get; set; }

        /// <summary>Page.DisplayActionSheet(page, title, cancel, destruction, buttons): the chosen button text. Default: completed with null.</summary>
        public static Func<Page, string, string, string, string[], Task<string>> ActionSheetHandler { get; set; }

        /// <summary>Device.OpenUri. Default: ignored.</summary>
        public static Action<Uri> OpenUriHandler { get; set; }

        /// <summary>Device.BeginInvokeOnMainThread, when set; wins over <see cref="MainThreadContext"/>.</summary>
        public static Action<Action> BeginInvokeOnMainThreadHandler { get; set; }

        /// <summary>The UI thread's context; captured by the first Application constructor if null.</summary>
        public static SynchronizationContext MainThreadContext { get; set; }

        /// <summary>The page shown at the root: the top modal page, else Application.Current.MainPage.</summary>
        public static Page TopPage => NavigationProxy.TopPage;
    }
}
