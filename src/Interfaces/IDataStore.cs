using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using MivoTro.Enums;
using MivoTro.EventArguments;
using MivoTro.Models;

namespace MivoTro.Interfaces
{
    /// <summary>
    /// Local storage contract. Most reads are scoped by sessionId, so data for several sessions can
    /// sit side by side. Lookups by a numeric id such as leaveId, payslipId or attachmentId carry
    /// no session and rely on that id alone.
    /// </summary>
    public interface IDataStore
    {
        // Setup
        void InitializeDatabase();

        void CreateLocalTables();

        void ReleaseConnection();

        /// <summary>
        /// The key type is string, the same as documentId in the document record methods below.
        /// </summary>
        event EventHandler<DataModelDeletedEventArgs<string>> DocumentInfoDeleting;

        #region Data storages

        /// <summary>
        /// Generic Insert / Update of a object
        /// </summary>
        /// <typeparam name="T">Type of object</typeparam>
        /// <param name="modelT">object to store</param>
        int InsertData<T>(T modelT) where T : class;

        /// <summary>
        /// Batch form of the insert-or-update above. The class constraint limits T to reference
        /// types, as in the single-item overload.
        /// </summary>
        int InsertData<T>(IEnumerable<T> modelT) where T : class;
        #endregion

        #region User details
        /// <summary>
        /// Add and Update Employee information
        /// </summary>
        /// <param name="empBasicInfo">User Basic Information</param>
        int SaveEmployeeBasicInfo(UserPersonalDetails empBasicInfo);


        /// <summary>
        /// Add and Update Employee Photo information
        /// </summary>
        /// <param name="employeePhoto">Photo Information</param>
        int SaveEmployeePhoto(EmployeePhoto employeePhoto);

        /// <summary>
        /// Save employee contact details
        /// </summary>
        /// <param name="contactDetails">User Contact Basic Information</param>
        int SaveEmployeeContactDetails(UserContactDetails contactDetails);

        /// <summary>
        /// These reads take a sessionId, but the Save methods above take none, so session scoping
        /// for saved details cannot come from an argument.
        /// </summary>
        UserPersonalDetails GetEmployeeBasicInfo(string sessionId);
        UserContactDetails GetEmployeeContactDetails(string sessionId);
        EmployeePhoto GetEmployeePhoto(string sessionId);
        #endregion

        #region Leave module

        #region Queries

        /// <summary>
        /// Get employee leave type and balances
        /// </summary>
        /// <param name="sessionId">Session id</param>
        /// <returns>List of LeaveType</returns>
        IList<LeaveType> GetEmployeeLeaveTypesWithBalances(string sessionId);

        /// <summary>
        /// Get employee leave type and balance by leave type id
        /// </summary>
        /// <param name="sessionId">Session id</param>
        /// <param name="leaveTypeId">leave id</param>
        LeaveType GetLeaveTypeAndBalancesByLeaveTypeId(string sessionId, int leaveTypeId);

        /// <summary>
        /// Get leave reasons by leave type id
        /// </summary>
        /// <param name="sessionId">Session id</param>
        /// <param name="leaveTypeId">leave id</param>
        IList<LeaveReason> GetLeaveReasonByLeaveType(string sessionId, int leaveTypeId);

        /// <summary>
        /// Get Leave Reason By Id
        /// </summary>
        LeaveReason GetLeaveReasonById(string sessionId, int leaveTypeId, int leaveTypeReasonId);

        /// <summary>
        /// Get information whether employee can attach documents taken from <see cref="LeaveType"/>
        /// </summary>
        /// <param name="sessionId">Session Id</param>
        /// <param name="employeeId">Employee Id</param>
        /// <param name="leaveTypeId">Leave Type Id</param>
        /// <param name="isApplication">To get information for Leave Application or Leave History attachment</param> 
        bool GetCanAttachDocument(string sessionId, int employeeId, int leaveTypeId, bool isApplication);


