/*
 * Serves inbox items of type T to the app. It provides change monitors for the items and their
 * attachments keyed by int, a DataSyncOp, synchronous getters, and actions by item id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MivoTro.Models;
using MivoTro.Utility;

namespace MivoTro.Interfaces
{
    public interface IInboxService<T>
    {
        ObjectChangeMonitor<T>.Group<int> InboxMonitor { get; }

        ObjectChangeMonitor<InboxLeaveAttachment>.Group<int> InboxAttachmentMonitor { get; }

        DataSyncOp<IEnumerable<T>> InboxSyncOp { get; }

        IEnumerable<T> GetInboxEntries();

        IEnumerable<InboxLeaveAttachment> GetInboxAttachments(int inboxLeaveId);

        /// <summary>
        /// These methods take an int id, whereas the IInboxApi submit calls take the whole item.
        /// </summary>
        Task SubmitApprove(int itemId);

        Task SubmitReject(int itemId);

        Task SubmitResubmit(int itemId);

        /// <summary>
        /// Returns nothing and is synchronous, while viewing an attachment returns a
        /// Task&lt;bool&gt;.
        /// </summary>
        void DownloadAttachmentDocument(int leaveAttachmentId);

        Task<bool> ViewAttachmentDocument(int leaveAttachmentId);

        bool GetResubmitPermission();
    }

}
