/*
 * Covers one employee's leave against the backend. It reads work hours, access rights, leave
 * types, reasons and entries, and it submits applications, cancellations, updates and attachments.
 * Every method takes the cancellation token as its first argument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MivoTro.Enums;
using MivoTro.Models;

namespace MivoTro.ApiProviders
{
    public interface ILeaveApi
    {
        Task<decimal> GetWorkHoursAsync(CancellationToken cancellationToken);

        Task<AccessRightFlags> GetLeaveAccessRightAsync(CancellationToken cancellationToken);

        Task<List<LeaveType>> GetLeaveTypesAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Reasons are fetched per leave type, so a caller needs a type id, such as one from
        /// GetLeaveTypesAsync, first.
        /// </summary>
        Task<List<LeaveReason>> GetLeaveReasonsAsync(CancellationToken cancellationToken, int leaveTypeId);

        /// <summary>
        /// fromDate is nullable and toDate defaults to null, so a caller may pass only a start date
        /// or no bounds at all.
        /// </summary>
        Task<List<LeaveApplication>> GetLeaveEntriesAsync(CancellationToken cancellationToken, DateTime? fromDate, DateTime? toDate = null);

        /// <summary>
        /// The boolean chooses whether warnings are ignored on submission, and the result comes
        /// back as a LeaveApplicationResponse.
        /// </summary>
        Task<LeaveApplicationResponse> SubmitLeaveApplicationAsync(CancellationToken cancellationToken, LeaveApplication leaveApplication, bool igoreWarnings);

        Task SubmitLeaveCancellationAsync(CancellationToken cancellationToken, LeaveApplication leaveApplication);

        Task UpdateLeaveEntriesAsync(CancellationToken cancellationToken, IEnumerable<LeaveApplication> leaveEntries);

        /// <summary>
        /// The attachment is sent as a raw stream together with its file name and content type,
        /// alongside a leave application.
        /// </summary>
        Task UploadAttachmentAsync(CancellationToken cancellationToken, LeaveApplication leaveApplication, Stream attachmentStream, string filename, string contentType);

        Task<List<LeaveType>> GetEmployeeLeaveTypesWithBalancesAsync(CancellationToken cancellationToken);
    }
}
