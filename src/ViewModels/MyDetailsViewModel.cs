/*
 * Backs the page that shows the signed-in employee's own personal details, contact details and
 * photo. The constructor subscribes to the employee service's three sync operations: when one
 * begins, the loading flag is recomputed, and when one ends, that group's cached data is copied
 * into bindable properties and the flag is recomputed again. Init fills everything from whatever
 * the service already holds, and RefreshCommand forces all three syncs to run again. NavigatingTo
 * and NavigatedTo do nothing, so data arrives only through Init and the sync events.
 */
using MivoTro.Controls.ApolloStyle;
using MivoTro.Interfaces;
using MivoTro.Models;
using MivoTro.ViewFactory;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MivoTro.Utility;
using Xamarin.Forms;

namespace MivoTro.ViewModels
{
    public class MyDetailsViewModel : BaseViewModel, IViewModel
    {
        private readonly IEmployeeService _employeeService;
        private string _displayName;
        private string _employeeCode;
        private string _employeeTitle;
        private string _initials;
        private string _firstName;
        private string _knownAsName;
        private string _surname;
        private DateTime _birthDate;
        private string _languageType;
        private string _gender;
        private string _maritalStatusType;
        private string _reportsToEmployeeDisplay;
        private string _companyRuleDescription;
        private string _positionDisplay;
        private string _positionDescription;
        private string _workNumber;
        private string _cellNumber;
        private string _faxnumber;
        private string _homeNumber;
        private string _emailAddress;
        private ImageSource _employeePhoto;
        
        public ICommand RefreshCommand { get; private set; }

        public string DisplayName
        {
            get { return _displayName; }
            set { SetProperty(ref _displayName, value); }
        }

        public string EmployeeCode
        {
            get { return _employeeCode; }
            set { SetProperty(ref _employeeCode, value); }
        }

        public string EmployeeTitle
        {
            get { return _employeeTitle; }
            set { SetProperty(ref _employeeTitle, value); }
        }

        public string Initials
        {
            get { return _initials; }
            set { SetProperty(ref _initials, value); }
        }

        public string FirstName
        {
            get { return _firstName; }
            set { SetProperty(ref _firstName, value); }
        }

        public string KnownAsName
        {
            get { return _knownAsName; }
            set { SetProperty(ref _knownAsName, value); }
        }

        public string Surname
        {
            get { return _surname; }
            set { SetProperty(ref _surname, value); }
        }

        public DateTime BirthDate
        {
            get { return _birthDate; }
            set { SetProperty(ref _birthDate, value); }
        }

        public string LanguageType
        {
            get { return _languageType; }
            set { SetProperty(ref _languageType, value); }
        }

        public string Gender
        {
            get { return _gender; }
            set { SetProperty(ref _gender, value); }
        }

        public string MaritalStatusType
        {
            get { return _maritalStatusType; }
            set { SetProperty(ref _maritalStatusType, value); }
        }

        public string ReportsToEmployeeDisplay
        {
            get { return _reportsToEmployeeDisplay; }
            set { SetProperty(ref _reportsToEmployeeDisplay, value); }
        }

        public string CompanyRuleDescription
        {
            get { return _companyRuleDescription; }
            set { SetProperty(ref _companyRuleDescription, value); }
        }

        public string PositionDisplay
        {
            get { return _positionDisplay; }
            set { SetProperty(ref _positionDisplay, value); }
        }

        public string PositionDescription
        {
            get { return _positionDescription; }
            set { SetProperty(ref _positionDescription, value); }
        }

        public string WorkNumber
        {
            get { return _workNumber; }
            set { SetProperty(ref _workNumber, value); }
        }

        public string CellNumber
        {
            get { return _cellNumber; }
            set { SetProperty(ref _cellNumber, value); }
        }

        public string Faxnumber
        {
            get { return _faxnumber; }
            set { SetProperty(ref _faxnumber, value); }
        }

        public string HomeNumber
        {
            get { return _homeNumber; }
            set { SetProperty(ref _homeNumber, value); }
        }

        public string EmailAddress
        {
            get { return _emailAddress; }
            set { SetProperty(ref _emailAddress, value); }
        }

        public ImageSource EmployeePhoto
        {
            get { return _employeePhoto;}
            set { SetProperty(ref _employeePhoto, value);}
        }

