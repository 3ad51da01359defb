// Stand-in for Xamarin.Forms 4.8 (not served by any registry here): only the members MivoTro uses.
// Pages, navigation (NavigationPage stack, one shared modal stack), menu/toolbar items, platform configuration.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public interface IConfigPlatform
    {
    }

    public interface IConfigElement<out T> where T : Element
    {
        T Element { get; }
    }

    public interface IPlatformElementConfiguration<out TPlatform, out TElement> : IConfigElement<TElement>
        where TPlatform : IConfigPlatform where TElement : Element
    {
    }

    internal sealed class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement>
        where TPlatform : IConfigPlatform where TElement : Element
    {
        public PlatformElementConfiguration(TElement element)
        {
            Element = element;
        }

        public TElement Element { get; }
    }

    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        IReadOnlyList<Page> NavigationStack { get; }
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        void RemovePage(Page page);
    }

    /// <summary>Navigation of any element: the nearest NavigationPage up the tree, else the global (modal-only) navigation.</summary>
    internal sealed class NavigationProxy : INavigation
    {
        static readonly List<Page> s_modalStack = new List<Page>();
        readonly Element _owner;

        public NavigationProxy(Element owner)
        {
            _owner = owner;
        }

        public IReadOnlyList<Page> ModalStack => s_modalStack.ToList();
        public IReadOnlyList<Page> NavigationStack => Host?.Stack ?? new List<Page>();

        NavigationPage Host
        {
            get
            {
                for (var element = _owner; element != null; element = element.Parent)
                {
                    if (element is NavigationPage navigationPage)
                        return navigationPage;
                }
                return null;
            }
        }

        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated) => Require(nameof(PopAsync)).PopAsync(animated);
        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) => Require(nameof(PushAsync)).PushAsync(page, animated);
        public void RemovePage(Page page) => Require(nameof(RemovePage)).RemovePage(page);
        public Task<Page> PopModalAsync() => PopModalAsync(true);
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        /// <summary>
        /// The animated flag is ignored and the returned task is already complete, unlike
        /// Xamarin.Forms, whose modal push finishes only when the platform has presented the page.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            var previous = TopPage;
            previous?.SendDisappearing();
            s_modalStack.Add(page);
            page.Parent = Application.Current;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync(bool animated)
        {
            if (s_modalStack.Count == 0)
                throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var page = s_modalStack[s_modalStack.Count - 1];
            page.SendDisappearing();
            s_modalStack.RemoveAt(s_modalStack.Count - 1);
            page.Parent = null;
            TopPage?.SendAppearing();
            return Task.FromResult(page);
        }

        /// <summary>The page on screen at the root level: the top modal page, else the application's MainPage.</summary>
        internal static Page TopPage => s_modalStack.LastOrDefault() ?? Application.Current?.MainPage;

        NavigationPage Require(string operation)
        {
            return Host ?? throw new InvalidOperationException($"{operation} is not supported globally on Android, please use a NavigationPage.");
        }
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        /// <summary>
        /// No property-changed callback is given, so setting IsBusy only stores the flag, whereas
        /// in Xamarin.Forms a change on a shown page sends a busy signal through MessagingCenter so
        /// the platform can show an activity indicator.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);

        readonly ObservableCollection<ToolbarItem> _toolbarItems = new ObservableCollection<ToolbarItem>();
        bool _hasAppeared;

        public Page()
        {
            _toolbarItems.CollectionChanged += (sender, e) =>
            {
                foreach (var item in (e.OldItems?.OfType<Element>()).EmptyIfNull())
                    RemoveLogicalChild(item);
                foreach (var item in (e.NewItems?.OfType<Element>()).EmptyIfNull())
                    AddLogicalChild(item);
            };
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public IList<ToolbarItem> ToolbarItems => _toolbarItems;

        /// <summary>Stand-in: true between SendAppearing and SendDisappearing.</summary>
        public bool HasAppeared => _hasAppeared;

        public event EventHandler Appearing;

        public event EventHandler Disappearing;

        internal override IEnumerable<Element> LogicalChildrenInternal => base.LogicalChildrenInternal.Concat(_toolbarItems);

        /// <summary>Child pages shown together with this one (NavigationPage: current page; MasterDetailPage: master and detail).</summary>
        internal virtual IEnumerable<Page> VisibleChildPages => Enumerable.Empty<Page>();

        public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            if (string.IsNullOrEmpty(cancel))
                throw new ArgumentNullException(nameof(cancel));
            // In Xamarin.Forms the alert request goes out through MessagingCenter and the task
            // completes when the user picks a button; here the outcome rests wholly on
            // AlertHandler.
            return PlatformHooks.AlertHandler?.Invoke(this, title, message, accept, cancel) ?? Task.FromResult(false);
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            return PlatformHooks.ActionSheetHandler?.Invoke(this, title, cancel, destruction, buttons) ?? Task.FromResult<string>(null);
        }

        public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform => new PlatformElementConfiguration<T, Page>(this);

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        /// <summary>
        /// Xamarin.Forms also sends the busy signal here when IsBusy is true; this stub only runs
        /// OnAppearing, the Appearing event and the visible child pages.
        /// </summary>
        public void SendAppearing()
        {
            if (_hasAppeared)
                return;
            _hasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            foreach (var child in VisibleChildPages.ToArray())
                child?.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!_hasAppeared)
                return;
            _hasAppeared = false;
            foreach (var child in VisibleChildPages.ToArray())
                child?.SendDisappearing();
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        protected virtual bool OnBackButtonPressed()
        {
            if (!(Parent is Application application) || this == application.MainPage)
                return false;
            if (Navigation.ModalStack.LastOrDefault() != this)
                return false;
            Navigation.PopModalAsync();
            return true;
        }
    }

    public class TemplatedPage : Page
    {
    }

    public class ContentPage : TemplatedPage
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => ((ContentPage)b).ReplaceLogicalChild(o, n));

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        internal override IEnumerable<Element> LogicalChildrenInternal
        {
            get { return Content == null ? base.LogicalChildrenInternal : base.LogicalChildrenInternal.Concat(new Element[] { Content }); }
        }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(Page), true);
        /// <summary>Stand-in addition (not in XF): the icon MivoTro's SessionView asks for.</summary>
        public static readonly BindableProperty MenuIconProperty = BindableProperty.CreateAttached("MenuIcon", typeof(ImageSource), typeof(Page), null);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);

        readonly List<Page> _stack = new List<Page>();

        public NavigationPage()
        {
        }

        public NavigationPage(Page root)
        {
            PushPage(root);
        }

        public Color BarBackgroundColor
        {
            get => (Color)GetValue(BarBackgroundColorProperty);
            set => SetValue(BarBackgroundColorProperty, value);
        }

        public Color BarTextColor
        {
            get => (Color)GetValue(BarTextColorProperty);
            set => SetValue(BarTextColorProperty, value);
        }

        public Page CurrentPage => _stack.LastOrDefault();

        public Page RootPage => _stack.FirstOrDefault();

        internal IReadOnlyList<Page> Stack => _stack.ToList();

        internal override IEnumerable<Page> VisibleChildPages => CurrentPage == null ? Enumerable.Empty<Page>() : new[] { CurrentPage };

        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static void SetMenuIcon(BindableObject page, ImageSource value) => page.SetValue(MenuIconProperty, value);

        /// <summary>
        /// The animated flag is ignored here and the returned task is already complete, while
        /// Xamarin.Forms animates the push when asked and completes the task only after the
        /// platform has shown the page.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (_stack.Contains(page))
                return Task.CompletedTask;
            PushPage(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            if (_stack.Count <= 1)
                return Task.FromResult<Page>(null);
            var page = CurrentPage;
            if (HasAppeared)
                page.SendDisappearing();
            RemoveFromStack(page);
            OnPropertyChanged(nameof(CurrentPage));
            if (HasAppeared)
                CurrentPage.SendAppearing();
            return Task.FromResult(page);
        }

        public Task PopToRootAsync(bool animated)
        {
            if (_stack.Count <= 1)
                return Task.CompletedTask;
            if (HasAppeared)
                CurrentPage.SendDisappearing();
            foreach (var page in _stack.Skip(1).Reverse().ToArray())
                RemoveFromStack(page);
            OnPropertyChanged(nameof(CurrentPage));
            if (HasAppeared)
                RootPage.SendAppearing();
            return Task.CompletedTask;
        }

        internal void RemovePage(Page page)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (page == CurrentPage && page == RootPage)
                throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
            if (page == CurrentPage)
            {
                PopAsync();
                return;
            }
            if (!_stack.Contains(page))
                throw new ArgumentException("Page to remove must be contained on this Navigation Page");
            RemoveFromStack(page);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed())
                return true;
            if (_stack.Count > 1)
            {
                PopAsync();
                return true;
            }
            return base.OnBackButtonPressed();
        }

        void PushPage(Page page)
        {
            if (HasAppeared)
                CurrentPage?.SendDisappearing();
            _stack.Add(page);
            OnChildAdded(page);
            OnPropertyChanged(nameof(CurrentPage));
            if (HasAppeared)
                page.SendAppearing();
        }

        void RemoveFromStack(Page page)
        {
            _stack.Remove(page);
            OnChildRemoved(page);
        }
    }

    public class MasterDetailPage : Page
    {
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(MasterDetailPage), false);
        public static readonly BindableProperty MasterBehaviorProperty = BindableProperty.Create(nameof(MasterBehavior), typeof(MasterBehavior), typeof(MasterDetailPage), MasterBehavior.Default);

        Page _master;
        Page _detail;

        public Page Master
        {
            get => _master;
            set => SetChildPage(ref _master, value, "Master");
        }

        public Page Detail
        {
            get => _detail;
            set => SetChildPage(ref _detail, value, "Detail");
        }

        public bool IsPresented
        {
            get => (bool)GetValue(IsPresentedProperty);
            set => SetValue(IsPresentedProperty, value);
        }

        public MasterBehavior MasterBehavior
        {
            get => (MasterBehavior)GetValue(MasterBehaviorProperty);
            set => SetValue(MasterBehaviorProperty, value);
        }

        internal override IEnumerable<Page> VisibleChildPages => new[] { _master, _detail }.Where(p => p != null);

        protected override bool OnBackButtonPressed()
        {
            if (IsPresented)
            {
                if (Master != null && Master.SendBackButtonPressed())
                    return true;
                IsPresented = false;
                return true;
            }
            if (Detail != null && Detail.SendBackButtonPressed())
                return true;
            return base.OnBackButtonPressed();
        }

        void SetChildPage(ref Page field, Page value, string name)
        {
            if (value == null)
                throw new ArgumentNullException("value", $"{name} cannot be set to null.");
            if (value.Parent != null && value.Parent != this)
                throw new InvalidOperationException($"{name} must not already have a parent.");
            if (field == value)
                return;
            var old = field;
            if (old != null)
            {
                if (HasAppeared)
                    old.SendDisappearing();
                OnChildRemoved(old);
            }
            field = value;
            OnChildAdded(value);
            OnPropertyChanged(name);
            if (HasAppeared)
                value.SendAppearing();
        }
    }

    public abstract class BaseMenuItem : Element
    {
    }

    public class MenuItem : BaseMenuItem
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(MenuItem), true);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        public event EventHandler Clicked;

        /// <summary>Stand-in for a user tap: raises Clicked.</summary>
        public void Activate() => OnClicked();

        protected virtual void OnClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class ToolbarItem : MenuItem
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class iOS : IConfigPlatform
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    using FormsElement = Xamarin.Forms.Page;

    public static class Page
    {
        /// <summary>
        /// No property-changed callback is given, so setting it only records the flag, while in
        /// Xamarin.Forms the iOS renderer reads it to keep the page's content inside the safe area.
        /// </summary>
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.Create("UseSafeArea", typeof(bool), typeof(Page), false);

        public static void SetUseSafeArea(BindableObject element, bool value) => element.SetValue(UseSafeAreaProperty, value);

        public static IPlatformElementConfiguration<iOS, FormsElement> SetUseSafeArea(this IPlatformElementConfiguration<iOS, FormsElement> config, bool value)
        {
            SetUseSafeArea(config.Element, value);
            return config;
        }
    }
}
