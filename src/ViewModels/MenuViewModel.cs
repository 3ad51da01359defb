/*
 * Builds and maintains the app's side menu. The constructor registers one MenuInfo per
 * MenuTypeEnum, pairing a MenuItem with a visibility delegate and a navigation handler.
 * RefreshMenu rebuilds the bound MenuItems collection from those registrations, filtered by the
 * logged-in state and by each item's own visibility delegate, and records which visible view model
 * types are pushed onto the navigation stack. Login and logout messages flip _loggedIn and trigger
 * a refresh on the main thread, while session changes and payslip access-right syncs refresh
 * directly. ActivateAsync looks up a menu type and runs its handler, which navigates by set, push
 * or swap.
 */
namespace MivoTro.ViewModels
{

    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using Enums;
    using Utility;
    using Xamarin.Forms;
    using Dto;
    using System;
    using System.Collections.Generic;
	using ViewFactory;
    using Interfaces;
    using Plugin.Permissions;
    using Plugin.Permissions.Abstractions;
    using MenuItem = MivoTro.Dto.MenuItem;

    public class MenuViewModel : BaseViewModel, IViewModel
    {
        #region property

        /// <summary>
        /// Names passed to SetProperty by ShowLoggedInUser and UserName; each must match its
        /// property's name for bindings keyed on that name.
        /// </summary>
        public const string ShowLoggedInUserPropertyName = "ShowLoggedInUser";
        public const string UserNamePropertyName = "UserName";

        /// <summary>
        /// backing field for <see cref="ShowLoggedInUser"/>
        /// </summary>
        private bool _showLoggedInUser;

        private string _userName;

        #endregion

        #region fields

        /// <summary>
        /// The single bound collection; RefreshMenu clears and refills it in place rather than
        /// replacing the instance.
        /// </summary>
        private  ObservableCollection<MenuItem> _menuItems = new ObservableCollection<MenuItem>();
        private readonly ILandingPageService _landingPageService;
        private readonly IPayslipService _payslipService;
        /// <summary>
        /// Changed only by PrepareLoggedInState and PrepareLoggedOutState; it selects which
        /// MenuVisibilityFlags value RefreshMenu requires an item to carry.
        /// </summary>
        private bool _loggedIn;
        /// <summary>
        /// Keyed by MenuType; RegisterMenuItem uses Add, so registering two items with the same
        /// MenuType throws ArgumentException in the constructor.
        /// </summary>
        private Dictionary<MenuTypeEnum, MenuInfo> _registeredMenuInfos = new Dictionary<MenuTypeEnum, MenuInfo>();
        /// <summary>
        /// View model types of the currently visible PushToStack items, rebuilt by RefreshMenu;
        /// activation swaps instead of pushing when one of these is already active.
        /// </summary>
        private HashSet<Type> _navPushableViewModelTypeSet = new HashSet<Type>();
        /// <summary>
        /// Overwritten on every EnteredView message sent by any BaseViewModel.
        /// </summary>
        private DateTime _lastViewOpenedTime = DateTime.Now;

        #endregion


