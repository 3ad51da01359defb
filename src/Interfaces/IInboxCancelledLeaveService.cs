/*
 * Sets out the operations on the inbox of cancelled-leave entries. It exposes a change monitor
 * grouped by int key and a sync operation for the entries, a way to list them, approve and reject
 * calls by item id, and a resubmit permission check.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MivoTro.Models;
using MivoTro.Utility;

namespace MivoTro.Interfaces
{
    public interface IInboxCancelledLeaveService
    {
        ObjectChangeMonitor<InboxCancelledLeave>.Group<int> InboxMonitor { get; }

        DataSyncOp<IEnumerable<InboxCancelledLeave>> InboxSyncOp { get; }

        IEnumerable<InboxCancelledLeave> GetInboxEntries();

        Task SubmitApprove(int itemId);

        Task SubmitReject(int itemId);

        bool GetResubmitPermission();
    }
}
