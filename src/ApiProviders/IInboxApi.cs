/*
 * Works on approval inbox items of type T. It reads the permission settings and the items, submits
 * an approve, decline, resubmit or reassign for one item, and reaches that item's attachments.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MivoTro.Interfaces;
using MivoTro.Models;

namespace MivoTro.ApiProviders
{
    public interface IInboxApi<T>
    {
        Task<IEnumerable<AccessRight>> GetPermissionSetting(CancellationToken cancellationToken);

        Task<IList<T>> GetItemsAsync(CancellationToken cancellationToken);
          
        /// <summary>
        /// The four submit calls have the same shape: each takes the whole item rather than an id
        /// and returns an ApprovalItemResponse.
        /// </summary>
        Task<ApprovalItemResponse> SubmitApproveItemAsync(CancellationToken cancellationToken, T item);

        Task<ApprovalItemResponse> SubmitDeclineItemAsync(CancellationToken cancellationToken, T item);

        Task<ApprovalItemResponse> SubmitResubmitItemAsync(CancellationToken cancellationToken, T item);

        Task<ApprovalItemResponse> SubmitReassignItemAsync(CancellationToken cancellationToken, T item);

        /// <summary>
        /// Attachments are InboxLeaveAttachment for every T.
        /// </summary>
        Task<IEnumerable<InboxLeaveAttachment>> GetItemAttachmentListAsync(CancellationToken cancellationToken, T inboxItem);

        /// <summary>
        /// This call is synchronous and returns an IDocument whose content is read later through
        /// OpenReadStreamAsync.
        /// </summary>
        IDocument GetAttachmentDocument(InboxLeaveAttachment inboxAttachment);
    }
}