        /// <summary>
        /// Save information whether employee can attach documents taken from <see cref="LeaveType"/>
        /// </summary>
        /// <param name="sessionId">Session Id</param>
        /// <param name="employeeId">Employee Id</param>
        /// <param name="leaveTypeId">Leave Type Id</param>
        /// <param name="isApplication">To save information for Leave Application or Leave History attachment</param> 
        void SetCanAttachDocument(string sessionId, int employeeId, int leaveTypeId, bool isApplication, bool canAttach);

        /// <summary>
        /// Get user calendar entries
        /// </summary>
        /// <param name="sessionId">Session id</param>
        IList<UserCalendar> GetCalendarByUser(string sessionId);

        /// <summary>
        /// Get employee leave applications
        /// </summary>
        /// <param name="sessionId">Session id</param>
        IEnumerable<LeaveApplication> GetLeaveApplications(string sessionId);

        /// <summary>
        /// Get employee leave
        /// </summary>
        /// <param name="leaveId">Leave Id</param>
        LeaveApplication GetLeaveApplication(int leaveId);


        /// <summary>
        /// Get employee leave
        /// </summary>
        /// <param name="sessionId">Session id</param>
        /// <param name="referenceNumber">Reference number</param>
        /// <param name="leaveTransactionId">Leave transaction ID</param>
        LeaveApplication GetLeaveApplication(string sessionId, string referenceNumber, int leaveTransactionId);

        /// <summary>
        /// Delete leave application
        /// </summary>
        /// <param name="leaveId">Leave Id</param>
        bool DeleteLeaveApplication(int leaveId);

        /// <summary>
        /// Get employee leave history entries both working and non working
        /// </summary>
        /// <param name="sessionId">Session id</param>
        IList<LeaveApplication> GetEmployeeLeaveHistoryAll(string sessionId);

        /// <summary>
        /// Get employee leave history working entries
        /// </summary>
        /// <param name="sessionId">Session id</param>
        IList<LeaveApplication> GetEmployeeLeaveWorkingHistory(string sessionId);

        /// <summary>
        /// Get employee leave history with cancelled status
        /// </summary>
        /// <param name="sessionId">Session id</param>
        IList<LeaveApplication> GetEmployeeCancelledLeave(string sessionId);

        /// <summary>
        /// Mark Leave Attachment as sent
        /// </summary>
        /// <param name="leaveAttachmentId">Leave attachment ID</param>
        /// <param name="attachmentSent">Attachment sent</param>
        LeaveAttachment MarkLeaveAttachmentSent(int leaveAttachmentId, bool attachmentSent);

        /// <summary>
        /// Gets the leave attachments.
        /// </summary>
        /// <returns>The leave attachments.</returns>
        /// <param name="leaveId">Leave Id</param>
        IEnumerable<LeaveAttachment> GetLeaveAttachments(int leaveId);

        /// <summary>
        /// Deletes by attachment id alone and returns nothing, unlike DeleteLeaveApplication, which
        /// reports its result as bool.
        /// </summary>
        void DeleteLeaveAttachment(int leaveAttachmentId);

        /// <summary>
        /// Exceptions are keyed by sessionId and the leave referenceNumber, not by the numeric
        /// leave id.
        /// </summary>
        IList<LeaveException> GetEmployeeLeaveException(string sessionId, string referenceNumber);
        #endregion

        #region Commands

        #endregion
        #endregion

        #region Payslip module

        #region Queries
        /// <summary>
        /// Get employee payslip
        /// </summary>
        /// <param name="sessionId">Session id</param>
        /// <param name="id">database id</param>
        Payslip GetEmployeePayslipByDbId(string sessionId, int id);

        /// <summary>
        /// Get employee payslip
        /// </summary>
        /// <param name="payslipId">Payslip Id</param>
        Payslip GetEmployeePayslip(int payslipId);

        /// <summary>
        /// Get employee payslips
        /// </summary>
        /// <param name="sessionId">Session id</param>
        IEnumerable<Payslip> GetEmployeePayslips(string sessionId);
        #endregion
        #endregion

        #region Commands
        /// <summary>
        /// Save the User leave type and balance
        /// </summary>
        int SaveLeaveTypeAndBalance(LeaveType leaveType);

