/*
 * Declares the leave service: local attachment handling (save, view, delete, queue for upload),
 * submitting and cancelling a leave by integer id, saving and deleting leaves, and reading leave
 * entries, exceptions, access rights, work hours, leave types and reasons. Most cached reads pair
 * a getter with a DataSyncOp property of the same data type.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MivoTro.Enums;
using MivoTro.Models;
using MivoTro.Utility;

namespace MivoTro.Interfaces
{
    public interface ILeaveService
    {
        Task<ILocalDocument> SaveAttachmentLocalAsync(CancellationToken cancellationToken, IDocument document);

        void ViewAttachmentLocal(string attachmentDocumentId);

        void DeleteAttachmentLocal(string attachmentDocumentId);

        void QueueToUploadAttachment(LeaveApplication leave);

        string CurrentSessionId { get; }

        Task SubmitLeaveApplication(int leaveId, bool suppressWarning = false);

        Task SubmitLeaveCancellation(int leaveId);

        void SaveLeave(LeaveApplication leave, IEnumerable<LeaveAttachment> attachments);

        void DeleteLeave(int leaveId);

        ObjectChangeMonitor<LeaveApplication>.Group<int> LeavesMonitor { get; }

        IEnumerable<LeaveApplication> GetLeaveEntries();

        /// <summary>
        /// Exceptions are looked up by a string reference number, not by the integer leave id that
        /// the other members use.
        /// </summary>
        IEnumerable<LeaveException> GetLeaveException(string referenceNumber);

        string GetLeaveExceptionMessages(string referenceNumber);

        DataSyncOp<IEnumerable<LeaveApplication>> LeaveEntriesSyncOp { get; }

        DataSyncOp<AccessRightFlags> AccessRightsSyncOp { get; }

        AccessRightFlags? GetAccessRights();

        DataSyncOp<decimal> WorkHoursSyncOp { get; }

        decimal? GetWorkHours();

        DataSyncOp<IEnumerable<LeaveType>> LeaveTypesSyncOp { get; }

        IEnumerable<LeaveType> GetLeaveTypes();

        /// <summary>
        /// Reasons are grouped by an int key, which matches the leave type id taken by
        /// GetLeaveReasonsByLeaveType.
        /// </summary>
        DataSyncOp<IEnumerable<LeaveReason>>.Group<int> LeaveReasonsSyncOpGroup { get; }

        IEnumerable<LeaveReason> GetLeaveReasonsByLeaveType(int leaveTypeId);
    }
}