        #region ctor
        public MenuViewModel(IConfigurationStore configurationStore,
                             INavigationCoordinator navigationCoordinator,
                             ILandingPageService landingPageService,
                             IPayslipService payslipService)
            : base(configurationStore, navigationCoordinator)
        {
            _landingPageService = landingPageService;
            _payslipService = payslipService;

            // Items registered without getVisibleFlag are filtered only by their Visibility flags,
            // and unless NavigationOption is PushToStack they navigate through SetAsync on
            // activation.
            this.RegisterMenuItem<MyDetailsViewModel>(
                menuItem: new MenuItem
                {
                    Text = "My Details",
                    MenuType = MenuTypeEnum.Landing,
                    Visibility = MenuVisibilityFlags.LoggedIn
                }
            );
            this.RegisterMenuItem<LeaveHistoryViewModel>(
                menuItem: new MenuItem
                {
                    Text = "My Leave",
                    MenuType = MenuTypeEnum.LeaveHistory,
                    Visibility = MenuVisibilityFlags.LoggedIn
                }
            );
            this.RegisterMenuItem<PayslipHistoryViewModel>(
                menuItem: new MenuItem
                {
                    Text = "My Payslips",
                    MenuType = MenuTypeEnum.Payslip,
                    Visibility = MenuVisibilityFlags.LoggedIn
                },
                getVisibleFlag: () => 
                {
                    // GetAccessRights yields nullable flags and null is treated as None, so the
                    // payslip item shows only when the value contains Read; a null result hides
                    // it.
                    return _payslipService.GetAccessRights()
                                          .GetValueOrDefault(AccessRightFlags.None)
                                          .HasFlag(AccessRightFlags.Read);
                });
            this.RegisterMenuItem<InboxLeaveViewModel>(
                menuItem: new MenuItem
                {
                    Text = "Leave Requests",
                    MenuType = MenuTypeEnum.LeaveInbox,
                    Visibility = MenuVisibilityFlags.LoggedIn
                }
            );

            this.RegisterMenuItem<InboxCancelledLeaveViewModel>(
                menuItem: new MenuItem
                {
                    Text = "Leave Cancellations",
                    MenuType = MenuTypeEnum.CancelledLeaveInbox,
                    Visibility = MenuVisibilityFlags.LoggedIn
                }
            );
            this.RegisterMenuItem<SessionViewModel>(
                menuItem: new MenuItem
                {
                    Text = "User Session",
                    MenuType = MenuTypeEnum.SelectSession,
                    Visibility = MenuVisibilityFlags.LoggedIn
                }
            );

            // The only item visible while logged out and the only one marked PushToStack, so it is
            // pushed over the current page instead of going through SetAsync.
            this.RegisterMenuItem<QRCodeScannerViewModel>(
                new MenuItem
                {
                    Text = "Register Device",
                    MenuType = MenuTypeEnum.RegisterDevice,
                    Visibility = MenuVisibilityFlags.LoggedOut,
                    NavigationOption = MenuNavigationOptionEnum.PushToStack
                }
            );

            this.RegisterMenuItem<PreferenceViewModel>(
                new MenuItem
                {
                    Text = "Preferences",
                    MenuType = MenuTypeEnum.Preferences,
                    Visibility = MenuVisibilityFlags.LoggedIn
                }
            );

            

            // The event is choosed to indicate the new session state instead of
            // the existing SessionChanged event because the latter one is fired
            // after the session object has been initialized
            // (the ActiveSession is still null when it fires).
            MessagingCenter.Subscribe<ISessionService>(this, "UserLoggedIn", sender =>
            {
                // PrepareLoggedInState ignores repeats, so duplicate login messages do not rebuild
                // the menu.
                PrepareLoggedInState();
            });

            MessagingCenter.Subscribe<ISessionService>(this, "UserLoggedOut", sender =>
            {
                PrepareLoggedOutState();
            });

            MessagingCenter.Subscribe<BaseViewModel>(this, "EnteredView", sender =>
            {
                _lastViewOpenedTime = DateTime.Now;
            });

            MessagingCenter.Subscribe<ISessionService>(this, "SessionChanged", sender =>
            {
                // Rebuilds with the current _loggedIn value on the thread that sent the message,
                // unlike the login and logout paths that post to the main thread.
                RefreshMenu();
            });

            // Refresh menu when my payslip's access rights change.
            _payslipService.AccessRightsSyncOp.SyncEnded += (s, e) =>
            {
                // Needed because the payslip item's visibility delegate is evaluated only inside
                // RefreshMenu.
                RefreshMenu();
            };
        }


        #endregion



        #region events


        #endregion


        #region props

        public ObservableCollection<MenuItem> MenuItems
        {
            get { return _menuItems;}
        }