        /// <summary>
        /// Async batch counterpart of SaveLeaveTypeAndBalance; it returns a bool where the single
        /// form returns an int.
        /// </summary>
        Task<bool> SaveLeaveTypesAndBalancesAsync(IEnumerable<LeaveType> leaveTypes);

        /// <summary>
        /// Batch saves report one overall bool, so the result cannot say which item failed.
        /// </summary>
        Task<bool> SaveLeaveReasonsAsync(IEnumerable<LeaveReason> reasonList);
        Task<bool> SaveCalendarEntriesAsync(IEnumerable<UserCalendar> calendarlist);

        /// <summary>
        /// Save user leave application
        /// </summary>
        /// <param name="leaveApplication">Leave Application Details </param>
        /// <param name="attachments">Leave Attachments </param>
        int SaveLeaveApplication(LeaveApplication leaveApplication, IEnumerable<LeaveAttachment> attachments);

        /// <summary>
        /// Save user leave application
        /// </summary>
        /// <param name="leaveApplications">List of leave application entries</param>
        Task<bool> SaveLeaveApplicationAsync(IEnumerable<LeaveApplication> leaveApplications);

        /// <summary>
        /// Save user leave exception
        /// </summary>
        /// <param name="leaveException">Leave Exception</param>
        bool SaveLeaveApplicationException(IEnumerable<LeaveException> leaveException);

        /// <summary>
        /// Save user payslips
        /// </summary>
        Task<bool> SaveEmployeePayslipsAsync(IEnumerable<Payslip> payslips);

        /// <summary>
        /// Save user payslip
        /// </summary>
        int SaveEmployeePayslip(Payslip payslip);

        /// <summary>
        /// Save Employee work days and hours
        /// </summary>
        int SaveEmployeeWorkHours(EmployeeOccupationInfo workHours);

        /// <summary>
        /// Get Employee work days and hours
        /// </summary>
        /// <param name="sessionId">Session id</param>
        EmployeeOccupationInfo GetEmployeeWorkHours(string sessionId);
        #endregion

        #region Document Record information
        /// <summary>
        /// Document records are keyed by a string documentId rather than the int ids used elsewhere
        /// in this store.
        /// </summary>
        bool SaveDocumentInfo(DocumentRecord documentRecord);

        DocumentRecord GetDocumentInfo(string documentId);

        /// <summary>
        /// Uses the same string key as the DocumentInfoDeleting event above.
        /// </summary>
        bool DeleteDocumentInfo(string documentId);
        #endregion

        #region Session information
        bool SaveSessionInfo(SessionInfo sessionInfo);

        /// <summary>
        /// Returns only SessionInfo.BasicInfo summaries; use GetSessionInfo to get the full record
        /// for one session.
        /// </summary>
        IList<SessionInfo.BasicInfo> GetAllSessionBasicInfo();

        /// <summary>
        /// Gives the number of sessions without loading any records.
        /// </summary>
        int GetAllSessionCount();

        SessionInfo GetSessionInfo(string sessionId);

        /// <summary>
        /// includeDependencies defaults to true, so callers that omit it get the
        /// dependency-including behaviour.
        /// </summary>
        bool DeleteSessionInfo(string sessionId, bool includeDependencies = true);
        #endregion

        #region CRUD DataModel Store
        /// <summary>
        /// These take object, so the target comes from the model's runtime type rather than from a
        /// type argument.
        /// </summary>
        bool UpdateData(object dataModel);

        bool DeleteData(object dataModel);

        /// <summary>
        /// A collection whose static type is object binds to DeleteData(object) above instead of
        /// this overload.
        /// </summary>
        bool DeleteData(IEnumerable dataModels);

        /// <summary>
        /// Takes no key and returns a single record rather than a per-session list.
        /// </summary>
        DeviceRegistration GetDeviceRegistration();

        int SaveDeviceRegistration(DeviceRegistration deviceRegistration);
        #endregion

        #region Access Rights
        /// <summary>
        /// The result is nullable, so null is a separate case from AccessRightFlags.None (0).
        /// Callers must handle both.
        /// </summary>
        AccessRightFlags? GetAccessRights(string sessionId, string moduleName);

