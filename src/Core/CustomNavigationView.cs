/*
 * Extends a Xamarin.Forms navigation page so that other code can follow the pages pushed onto it
 * and popped from it. When a Page child is added, its Appearing and Disappearing events are hooked
 * and ChildPageAdded fires. On removal the hooks are undone, ChildPageRemoved fires, and the child
 * is disposed if it is disposable and has not opted out through IAutoDisposablePage. The hooks
 * feed protected virtual methods, so subclasses can step in at any of the four points.
 */
using System;
using Xamarin.Forms;
using MivoTro.Controls;   
using MivoTro.Utility;

namespace MivoTro.Core
{
    public class CustomNavigationView : NavigationPage
    {
        #region Properties

        /// <summary>
        /// Built with a reference to this view in both constructors; the private setter keeps the
        /// same collection for the view's lifetime.
        /// </summary>
        public BarItemCollection BarRightItems { get; private set; }

        #endregion
        #region Events
        
        #region ChildPageAdded
        
        /// <summary>
        /// Each public event below keeps its subscribers in a WeakEvent source rather than a
        /// delegate field; the accessors forward to it, and the matching On... method raises it.
        /// </summary>
        private WeakEvent<ChildPageEventArgs>.Source _childPageAddedEvent = new WeakEvent<ChildPageEventArgs>.Source();
        public event EventHandler<ChildPageEventArgs> ChildPageAdded
        {
            add { _childPageAddedEvent.Add(value); }
            remove { _childPageAddedEvent.Remove(value); }
        }

        #endregion

        #region ChildPageRemoved
        
        private WeakEvent<ChildPageEventArgs>.Source _childPageRemovedEvent = new WeakEvent<ChildPageEventArgs>.Source();
        public event EventHandler<ChildPageEventArgs> ChildPageRemoved
        {
            add { _childPageRemovedEvent.Add(value); }
            remove { _childPageRemovedEvent.Remove(value); }
        }

        #endregion

        #region ChildPageAppearing

        private WeakEvent<ChildPageEventArgs>.Source _childPageAppearingEvent = new WeakEvent<ChildPageEventArgs>.Source();
        public event EventHandler<ChildPageEventArgs> ChildPageAppearing
        {
            add { _childPageAppearingEvent.Add(value); }
            remove { _childPageAppearingEvent.Remove(value); }
        }

        #endregion

        #region ChildPageDisappearing

        private WeakEvent<ChildPageEventArgs>.Source _childPageDisappearingEvent = new WeakEvent<ChildPageEventArgs>.Source();
        public event EventHandler<ChildPageEventArgs> ChildPageDisappearing
        {
            add { _childPageDisappearingEvent.Add(value); }
            remove { _childPageDisappearingEvent.Remove(value); }
        }

        #endregion
        #endregion

        #region Constructors

        public CustomNavigationView()
            : base()
        {
            BarRightItems = new BarItemCollection(this);
        }

        public CustomNavigationView(Page root)
            : base(root)
        {
            BarRightItems = new BarItemCollection(this);
        }

        #endregion

        #region Protected methods

        protected override void OnChildAdded(Element child)
        {
            // Base handling runs first, so the page is already a child when ChildPageAdded
            // subscribers see it; non-Page elements get only the base handling.
            base.OnChildAdded(child);

            var page = child as Page;
            if (page != null)
            {
                OnChildPageAdded(page);
            }
        }

        protected override void OnChildRemoved(Element child)
        {
            base.OnChildRemoved(child);

            var page = child as Page;
            if (page != null)
            {
                OnChildPageRemoved(page);
            }

            // Disposal comes after ChildPageRemoved has fired, so removal subscribers still get an
            // undisposed page. Any IDisposable child, Page or not, is disposed unless it
            // implements IAutoDisposablePage with IsAutoDispose false.
            var disposable = child as IDisposable;
            if (disposable != null)
            {
                var autoDisposable = disposable as IAutoDisposablePage;
                if (autoDisposable == null || autoDisposable.IsAutoDispose)
                {
                    disposable.Dispose();
                }
            }
        }

        #region OnChildPageAdded

        protected virtual void OnChildPageAdded(Page page)
        {
            // Undone in OnChildPageRemoved; an override that skips this base call leaves Appearing
            // and Disappearing unforwarded for that page.
            page.Appearing += ChildPage_Appearing;
            page.Disappearing += ChildPage_Disappearing;

            _childPageAddedEvent.RaiseEvent(this, new ChildPageEventArgs(page));
        }

        #endregion

        #region OnChildPageRemoved

        protected virtual void OnChildPageRemoved(Page page)
        {
            page.Appearing -= ChildPage_Appearing;
            page.Disappearing -= ChildPage_Disappearing;

            _childPageRemovedEvent.RaiseEvent(this, new ChildPageEventArgs(page));
        }

        #endregion

        #region OnChildPageAppearing

        protected virtual void OnChildPageAppearing(Page page)
        {
            _childPageAppearingEvent.RaiseEvent(this, new ChildPageEventArgs(page));
        }

        #endregion

        #region OnChildPageDisappearing

        protected virtual void OnChildPageDisappearing(Page page)
        {
            _childPageDisappearingEvent.RaiseEvent(this, new ChildPageEventArgs(page));
        }

        #endregion
        #endregion

        #region Event handlers

        #region ChildPage_Appearing
        
        /// <summary>
        /// The cast holds because this handler is attached only to Page instances in
        /// OnChildPageAdded.
        /// </summary>
        private void ChildPage_Appearing(object sender, EventArgs e)
        {
            OnChildPageAppearing((Page)sender);
        }

        #endregion

        #region ChildPage_Disappearing
        
        private void ChildPage_Disappearing(object sender, EventArgs e)
        {
            OnChildPageDisappearing((Page)sender);
        }

        #endregion
        #endregion
    }

    /// <summary>
    /// Carries the child page for all four events; the page is set once in the constructor and only
    /// read afterwards.
    /// </summary>
    public class ChildPageEventArgs : EventArgs
    {
        private Page _page;
        public Page Page { get { return _page; } }

        public ChildPageEventArgs(Page page)
        {
            _page = page;
        }
    }
}