        public bool ShowLoggedInUser
        {
            get
            {
                return _showLoggedInUser;
            }

            set
            {
                SetProperty(ref _showLoggedInUser, value, ShowLoggedInUserPropertyName);
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }

            set
            {
                SetProperty(ref _userName, value, UserNamePropertyName);
            }
        }

        public string Version
        {
            // Recomputed from GlobalInfo.Version on each read; for example, a version of 2.1 reads
            // as "Version 2.1".
            get { return string.Format("Version {0}", GlobalInfo.Version); }
        }


        #endregion

        #region methods

        /// <summary>
        /// this is responsable for loading the pages coresponding
        /// to the necessities when the user click
        /// on the menu items
        /// </summary>
        public async Task ActivateAsync(MenuTypeEnum menuType)
        {
            // Menu types with no registration are ignored rather than throwing.
            if (_registeredMenuInfos.ContainsKey(menuType))
            {
                await _registeredMenuInfos[menuType].ActivateAsync();
            }
        }

        public void NavigatingTo(object stateObject)
        {

        }

        public void NavigatedTo(object stateObject)
        {

        }

        public string GetTitle()
        {
            return Title;
        }

        public void Init()
        {
            // The first refresh runs with _loggedIn false, so until a login message arrives only
            // Register Device appears.
            RefreshMenu();
        }

        /// <summary>
        /// Registers a view model with the information to display at a menu item.
        /// </summary>
        /// <param name="menuItem">The basic information of a menu item.</param>
        /// <param name="getVisibleFlag">Optionally-provided delegate of determine the visibility of
        /// a menu item.</param>
        private void RegisterMenuItem<TViewModel>(MenuItem menuItem,
                                                  Func<bool> getVisibleFlag = null)
            where TViewModel : class, IViewModel
        {
            // The handler closure captures menuItem and TViewModel, so activation later reads
            // NavigationOption from the registered item itself.
            _registeredMenuInfos.Add(menuItem.MenuType,
                    new MenuInfo(
                        menuItem,
                        typeof(TViewModel),
                        async () =>
                        {
                            // Only the QR scanner needs the camera. The current status is checked
                            // first, Utility.Permission.Checker is called when it is not granted,
                            // and activation stops without navigating if the result is still not
                            // Granted.
                            if (typeof(TViewModel) == typeof(QRCodeScannerViewModel))
                            {
                                PermissionStatus permission = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                                if (permission != PermissionStatus.Granted)
                                {
                                    permission = await Utility.Permission.Checker(Plugin.Permissions.Abstractions.Permission.Camera);
                                }

                                if (permission != PermissionStatus.Granted)
                                {
                                    return;
                                }
                            }

                            // For PushToStack items, re-selecting the page that is already active
                            // does nothing; if the active page is another pushable menu page it is
                            // swapped, otherwise the target is pushed. With the registrations
                            // above, Register Device opened from a non-pushable page is pushed,
                            // and tapping it again while it is active is ignored.
                            if (menuItem.NavigationOption == MenuNavigationOptionEnum.PushToStack)
                            {
                                // Null when nothing is active. Null never equals TViewModel, and
                                // Contains(null) is false unless a null type was recorded, so that
                                // case pushes.
                                Type currentViewModelType = NavigationCoordinator.ActiveViewModel?.GetType();
                                if (typeof(TViewModel) != currentViewModelType)
                                {
                                    if (_navPushableViewModelTypeSet.Contains(currentViewModelType))
                                    {
                                        await NavigationCoordinator.SwapAsync<TViewModel>(true);
                                    }
                                    else
                                    {
                                        await NavigationCoordinator.PushAsync<TViewModel>();
                                    }
                                }
                            }
                            else
                            {
                                await NavigationCoordinator.SetAsync<TViewModel>(false);
                            }
                        },
                        getVisibleFlag
                    )
                );
        }

