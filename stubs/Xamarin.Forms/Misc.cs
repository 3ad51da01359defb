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
        readonly Func<object, bool> _canExecute;

        public Command(Action<object> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public Command(Action execute) : this(execute == null ? (Action<object>)null : o => execute())
        {
        }

        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute)
        {
            _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
        }

        public Command(Action execute, Func<bool> canExecute)
            : this(execute == null ? (Action<object>)null : o => execute(), canExecute == null ? (Func<object, bool>)null : o => canExecute())
        {
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);

        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => execute((T)o))
        {
        }

        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute((T)o), o => canExecute((T)o))
        {
        }
    }

    public static class MessagingCenter
    {
        sealed class Subscription
        {
            public object Subscriber;
            public object Source;
            public Action<object, object> Callback;
        }

        static readonly Dictionary<(string, Type, Type), List<Subscription>> s_subscriptions = new Dictionary<(string, Type, Type), List<Subscription>>();

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
        {
            if (sender == null)
                throw new ArgumentNullException(nameof(sender));
            InnerSend(message, typeof(TSender), typeof(TArgs), sender, args);
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            if (sender == null)
                throw new ArgumentNullException(nameof(sender));
            InnerSend(message, typeof(TSender), null, sender, null);
        }

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
        {
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));
            InnerSubscribe(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));
        }

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));
            InnerSubscribe(subscriber, message, typeof(TSender), null, source, (s, a) => callback((TSender)s));
        }

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
        {
            InnerUnsubscribe(message, typeof(TSender), typeof(TArgs), subscriber);
        }

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        {
            InnerUnsubscribe(message, typeof(TSender), null, subscriber);
        }

        static void InnerSend(string message, Type senderType, Type argType, object sender, object args)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            Subscription[] targets;
            lock (s_subscriptions)
            {
                if (!s_subscriptions.TryGetValue((message, senderType, argType), out var list))
                    return;
                targets = list.ToArray();
            }
            foreach (var subscription in targets)
            {
                if (subscription.Source == null || ReferenceEquals(subscription.Source, sender))
                    subscription.Callback(sender, args);
            }
        }

        static void InnerSubscribe(object subscriber, string message, Type senderType, Type argType, object source, Action<object, object> callback)
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            lock (s_subscriptions)
            {
                var key = (message, senderType, argType);
                if (!s_subscriptions.TryGetValue(key, out var list))
                    s_subscriptions[key] = list = new List<Subscription>();
                list.Add(new Subscription { Subscriber = subscriber, Source = source, Callback = callback });
            }
        }

        static void InnerUnsubscribe(string message, Type senderType, Type argType, object subscriber)
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            lock (s_subscriptions)
            {
                if (s_subscriptions.TryGetValue((message, senderType, argType), out var list))
                    list.RemoveAll(s => ReferenceEquals(s.Subscriber, subscriber));
            }
        }
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";

        /// <summary>Stand-in: settable by the host (XF sets it from the platform); defaults to Android.</summary>
        public static string RuntimePlatform { get; set; } = Android;

        public static TargetIdiom Idiom { get; set; } = TargetIdiom.Phone;

        public static bool IsInvokeRequired
        {
            get
            {
                var context = Internals.PlatformHooks.MainThreadContext;
                return context != null && SynchronizationContext.Current != context;
            }
        }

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
