// Stand-in for Acr.UserDialogs 7.x (not served by any registry here): only the members MivoTro uses.
// The dialogs themselves belong to the platform: the host (the phone program) sets UserDialogs.Instance.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        /// <summary>
        /// This stays null until the host sets it, so a call made before that throws
        /// NullReferenceException here. The library's getter instead throws its own exception
        /// asking for UserDialogs.Init.
        /// </summary>
        public static IUserDialogs Instance { get; set; }
    }

    public interface IUserDialogs
    {
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        IProgressDialog Progress(ProgressDialogConfig config);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null);
        Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
    }

    public interface IProgressDialog : IDisposable
    {
        void Show();
    }

    public enum MaskType
    {
        None,
        Clear,
        Black,
        Gradient
    }

    public enum InputType
    {
        Default,
        Password
    }

    public class ProgressDialogConfig
    {
        public string Title { get; set; }
        public string CancelText { get; set; }
        public Action OnCancel { get; set; }
        public bool IsDeterministic { get; set; }
        public bool AutoShow { get; set; } = true;
        public MaskType MaskType { get; set; }

        public ProgressDialogConfig SetTitle(string title) { Title = title; return this; }
        public ProgressDialogConfig SetIsDeterministic(bool isDeterministic) { IsDeterministic = isDeterministic; return this; }
        public ProgressDialogConfig SetAutoShow(bool autoShow) { AutoShow = autoShow; return this; }

        public ProgressDialogConfig SetCancel(string cancelText = null, Action onCancel = null)
        {
            if (cancelText != null)
                CancelText = cancelText;
            OnCancel = onCancel;
            return this;
        }
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";
        public InputType InputType { get; set; }
    }

    public class DatePromptConfig
    {
        public string Title { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";
        public bool IsCancellable { get; set; } = true;
        public DateTime? MinimumDate { get; set; }
        public DateTime? SelectedDate { get; set; }
    }

    public abstract class AbstractStandardDialogResult<T>
    {
        protected AbstractStandardDialogResult(bool ok, T value)
        {
            Ok = ok;
            Value = value;
        }

        public bool Ok { get; }
        public T Value { get; }
    }

    public class PromptResult : AbstractStandardDialogResult<string>
    {
        public PromptResult(bool ok, string text) : base(ok, text) { }

        public string Text => Value;
    }

    public class DatePromptResult : AbstractStandardDialogResult<DateTime>
    {
        public DatePromptResult(bool ok, DateTime selectedDate) : base(ok, selectedDate) { }
    }
}
