/*
 * Reads the payslip access rights and the payslips within a date range, and hands each payslip's
 * document out as an IDocument.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MivoTro.Enums;
using MivoTro.Models;
using System.Threading;
using MivoTro.Interfaces;

namespace MivoTro.ApiProviders
{
    public interface IPayslipApi
    {
        Task<AccessRightFlags> GetPayslipAccessRightAsync(CancellationToken cancellationToken);

        Task<List<Payslip>> GetPayslipEntriesAsync(CancellationToken cancellationToken,
            DateTime fromDate,
            DateTime toDate);

        /// <summary>
        /// This call returns synchronously, and the content is read through the IDocument's own
        /// stream method.
        /// </summary>
        IDocument GetPayslipDocument(Payslip payslip);
    }
}
