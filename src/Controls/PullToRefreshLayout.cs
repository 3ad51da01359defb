using System.Windows.Input;
using Xamarin.Forms;

namespace MivoTro.Controls
{
    /// <summary>
    /// Wraps its content so that pulling it down runs RefreshCommand.
    /// </summary>
    public class PullToRefreshLayout : ContentView
    {
        public static readonly BindableProperty IsPullToRefreshEnabledProperty =
            BindableProperty.Create("IsPullToRefreshEnabled", typeof(bool), typeof(PullToRefreshLayout), true);

        public static readonly BindableProperty IsRefreshingProperty =
            BindableProperty.Create("IsRefreshing", typeof(bool), typeof(PullToRefreshLayout), false, BindingMode.TwoWay);

        public static readonly BindableProperty RefreshCommandProperty =
            BindableProperty.Create("RefreshCommand", typeof(ICommand), typeof(PullToRefreshLayout), null);

        // Gets or sets a value indicating whether the user may pull to refresh.
        public bool IsPullToRefreshEnabled
        {
            get { return (bool)GetValue(IsPullToRefreshEnabledProperty); }
            set { SetValue(IsPullToRefreshEnabledProperty, value); }
        }

        // Gets or sets a value indicating whether a refresh is running.
        public bool IsRefreshing
        {
            get { return (bool)GetValue(IsRefreshingProperty); }
            set { SetValue(IsRefreshingProperty, value); }
        }

        // Gets or sets the command run when the user pulls to refresh.
        public ICommand RefreshCommand
        {
            get { return (ICommand)GetValue(RefreshCommandProperty); }
            set { SetValue(RefreshCommandProperty, value); }
        }

        // Does what a pull-down gesture does: starts refreshing and runs RefreshCommand.
        public void Refresh()
        {
            // A refresh already running is not started again; IsRefreshing has to be set back to
            // false, through its two-way binding or directly, before the next pull can run.
            if (!IsPullToRefreshEnabled || IsRefreshing)
            {
                return;
            }

            var command = RefreshCommand;
            // IsRefreshing is set only when the command will run, and before it runs, so a command
            // that finishes at once can clear it.
            if (command != null && command.CanExecute(null))
            {
                IsRefreshing = true;
                command.Execute(null);
            }
        }
    }
}
