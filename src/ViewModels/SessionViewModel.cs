/*
 * Runs the screen that shows the active session's user, company and photo, and lets the user
 * switch to, remove or add saved sessions. Adding a session opens the QR code scanner after camera
 * permission is granted. Displayed state is refreshed from Init, from the session service's
 * SessionChanged event, and from the begin and end events of the employee photo sync. Switching
 * and removing both build a label-to-session map with CreateSessionDictionary, show the labels in
 * an action sheet, and map the chosen label back to a session. A session with a PIN enabled goes
 * through SessionValidationViewModel, and any other session is logged in directly through the
 * landing page service.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using MivoTro.Models;
using MivoTro.Core;

using MivoTro.ViewFactory;
using MivoTro.Interfaces;
using MivoTro.EventArguments;

using System.Windows.Input;
using Xamarin.Forms;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;

using Acr.UserDialogs;

using MivoTro.Exceptions;

using MivoTro.Controls.ApolloStyle;
using MivoTro.ExtensionMethods;
using MivoTro.ViewModels;


namespace MivoTro.ViewModels
{
   
        public class SessionViewModel : BaseViewModel, IViewModel
    {
        #region Commands
        public ICommand ChangeSessionCommand { get; protected set; }
            public ICommand RemoveSessionCommand { get; protected set; }
            public ICommand RegisterDeviceCommand { get; protected set; }
        
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName
        {
            get
            { return _userName; }
            set
            { SetProperty(ref _userName, value); }
        }


        /// <summary>
        /// Gets or sets the name of the company.
        /// </summary>
        /// <value>The name of the company.</value>
        public string CompanyName
        {
            get
            { return _companyName; }
            set
            { SetProperty(ref _companyName, value); }
        }

        /// <summary>
        /// Gets or sets the employee photo.
        /// </summary>
        /// <value>The employee photo.</value>
        public ImageSource EmployeePhoto
        {
            get
            { return _employeePhoto; }
            set
            { SetProperty(ref _employeePhoto, value); }
        }

        /// <summary>
        /// Set from whether the session service has an active session, each time
        /// RefreshCurrentUserInfo runs.
        /// </summary>
        public bool HasActiveSession
        {
            get
            { return _hasActiveSession; }
            set
            { SetProperty(ref _hasActiveSession, value); }
        }

        /// <summary>
        /// Gets or Sets whether user has enough sessions to switch, and if is valid to switch currentSession.
        /// </summary>
        public bool CanSwitchSession
        {
            get
            { return _canSwitchSession; }
            set
            { SetProperty(ref _canSwitchSession, value); }
        }

        #endregion

        #region Private Variables
            private readonly ILandingPageService _landingPageService;
            private readonly ISessionService _sessionService;
            private readonly IDataStore _dataStore;
            private readonly IEmployeeService _employeeService;
            private readonly IAnalyticEvents _analytic;


        private string _userName = string.Empty;
        private string _companyName = string.Empty;
        private ImageSource _employeePhoto;
        private bool _hasActiveSession;
        private bool _canSwitchSession;
        #endregion

        #region ctor
      
                /// <summary>
                /// Besides storing the services, the constructor wires the commands and subscribes
                /// to sync and session events. From then on the displayed state can change without
                /// any call from the view.
                /// </summary>
                public SessionViewModel(
            IConfigurationStore configurationStore,
            INavigationCoordinator navigationCoordinator,
            ILandingPageService landingPageService,
            ISessionService sessionService,
            IDataStore dataStore,
            IEmployeeService employeeService,
            IAnalyticEvents analytic)
            : base(configurationStore, navigationCoordinator)
        {
            Title = "User Session";


            _landingPageService = landingPageService;
            _sessionService = sessionService;
            _dataStore = dataStore;
            _employeeService = employeeService;
            _analytic = analytic;
            //Link to commands.
                var commandPreventer = new ReentrantPreventer();
                // The ReentrantPreventer is a local captured by these three lambdas, so all three
                // commands share the one instance.
                ChangeSessionCommand = new Command(async () => { await commandPreventer.GuardAsync(ChangeSession); });
                RemoveSessionCommand = new Command(async () => { await commandPreventer.GuardAsync(RemoveSession); });
                RegisterDeviceCommand = new Command(async () => { await commandPreventer.GuardAsync(RegisterDevice); });

            //Update session view model when sync for employee info completes
                _employeeService.EmployeePhotoSyncOp.SyncBegin += (s, e) => { UpdateIsLoadingState(); };
                // When a sync ends, the photo is reloaded before the loading flag is recomputed,
                // so a new photo is set by the time IsLoading drops.
                _employeeService.EmployeePhotoSyncOp.SyncEnded += (s, e) => { UpdateUserPhoto(); UpdateIsLoadingState(); };

            //Update session view model when sessions change
                _sessionService.SessionChanged += (s, e) =>
                {
                    // A change in sessions refreshes both the displayed user and whether switching
                    // is possible.
                    RefreshCurrentUserInfo();
                    RefreshSwitchableSessionFlag();
                };
        }
        #endregion
        #region Init & Navigation

        /// <summary>
        /// Logs in the given user session.
        /// Prompt for pin or fingerprint verification if necessary.
        /// </summary>
        /// <param name="sessionId">The id of the session to log in.</param>
        public async Task LoginSession(string sessionId)
        {
            // Public entry point that wraps the login in GuardExceptionAsync. ChangeSession calls
            // InternalLoginSession directly because it already runs inside its own guard.
            await GuardExceptionAsync
            (async () => 
            {
                await InternalLoginSession(sessionId);
            });
            
        }

        /// <summary>
        /// Reflects the status for sync op.
        /// </summary>
        private void UpdateIsLoadingState()
        {
            // Called on both sync begin and sync end, so IsLoading mirrors IsSyncing at each of
            // those points.
            IsLoading =  _employeeService.EmployeePhotoSyncOp.IsSyncing;
        }

        /// <summary>
        /// Gets title for the base menu container.
        /// </summary>
        /// <returns></returns>
        public string GetTitle()
        {
            return Title;
        }

        /// <summary>
        /// Initializes current instance of session view model.
        /// </summary>
        public void Init()
        {
            // Fills the user fields, photo and switch flag on first display. The same two calls
            // run again on every SessionChanged event.
            RefreshCurrentUserInfo();
            RefreshSwitchableSessionFlag();
        }

        /// <summary>
        /// For a PIN-enabled session, the validation screen is pushed on top of this one and then
        /// given the id. SetSessionId on that screen immediately starts a biometric attempt.
        /// </summary>
        private async Task InternalLoginSession(string sessionId)
        {
            //Prompt for validation if pin is enabled
            if (_sessionService.IsPinEnabled(sessionId))
            {
                (await NavigationCoordinator.PushAsync<SessionValidationViewModel>()).SetSessionId(sessionId);
            }

            //Go ahead & login session if pin is not enabled
            else
            {
                // Without a PIN, the session is logged in and the landing page opened with no
                // further check.
                await _landingPageService.LoginSessionAndNavigateToLandingPageAsync(sessionId);
            }
        }
        #endregion Init & Navigation
        /// <summary>
        /// Changes to a different active user session.
        /// </summary>
        private async Task ChangeSession()
        {
            await GuardExceptionAsync(async () => 
            {
                // When CanSwitchSession is false, the command does nothing.
                if (CanSwitchSession)
                {
                    var sessionsDictionary = CreateSessionDictionary();

                    //Filter off the active session
                    var activeSessionId = _sessionService.ActiveSession?.Id;

                    string[] options;
                    // The active session is removed from the choices. For example, with sessions
                    // labelled A, B and C and B active, only A and C are offered.
                    if (activeSessionId.IsNotNull())
                    {
                        options = sessionsDictionary
						                .Where(pair => pair.Value.Id != activeSessionId)
						                .Select(pair => pair.Key)
						                .ToArray();
                    }
                    else
                    {
                        options = sessionsDictionary.Keys.ToArray();
                    }

                    // The dictionary is built once, before the sheet opens, so the labels shown
                    // and the lookup below come from the same data.
                    var selection = await UserDialogs.Instance.ActionSheetAsync("Switch User Session", "Cancel", null, CancellationToken.None, options);
                    // An empty or null result, or a label not in the dictionary, is ignored.
                    if (selection.NotNullNorEmpty())
                    {
                        if (sessionsDictionary.ContainsKey(selection))
                        {
                            var selectedSession = sessionsDictionary[selection];
                            await InternalLoginSession(selectedSession.Id);
                        }
                    }
                }
            });
        }


        /// <summary>
        /// Remove selected session.
        /// </summary>
        private async Task RemoveSession()
        {
            await GuardExceptionAsync(async () =>
                {
                    // Unlike switching, removal lists every session, including the active one.
                    var sessionsDictionary = CreateSessionDictionary();
                    var selection = await UserDialogs.Instance.ActionSheetAsync("Remove User Session", "Cancel", null, CancellationToken.None, sessionsDictionary.Keys.ToArray());
                    if (selection.NotNullNorEmpty())
                    {
                        if (sessionsDictionary.ContainsKey(selection))
                        {
                            var selectedSession = sessionsDictionary[selection];

                            var alertMsg = new StringBuilder();
                            // The confirmation starts with the session's label in quotes, for
                            // example "X (as y)", followed by a warning about local data.
                            alertMsg.AppendLine(String.Format("\"{0} (as {1})\"", selectedSession.CompanyName, selectedSession.UserName));
                            alertMsg.AppendLine();
                            alertMsg.AppendLine("Any local data will be removed from this device. However, the data on the server will remain intact.");
                            alertMsg.AppendLine();
                            alertMsg.AppendFormat("Confirm to continue?");

                            // Removal happens only when the user answers Yes. The switch flag is
                            // refreshed afterwards because one fewer session remains.
                            if (await PromptAlert("Remove Selected User Session", alertMsg.ToString(), "Yes", "No"))
                            {
                                _sessionService.RemoveSession(selectedSession.Id);

                                //analytic
                                _analytic.RemoveSession(selectedSession.Provider);

                                RefreshSwitchableSessionFlag();

                                // When the last session is gone, the app moves to the landing
                                // page.
                                if (!_dataStore.GetAllSessionBasicInfo().Any())
                                {
                                    await _landingPageService.NavigateToLandingPageAsync();
                                }
                            }
                        }
                    }
                });
        }

        private async Task RegisterDevice()
        {
            await GuardExceptionAsync(async () =>
            {
                // Asks for camera permission only when it is not already granted. If it is still
                // not granted after asking, the method returns without a message.
                var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                if (permissionStatus != PermissionStatus.Granted)
                {
                    permissionStatus = await Utility.Permission.Checker(Permission.Camera);
                }
                if (permissionStatus != PermissionStatus.Granted) 
                    return;
                await NavigationCoordinator.PushAsync<QRCodeScannerViewModel>();
            });
        }

            public void NavigatingTo(object stateObject)
            {

            }

            public void NavigatedTo(object stateObject)
            {

            }

        /// <summary>
        /// Makes a unique action-sheet label for each session. The first session with a given
        /// "Company (as User)" label keeps it, and later ones get a suffix starting at 2. For
        /// example, two sessions that would both be "X (as y)" become "X (as y)" and "X (as y)
        /// (2)".
        /// </summary>
        private Dictionary<string, SessionInfo.BasicInfo> CreateSessionDictionary()
        {
            var repeatedFormattedSessionCounter = new Dictionary<string, List<SessionInfo.BasicInfo>>();
            foreach (var sessionInfo in _dataStore.GetAllSessionBasicInfo())
            {
                (repeatedFormattedSessionCounter.GetValueOrAddNew(sessionInfo.CompanyName + " (as " + sessionInfo.UserName + ")")).Add(sessionInfo);
            }

            var sessionsDictionary = new Dictionary<string, SessionInfo.BasicInfo>();
            foreach (var repeatedFormattedSessions in repeatedFormattedSessionCounter.Values)
            {
                var firstSessionInfo = repeatedFormattedSessions[0];
                sessionsDictionary.Add(firstSessionInfo.CompanyName + " (as " + firstSessionInfo.UserName + ")", firstSessionInfo);

                for (var i = 1; i < repeatedFormattedSessions.Count; ++i)
                {
                    var sessionInfo = repeatedFormattedSessions[i];
                    // The suffix is i + 1, so the second entry in a group is numbered 2, the third
                    // 3, and so on.
                    sessionsDictionary.Add(string.Format("{0} (as {1}) ({2})", sessionInfo.CompanyName, sessionInfo.UserName, i + 1), sessionInfo);
                }
            }

            return sessionsDictionary;
        }

        /// <summary>
        /// True when at least one session other than the active one exists. With no active session,
        /// it is true if any session exists. A lone session that is also active gives false.
        /// </summary>
        private void RefreshSwitchableSessionFlag()
        {
            var activeSessionId = _sessionService.ActiveSession?.Id;
            if (activeSessionId.IsNotNull()
               )
            {
                CanSwitchSession = _dataStore.GetAllSessionBasicInfo()
			                                 .Where(session => session.Id != activeSessionId)
			                                 .Any();
            }
            else
            {
                CanSwitchSession = _dataStore.GetAllSessionBasicInfo().Any();
            }
        }
        /// <summary>
        /// Refreshes the current user information upon session loaded and background sync is complete.
        /// </summary>
        private void RefreshCurrentUserInfo()
        {
            // Each value reads ActiveSession, and the null-conditional makes UserName and
            // CompanyName null when there is no active session.
            HasActiveSession = _sessionService.ActiveSession.IsNotNull();
            UserName = _sessionService.ActiveSession?.UserName;
            CompanyName = _sessionService.ActiveSession?.CompanyName;

            UpdateUserPhoto();
        }

        /// <summary>
        /// Updates the user photo.
        /// </summary>
        private void UpdateUserPhoto()
        {
            // With no active session, a null id is passed to GetEmployeePhoto. A null record, null
            // image or empty array falls back to the people icon.
            var employeePhoto = _dataStore.GetEmployeePhoto(_sessionService.ActiveSession?.Id)?.Image;

            if (employeePhoto != null && employeePhoto.Length != 0)
            {
                EmployeePhoto = ImageSource.FromStream(() =>
                                                       {
                                                           return new System.IO.MemoryStream(employeePhoto);
                                                       });
            }
            else
            {
                EmployeePhoto = ApolloImages.IconPeople;
            }
        }
    }
}