        public MyDetailsViewModel(IConfigurationStore configurationStore, INavigationCoordinator navigationCoordinator, IEmployeeService employeeService) : base(configurationStore, navigationCoordinator)
        {
            _employeeService = employeeService;

            // Each sync operation updates only its own group of properties when it ends, so a slow
            // photo download doesn't hold back the personal or contact fields.
            _employeeService.PersonalDetailsSyncOp.SyncBegin += (s, e) => { UpdateIsLoadingState(); };
            _employeeService.PersonalDetailsSyncOp.SyncEnded += (s, e) => { UpdateBasicInfo(); UpdateIsLoadingState(); };
            _employeeService.ContactDetailsSyncOp.SyncBegin += (s, e) => { UpdateIsLoadingState(); };
            _employeeService.ContactDetailsSyncOp.SyncEnded += (s, e) => { UpdateContactDetails(); UpdateIsLoadingState(); };
            _employeeService.EmployeePhotoSyncOp.SyncBegin += (s, e) => { UpdateIsLoadingState(); };
            _employeeService.EmployeePhotoSyncOp.SyncEnded += (s, e) => { UpdateEmployeePhoto(); UpdateIsLoadingState(); };

            Title = "My Details";
            RefreshCommand = new Command(Refreshing);
        }

        /// <summary>
        /// async void is used because Command takes a plain Action. Failures are passed to
        /// GuardExceptionAsync instead of escaping to the caller.
        /// </summary>
        private async void Refreshing()
        {
            await GuardExceptionAsync(async () =>
            {
                // The three updates start together, and the wait ends only after all three finish.
                // Each passes true to UpdateResultAsync.
                await Task.WhenAll(new[]
                {
                    _employeeService.PersonalDetailsSyncOp.UpdateResultAsync(true),                
                    _employeeService.ContactDetailsSyncOp.UpdateResultAsync(true),
                    _employeeService.EmployeePhotoSyncOp.UpdateResultAsync(true),
                });
            });
        }

        /// <summary>
        /// IsLoading stays true while any operation is still syncing. For example, if personal
        /// details have ended but the photo is still syncing, it remains true. The SyncEnded
        /// handlers call this after copying data, so the flag clears only once the fields are
        /// filled.
        /// </summary>
        private void UpdateIsLoadingState()
        {            
            IsLoading = _employeeService.PersonalDetailsSyncOp.IsSyncing ||
                        _employeeService.ContactDetailsSyncOp.IsSyncing ||
                        _employeeService.EmployeePhotoSyncOp.IsSyncing;
        }

        private void UpdateBasicInfo()
        {
            // When the service has no personal details, the current values are kept and not
            // blanked.
            UserPersonalDetails userPersonalDetails = _employeeService.GetPersonalDetails();
            if (userPersonalDetails != null)
            {
                DisplayName = userPersonalDetails.DisplayName;
                EmployeeCode = userPersonalDetails.EmployeeCode;
                EmployeeTitle = userPersonalDetails.Title;
                Initials = userPersonalDetails.Initials;
                FirstName = userPersonalDetails.FirstName;
                KnownAsName = userPersonalDetails.KnownAsName;
                Surname = userPersonalDetails.Surname;
                BirthDate = userPersonalDetails.BirthDate;
                LanguageType = userPersonalDetails.LanguageType;
                Gender = userPersonalDetails.Gender;
                MaritalStatusType = userPersonalDetails.MaritalStatusType;
                ReportsToEmployeeDisplay = userPersonalDetails.ReportsToEmployeeDisplay;
                CompanyRuleDescription = userPersonalDetails.CompanyRuleDescription;
                PositionDisplay = userPersonalDetails.PositionDisplay;
                PositionDescription = userPersonalDetails.PositionDescription;
            }
        }

        private void UpdateContactDetails()
        {
            // As with personal details, a null result leaves the contact fields unchanged.
            UserContactDetails userContactDetails =_employeeService.GetContactDetails();
            if (userContactDetails != null)
            {                                                   
                EmailAddress = userContactDetails.EmailAddress;
                HomeNumber = userContactDetails.HomeNumber;
                Faxnumber = userContactDetails.Faxnumber;
                CellNumber = userContactDetails.CellNumber;
                WorkNumber = userContactDetails.WorkNumber;
            }
        }

        /// <summary>
        /// Image is used as a byte array. Whenever it is non-empty, the source builds a new
        /// MemoryStream over it each time the image is read. A missing photo or a zero-length array
        /// shows the default people icon.
        /// </summary>
        private void UpdateEmployeePhoto()
        {
            var employeePhoto = _employeeService.GetEmployeePhoto();
            var imageStream = employeePhoto?.Image;
            if (imageStream != null && imageStream.Length > 0)
                EmployeePhoto = ImageSource.FromStream(() => new System.IO.MemoryStream(imageStream));           
            else
                EmployeePhoto = ApolloImages.IconPeople;
        }

        /// <summary>
        /// Brings the view model up to date with data synced before it existed. The loading flag is
        /// computed last, after the fields are filled.
        /// </summary>
        public void Init()
        {
            UpdateBasicInfo();
            UpdateContactDetails();
            UpdateEmployeePhoto();
            UpdateIsLoadingState();
        }

        public string GetTitle()
        {
            return Title;
        }

        public void NavigatingTo(object stateObject)
        {
        }

        public void NavigatedTo(object stateObject)
        {
        }
    }
}