        /// <summary>
        /// Stores a whole flag combination per session and module; for example, Read | Modify is 5.
        /// The obsolete members below are marked with error set to true, so any call to them fails
        /// to compile.
        /// </summary>
        void SaveAccessRights(string sessionId, string moduleName, AccessRightFlags accessRights);

        /// <summary>
        /// Save User Login Access Right
        /// </summary>
        [Obsolete("Use SaveAccessRights", true)]
        int SaveUserAccessRight(UserAccessRight userAccessRight);

        /// <summary>
        /// Get User Login Access Right
        /// </summary>
        [Obsolete("Use GetAccessRights", true)]
        UserAccessRight GetUserAccessRight(string sessionId);

        /// <summary>
        /// Get User Payslip Access Right
        /// </summary>
        [Obsolete("Use GetAccessRights", true)]
        int GetViewPayslipAccessRight(string sessionId);

        /// <summary>
        /// Get User Leave Creation Access Right
        /// </summary>
        [Obsolete("Use GetAccessRights", true)]
        int GetLeaveCreationAccessRight(string sessionId);

        #endregion

        #region Data Maintenance
        /// <summary>
        /// Clear off leave data
        /// </summary>
        /// <param name="fromDate">From date</param>
        /// <param name="toDate">To date</param>
        bool PerformLeaveMaintenance(DateTime fromDate, DateTime toDate);

        /// <summary>
        /// Clear off calendar data
        /// </summary>
        /// <param name="fromDate">From date</param>
        /// <param name="toDate">To date</param>
        bool PerformCalendarMaintenance(DateTime fromDate, DateTime toDate);

        /// <summary>
        /// Clear off payslip data
        /// </summary>
        /// <param name="fromDate">From date</param>
        /// <param name="toDate">To date</param>
        bool PerformPayslipMaintenance(DateTime fromDate, DateTime toDate);
        #endregion

        #region Inbox module

        /// <summary>
        /// Single inbox-item saves return bool, whereas SaveInboxLeaveAttachment returns an int.
        /// </summary>
        bool SaveInboxLeave(InboxLeave inboxLeave);

        bool SaveInboxCancelledLeave(InboxCancelledLeave cancelledLeave);

        /// <summary>
        /// The "Enteries" spelling is part of these member names, and callers must use it exactly
        /// as written.
        /// </summary>
        Task<bool> SaveInboxLeaveEnteriesAsync(IEnumerable<InboxLeave> inboxLeaves);

        Task<bool> SaveInboxCancelledLeaveEnteriesAsync(IEnumerable<InboxCancelledLeave> inboxCancelledLeaves);

        /// <summary>
        /// Lists are per session, but the single-item reads, saves and deletes below take only the
        /// numeric id.
        /// </summary>
        IEnumerable<InboxLeave> GetInboxLeaveEnteries(string sessionId);

        IEnumerable<InboxCancelledLeave> GetInboxCancelledLeaveEnteries(string sessionId);

        InboxLeave GetInboxLeave(int leaveId);

        InboxCancelledLeave GetInboxCancelledLeave(int cancelledLeaveId);

        bool DeleteInboxLeave(int leaveId);

        /// <summary>
        /// Its parameter is named leaveId, the same as in DeleteInboxLeave, but this method acts on
        /// cancelled-leave entries.
        /// </summary>
        bool DeleteInboxCancelLeave(int leaveId);

        /// <summary>
        /// The batch attachment save returns one bool for the whole set.
        /// </summary>
        Task<bool> SaveInboxLeaveAttachmentsAsync(IEnumerable<InboxLeaveAttachment> inboxAttachments);

        int SaveInboxLeaveAttachment(InboxLeaveAttachment inboxAttachment);

        /// <summary>
        /// Listing needs both the sessionId and the inbox leave id, while single lookup and delete
        /// use the attachment id alone.
        /// </summary>
        IEnumerable<InboxLeaveAttachment> GetInboxLeaveAttachments(string sessionId, int inboxLeaveId);

        InboxLeaveAttachment GetInboxLeaveAttachment(int inboxLeaveAttachmentId);

        bool DeleteInboxAttachment(int attachmentId);

        #endregion
    }
}