        /// <summary>
        /// Registers a view model with the information to display at a menu item.
        /// </summary>
        /// <param name="menuItem">The basic information of a menu item.</param>
        /// <param name="activationHandler">Delegate of performing navigation.</param>
        /// <param name="getVisibleFlag">Optionally-provided delegate of determine the visibility of
        /// a menu item.</param>
        private void RegisterMenuItem(MenuItem menuItem,
                                      Func<Task> activationHandler,
                                      Func<bool> getVisibleFlag = null)
        {
            // Variant for custom navigation. ViewModelType is null here, so a visible PushToStack
            // item registered this way adds null to _navPushableViewModelTypeSet.
            _registeredMenuInfos.Add(
                menuItem.MenuType,
                new MenuInfo(menuItem,
                            null,
                            activationHandler,
                            getVisibleFlag));
        }

        #endregion

        #region internal method

        /// <summary>
        /// Refreshes the menu based on the log-in state.
        /// </summary>
        private void RefreshMenu()
        {
            var visiblePolicy = _loggedIn ? MenuVisibilityFlags.LoggedIn
                                          : MenuVisibilityFlags.LoggedOut;

            // Both collections are cleared together so the pushable set mirrors exactly the items
            // about to be shown.
            MenuItems.Clear();
            _navPushableViewModelTypeSet.Clear();

            foreach (var info in _registeredMenuInfos.Values)
            {
                // IsVisible invokes the delegate on every refresh, so the payslip access-rights
                // query runs each time, even while logged out.
                if (info.IsVisible)
                {
                    var menuItem = info.Item;
                    
                    // Worked case: when logged in the policy is LoggedIn. An item with Visibility
                    // LoggedIn passes because LoggedIn & LoggedIn == LoggedIn, while Register
                    // Device with LoggedOut yields no matching bits and is skipped.
                    if ((menuItem.Visibility & visiblePolicy) == visiblePolicy)
                    {
                        MenuItems.Add(menuItem);
                        if (menuItem.NavigationOption == MenuNavigationOptionEnum.PushToStack)
                        {
                            _navPushableViewModelTypeSet.Add(info.ViewModelType);
                        }
                    }
                }
            }
        }

        private void PrepareLoggedOutState()
        {
            // Only a real state change triggers a refresh, and it is posted to the main thread,
            // where the bound MenuItems is rebuilt.
            if (_loggedIn)
            {
                _loggedIn = false;
                Device.BeginInvokeOnMainThread(() => RefreshMenu());
            }
        }

        private void PrepareLoggedInState()
        {
            if (!_loggedIn)
            {
                _loggedIn = true;
                Device.BeginInvokeOnMainThread(() => RefreshMenu());
            }
        }

        #endregion
        /// <summary>
        /// Pairs a MenuItem with its target view model type, its navigation delegate and its
        /// visibility delegate.
        /// </summary>
        class MenuInfo
        {
            private Func<Task> _activationHandler;
            private Func<bool> _getVisibleFlag;
            public MenuItem Item { get; private set; }
            public Type ViewModelType { get; private set; }
            public bool IsVisible
            {
                get
                {
                    return _getVisibleFlag();
                }
            }

            public MenuInfo(MenuItem menuItem,
                            Type viewModelType,
                            Func<Task> activationHandler,
                            Func<bool> getVisibleFlag)
            {
                Item = menuItem;
                ViewModelType = viewModelType;
                _activationHandler = activationHandler;
                _getVisibleFlag = getVisibleFlag;
                // A missing visibility delegate becomes one that returns true, so IsVisible never
                // invokes a null delegate.
                if (_getVisibleFlag == null)
                {
                    _getVisibleFlag = () => true;
                }
            }

            /// <summary>
            /// Triggers the navigation action.
            /// </summary>
            public async Task ActivateAsync()
            {
                await _activationHandler?.Invoke();
            }
        }
    }

}
