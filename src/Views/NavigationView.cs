/*
 * Navigation container that colours the bar and asks for confirmation before a back press on the
 * root page is passed on. The first unhandled press shows a two-second "Tap again to exit" toast
 * and is swallowed. A later press, once a short guard interval has passed, closes the toast and
 * returns false so the platform handles it. The back handler, the toast's close callback and the
 * parent-change hook all share the toast handle and the guard time, and they clear them so the
 * cycle can start again.
 */
namespace MivoTro.Views
{
    using Autofac;
    using Interfaces;
    using MivoTro.Controls.ApolloStyle;
    using MivoTro.Core;
    using System;
    using Xamarin.Forms;

    public class NavigationView : CustomNavigationView
    {
        private IComponentContext _componentContext;
        /// <summary>
        /// Null means no toast is showing; the field is volatile because the toast's close callback
        /// also writes it.
        /// </summary>
        private volatile IToastHandler _exitToast;
        private DateTime _minToastWaitTime = DateTime.MinValue;

        public NavigationView(IComponentContext componentContext, Page root) : base(root)
        {
            _componentContext = componentContext;
            Initialize();
        }

        private void Initialize()
        {
            BarBackgroundColor = ApolloColors.PrimaryBrightGreen;
            BarTextColor = Color.White;
        }

        /// <summary>
        /// Example: the first press at time t shows the toast and sets the guard to t+300 ms. A
        /// press at t+100 ms is swallowed. A press at t+500 ms closes the toast and returns false.
        /// If two seconds pass first, the close callback clears the handle, and the next press
        /// starts over.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            var handled = base.OnBackButtonPressed();

            // The base class has handled the press, for example by popping a page, so any pending
            // exit prompt no longer applies.
            if (handled)
            {
                DismissExitTost();
                return true;
            }

            if (_exitToast == null)
            {
                IPlatformService platformService;
                // Without a platform service no prompt can be shown, so the press is passed on
                // unhandled.
                if (!_componentContext.TryResolve(out platformService)) return false;
                _minToastWaitTime = DateTime.Now.AddMilliseconds(300);
                _exitToast = platformService.ShowToast("Tap again to exit", TimeSpan.FromSeconds(2),
                    handler => { _exitToast = null; });
                return true;
            }

            if (DateTime.Now < _minToastWaitTime) return true;
            DismissExitTost();
            return false;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // When the view is detached from its parent, the toast is closed so it does not
            // outlive the navigation.
            if (Parent == null && _exitToast != null)
            {
                DismissExitTost();
            }
        }

        private void DismissExitTost()
        {
            // Resetting the guard means the next toast starts with a fresh interval.
            _minToastWaitTime = DateTime.MinValue;
            if (_exitToast != null)
            {
                _exitToast.Dismiss();
                _exitToast = null;
            }
        }

        class ExitToast
        {
            IToastHandler _toast;
            DateTime _minWaitTime;

            public ExitToast(IComponentContext componentContext)
            {
                var platformService = componentContext.Resolve<IPlatformService>();
                if (platformService != null)
                {
                    _toast = platformService.ShowToast("Tap again to exit", TimeSpan.FromSeconds(2), handler => { _toast = null; });
                    _minWaitTime = DateTime.Now.AddMilliseconds(350);
                }
            }

            public void Dismiss()
            {
                _toast.Dismiss();
            }
        }
    }
}
