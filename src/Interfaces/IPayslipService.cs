/*
 * Declares payslip access: a monitor of payslips keyed by int, access rights and payslip entries
 * each paired with a DataSyncOp, and download, delete and view of a payslip's document by id.
 * Entries can be read for an IDateRange or without one.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MivoTro.Enums;
using MivoTro.Models;
using MivoTro.Utility;

namespace MivoTro.Interfaces
{
    public interface IPayslipService
    {
        ObjectChangeMonitor<Payslip>.Group<int> PayslipsMonitor { get; }

        DataSyncOp<AccessRightFlags> AccessRightsSyncOp { get; }

        AccessRightFlags? GetAccessRights();

        DataSyncOp<IDateRange, IEnumerable<Payslip>> PayslipEntriesSyncOp { get; }

        IEnumerable<Payslip> GetPayslipEntries(IDateRange dateRange);

        IEnumerable<Payslip> GetPayslipEntries();

        void DownloadPayslipDocument(int payslipId);

        void DeletePayslipDocument(int payslipId);

        Task<bool> ViewPayslipDocument(int payslipId);

        Task GetDownloadPayslipDocumentTask(int payslipId);
    }
}
