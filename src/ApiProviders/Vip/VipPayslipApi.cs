/*
 * Lists the employee's payslips and opens them as PDF documents. GetPayslipEntriesAsync fetches
 * normal and consolidated payslips for a period in parallel and joins the lists. It maps each onto
 * a stored Payslip with the same id and type when one exists, and onto a new one otherwise.
 * GetPayslipDocument wraps a payslip in a document that downloads the PDF only when its stream is
 * opened.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MivoTro.Enums;
using MivoTro.ExtensionMethods;
using MivoTro.Interfaces;
using MivoTro.Models;
using MivoTro.Utility;

namespace MivoTro.ApiProviders.Vip
{
    public partial class VipApiProvider
    {
        private class VipPayslipApi : IPayslipApi
        {

            /// <summary>
            /// Autofac delegate factory. The caller supplies the session and the container injects
            /// the data store.
            /// </summary>
            public delegate VipPayslipApi Factory(VipSession session);

            private readonly IDataStore _dataStore;
            private readonly VipSession _session;

            public VipPayslipApi(IDataStore dataStore, VipSession session)
            {
                _dataStore = dataStore;
                _session = session;
            }

            /// <summary>
            /// Same parsing as the leave access right, for ViewPayslip: 1 gives Full, 2 gives Read,
            /// and anything else gives None.
            /// </summary>
            public async Task<AccessRightFlags> GetPayslipAccessRightAsync(CancellationToken cancellationToken)
            {
                var vrAccess = await _session.HttpGetAsync("api/public/GetEmployeeAccess/ViewPayslip", cancellationToken).GetResultAsync();

                if(int.TryParse(vrAccess, out int vrAccessInt))
                {
                    return ConvertVipAccessRightToAccessRightFlags((VipAccessRight)vrAccessInt);
                }
                else
                {
                    return AccessRightFlags.None;
                }
            }

            public async Task<List<Models.Payslip>> GetPayslipEntriesAsync(CancellationToken cancellationToken, DateTime fromDate, DateTime toDate)
            {
                // The two queries differ only in type; the space in Consolidated Payslips is
                // pre-encoded as %20.
                var getNormalPayslipsTask = _session.HttpGetAsync("api/payslips/?from=" + fromDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "&to=" + toDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "&type=Payslips", cancellationToken).GetResultAsync<List<DtoVipPayslip>>();
                
                var getConsolidatedPayslipsTask = _session.HttpGetAsync("api/payslips/?from=" + fromDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "&to=" + toDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "&type=Consolidated%20Payslips", cancellationToken).GetResultAsync<List<DtoVipPayslip>>();
                
                // A failure of either query fails the whole call. A null result from either one
                // adds nothing to the combined list.
                await Task.WhenAll(getNormalPayslipsTask, getConsolidatedPayslipsTask);
                var vipPayslipList = new List<DtoVipPayslip>();
                if (getNormalPayslipsTask.Result != null)
                {
                    vipPayslipList.AddRange(getNormalPayslipsTask.Result); //Conbine all the payslip into the payslip list
                }
                if (getConsolidatedPayslipsTask.Result != null)
                {
                    vipPayslipList.AddRange(getConsolidatedPayslipsTask.Result); //Conbine all the payslip into the payslip list
                }

                // Only stored payslips whose Period lies between fromDate and toDate, inclusive at
                // both ends, are candidates for reuse. The query is lazy, so the filter is
                // re-applied for every server payslip in the loop.
                var localPayslipEntries = _dataStore.GetEmployeePayslips(_session.Id).Where(payslip => payslip.Period >= fromDate && payslip.Period <= toDate);
                var payslipEntries = new List<Models.Payslip>();
                foreach (var serverPayslip in vipPayslipList) //Convert the VIP paystlip into our local paystlip list
                {
                    await Task.Yield();
                    // PayslipType arrives as an array and is stored as one comma-joined string;
                    // e.g. ["A","B"] becomes A,B, and a null array becomes an empty string.
                    string serverPayslipType = string.Join(",", serverPayslip.PayslipType?.ToList() ?? new List<string>());                    
                    // Matching uses both the server id and the joined type, so the same id under
                    // two types yields two separate entries.
                    var payslip = localPayslipEntries.FirstOrDefault(d => d.PayslipID == serverPayslip.Id && d.PayslipType == serverPayslipType) ?? new Models.Payslip
                    {
                        SessionId = _session.Id,
                        UserID = _session.UserId
                    };

                    payslip.PayslipID = serverPayslip.Id;
                    payslip.Company = serverPayslip.Company;
                    payslip.Employee = serverPayslip.Employee;
                    payslip.Period = serverPayslip.Period;
                    payslip.Description = serverPayslip.Description;
                    payslip.PayRun = serverPayslip.PayRun;
                    payslip.Type = serverPayslip.Type;
                    payslip.PayslipType = serverPayslipType;

                    payslipEntries.Add(payslip);
                }

                return payslipEntries; //Return the our localized payslippslipEntries
            }

            /// <summary>
            /// No request is made until the document's stream is opened.
            /// </summary>
            public IDocument GetPayslipDocument(Models.Payslip payslip)
            {
                return new VipPayslipDocument(_session, payslip);
            }

            #region Data Transfer Object classes
            private class DtoVipPayslip
            {
                public int Id { get; set; }
                public string Company { get; set; }
                public string Employee { get; set; }
                public DateTime Period { get; set; }
                public string PayRun { get; set; }
                public string Type { get; set; }
                public string Description { get; set; }
                public string[] PayslipType { get; set; }
            }
            #endregion

            #region Visitor classes
            /// <summary>
            /// Copies the payslip's id and type when constructed, so later edits to the Payslip do
            /// not change what is downloaded.
            /// </summary>
            private class VipPayslipDocument : IDocument
            {
                private readonly VipSession _session;
                private readonly int _serverPayslipId;
                private readonly string _payslipType;

                public string Name { get; private set; }

                public string Extension { get; private set; }

                public string ContentType { get; private set; }

                public VipPayslipDocument(VipSession session, Models.Payslip payslip)
                {
                    _session = session;
                    _serverPayslipId = payslip.PayslipID;
                    _payslipType = payslip.PayslipType;
                    // The file name is the trimmed pay run, then the period as yyyyMMdd, then
                    // .pdf. A null PayRun leaves just the date and the extension.
                    Name = payslip.PayRun?.Trim() + payslip.Period.ToString("yyyyMMdd") + ".pdf";
                    ContentType = "application/pdf";
                    Extension = ".pdf";
                }

                public async Task<System.IO.Stream> OpenReadStreamAsync(CancellationToken cancellationToken)
                {
                    // EscapeUriString escapes characters such as spaces but keeps reserved
                    // separators, so a joined type like A,B keeps its comma in the query.
                    var response = await _session.HttpGetAsync(Uri.EscapeUriString($"api/payslips/{_serverPayslipId}.pdf?type={_payslipType}")
                        , HttpCompletionOption.ResponseHeadersRead
                        , cancellationToken);

                    // The response is not disposed here; it is handed to DownloadStream with its
                    // content stream and the connection manager.
                    return new DownloadStream(_session.ServerConnectionMgr, response, await response.Content.ReadAsStreamAsync());
                }
            }
            #endregion
        }
    }
}
