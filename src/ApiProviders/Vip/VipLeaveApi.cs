using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using MivoTro.Enums;
using MivoTro.Exceptions;
using MivoTro.ExtensionMethods;
using MivoTro.Interfaces;
using MivoTro.Models;
using MivoTro.Utility;
using System.Collections;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace MivoTro.ApiProviders.Vip
{
    public partial class VipApiProvider
    {
        private class VipLeaveApi : ILeaveApi
        {
            /// <summary>
            /// Autofac delegate factory. The caller supplies the session and the container injects
            /// the data store.
            /// </summary>
            public delegate VipLeaveApi Factory(VipSession session);

            private readonly IDataStore _dataStore;
            private readonly VipSession _session;

            public VipLeaveApi(IDataStore dataStore, VipSession session)
            {
                _dataStore = dataStore;
                _session = session;
            }

            /// <summary>
            /// Returns the server's HoursPerDay as a decimal, with no rounding or conversion.
            /// </summary>
            public async Task<decimal> GetWorkHoursAsync(CancellationToken cancellationToken)
            {
                var vipEmployeeHours = await _session.HttpGetAsync("api/public/GetEmployeeHours", cancellationToken).GetResultAsync<DtoVipEmployeeWorkHours>();

                return vipEmployeeHours.HoursPerDay;
            }

            /// <summary>
            /// Asks for the CreateLeaveWorkflowItem right and parses the reply text as an integer.
            /// A reply of 1 gives Full and 2 gives Read; 0, any other number, null or non-numeric
            /// text gives None.
            /// </summary>
            public async Task<AccessRightFlags> GetLeaveAccessRightAsync(CancellationToken cancellationToken)
            {
                var vrAccess = await _session.HttpGetAsync("api/public/GetEmployeeAccess/CreateLeaveWorkflowItem", cancellationToken).GetResultAsync();


                if (int.TryParse(vrAccess, out int vrAccessInt))
                {
                    return ConvertVipAccessRightToAccessRightFlags((VipAccessRight)vrAccessInt);
                }
                else
                {
                    return AccessRightFlags.None;
                }
            }

            /// <summary>
            /// Builds one LeaveType per distinct LeaveTypeID, in the order the server sends them.
            /// When several rows share a type, the later row's values overwrite the earlier ones on
            /// the same object.
            /// </summary>
            public async Task<List<LeaveType>> GetEmployeeLeaveTypesWithBalancesAsync(CancellationToken cancellationToken)
            {
                var vipEmployeeLeaveTypesWithBalances = await _session.HttpGetAsync("api/public/GetEmployeeLeaveTypesWithBalances/", cancellationToken).GetResultAsync<List<DtoVipEmployeeLeaveTypesWithBalances>>();

                var leaveTypes = new List<LeaveType>();
                var leaveTypeLut = new Dictionary<int, LeaveType>();

                foreach (var leaveBalance in vipEmployeeLeaveTypesWithBalances)
                {
                    var leaveType = leaveTypeLut.GetValueOrDefault(leaveBalance.LeaveTypeID);

                    if (leaveType == null)
                    {
                        leaveType = new LeaveType();
                        leaveTypeLut.Add(leaveBalance.LeaveTypeID, leaveType);

                        leaveTypes.Add(leaveType);
                    }

                    // Every field is reassigned on each row, which is how a later duplicate row
                    // wins.
                    leaveType.SessionId = _session.Id;
                    leaveType.UserId = _session.UserId;
                    leaveType.EmployeeId = leaveBalance.EmployeeID;
                    leaveType.LeaveTypeId = leaveBalance.LeaveTypeID;
                    leaveType.ShortDescription = leaveBalance.LeaveType;
                    leaveType.Description = leaveBalance.LeaveType;
                    leaveType.MandatoryLeaveReason = leaveBalance.MandatoryLeaveReason;
                    leaveType.Accrued = leaveBalance.Accrued;
                    leaveType.Adjustment = leaveBalance.Adjustment;
                    // Balance and ActualUnitsAvailable are both set from the server's
                    // ActualUnitsAvailable.
                    leaveType.Balance = leaveBalance.ActualUnitsAvailable;
                    leaveType.EntitlementUnits = leaveBalance.EntitlementUnits;
                    leaveType.IsSickLeave = leaveBalance.SickLeave;
                    leaveType.CountFullDay = leaveBalance.CountFullDay;
                    leaveType.IsCalendarDays = leaveBalance.CalendarDays;
                    leaveType.ActualUnitsAvailable = leaveBalance.ActualUnitsAvailable;
                    leaveType.UnprocessUnitsTaken = leaveBalance.UnprocessedUnitsTaken;
                }

                return leaveTypes;
            }

            /// <summary>
            /// Works like GetEmployeeLeaveTypesWithBalancesAsync, but also fetches the leave type
            /// definitions in parallel to add the code and capture units. It also asks, per type,
            /// whether a document may be attached when applying. Which types appear and in what
            /// order comes from the balances call alone: a definition with no balance row is
            /// ignored.
            /// </summary>
            public async Task<List<LeaveType>> GetLeaveTypesAsync(CancellationToken cancellationToken)
            {
                var getLeaveTypesWithBalancesTask = _session.HttpGetAsync("api/public/GetEmployeeLeaveTypesWithBalances/", cancellationToken).GetResultAsync<List<DtoVipEmployeeLeaveTypesWithBalances>>();
                var getLeaveTypesTask = _session.HttpGetAsync("api/public/GetLeaveType/", cancellationToken).GetResultAsync<List<DtoVipLeaveType>>();
                // Both requests run concurrently; if either fails, WhenAll throws and no list is
                // built. Reading Result afterwards does not block, because both tasks have
                // completed.
                await Task.WhenAll(getLeaveTypesWithBalancesTask, getLeaveTypesTask);

                var taskList = new List<Task>();
                var leaveTypes = new List<LeaveType>();
                var leaveTypeLut = new Dictionary<int, LeaveType>();

                foreach (var vipLeaveBalance in getLeaveTypesWithBalancesTask.Result)
                {
                    await Task.Yield();
                    var leaveType = leaveTypeLut.GetValueOrDefault(vipLeaveBalance.LeaveTypeID);

                    if (leaveType == null)
                    {
                        leaveType = new LeaveType();
                        leaveTypeLut.Add(vipLeaveBalance.LeaveTypeID, leaveType);

                        leaveTypes.Add(leaveType);
                    }

                    leaveType.SessionId = _session.Id;
                    leaveType.UserId = _session.UserId;
                    leaveType.EmployeeId = vipLeaveBalance.EmployeeID;
                    leaveType.LeaveTypeId = vipLeaveBalance.LeaveTypeID;
                    leaveType.ShortDescription = vipLeaveBalance.LeaveType;
                    leaveType.Description = vipLeaveBalance.LeaveType;
                    leaveType.MandatoryLeaveReason = vipLeaveBalance.MandatoryLeaveReason;
                    leaveType.Accrued = vipLeaveBalance.Accrued;
                    leaveType.Adjustment = vipLeaveBalance.Adjustment;
                    leaveType.Balance = vipLeaveBalance.ActualUnitsAvailable;
                    leaveType.EntitlementUnits = vipLeaveBalance.EntitlementUnits;
                    leaveType.IsSickLeave = vipLeaveBalance.SickLeave;
                    leaveType.CountFullDay = vipLeaveBalance.CountFullDay;
                    leaveType.IsCalendarDays = vipLeaveBalance.CalendarDays;
                    leaveType.ActualUnitsAvailable = vipLeaveBalance.ActualUnitsAvailable;
                    leaveType.UnprocessUnitsTaken = vipLeaveBalance.UnprocessedUnitsTaken;
                    // Starts the attachment check without awaiting it, so all checks run together
                    // and are awaited near the end. A duplicate LeaveTypeID starts a second check
                    // on the same object.
                    taskList.Add(UpdateAllowApplicationAttachmentFlag(cancellationToken, leaveType));
                }

                foreach (var vipLeaveType in getLeaveTypesTask.Result)
                {
                    await Task.Yield();
                    var leaveType = leaveTypeLut.GetValueOrDefault(vipLeaveType.LeaveTypeID);

                    // Definitions without a matching balance row are skipped.
                    if (leaveType != null)
                    {
                        leaveType.SessionId = _session.Id;
                        leaveType.UserId = _session.UserId;
                        leaveType.LeaveTypeCode = vipLeaveType.Code;
                        switch (vipLeaveType.CaptureUnits)
                        {
                            case "D": // Whole Days
                                leaveType.UnitsDescription = "Days";
                                break;
                            case "H": // Whole Hours
                                leaveType.UnitsDescription = "Hours";
                                break;
                            case "I":
                                leaveType.UnitsDescription = "Days";
                                break;
                            case "U":
                                leaveType.UnitsDescription = "Hours";
                                break;
                        }
                        leaveType.CaptureUnits = vipLeaveType.CaptureUnits;
                    }
                }

                // AllowApplicationAttachment is settled on every returned type only after this
                // wait. One failing check fails the whole call.
                await Task.WhenAll(taskList);

                return leaveTypes;
            }

            /// <summary>
            /// Lists the reasons for one leave type, stamping each with the leaveTypeId passed in.
            /// A null response returns an empty list.
            /// </summary>
            public async Task<List<LeaveReason>> GetLeaveReasonsAsync(CancellationToken cancellationToken, int leaveTypeId)
            {
                var leaveReasons = new List<LeaveReason>();

                var vipLeaveReasons = await _session.HttpGetAsync($"api/public/GetLeaveReason/{leaveTypeId}", cancellationToken).GetResultAsync<List<DtoVipLeaveReason>>();

                if (vipLeaveReasons != null)
                {
                    foreach (var reason in vipLeaveReasons)
                    {
                        await Task.Yield();
                        leaveReasons.Add(new LeaveReason
                        {
                            SessionId = _session.Id,
                            UserId = _session.UserId,
                            LeaveTypeId = leaveTypeId,
                            LeaveReasonId = reason.LeaveReasonId,
                            LeaveReasonCode = reason.LeaveReasonCode,
                            Description = reason.Description
                        });
                    }
                }

                return leaveReasons;
            }

            /// <summary>
            /// Reads the leave history between optional dates and returns one LeaveApplication per
            /// server row, reusing stored ones where they match. A missing bound is sent as the
            /// literal text null in the path; e.g. no dates gives
            /// api/public/getLeaveHistoryAll/null/null.
            /// </summary>
            public async Task<List<LeaveApplication>> GetLeaveEntriesAsync(CancellationToken cancellationToken, DateTime? fromDate, DateTime? toDate)
            {
                StringBuilder requestBuilder = new StringBuilder("api/public/getLeaveHistoryAll");
                // Dates use yyyy-MM-dd with the invariant culture, so the path does not depend on
                // device settings.
                requestBuilder.AppendFormat("/{0}", fromDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "null");
                requestBuilder.AppendFormat("/{0}", toDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "null");
                var serverLeaves = await _session.HttpGetAsync(requestBuilder.ToString(), cancellationToken).GetResultAsync<List<DtoVipLeaveHistoryAll>>();
                

                var localLeaveEntries = _dataStore.GetLeaveApplications(_session.Id);
                var leaveEntries = new List<LeaveApplication>();
                foreach (var serverLeave in serverLeaves)
                {
                    await Task.Yield();

                    // A stored application matches only when both the reference number and the
                    // transaction id agree; otherwise a new object is created.
                    var leave = localLeaveEntries.FirstOrDefault(d => d.ReferenceNumber == serverLeave.ReferenceNumber && d.LeaveTransactionID == serverLeave.LeaveTransactionID);
                    if (leave == null)
                    {
                        // New entries start with UnitsOverridden true. If such an object is later
                        // passed to SubmitLeaveApplicationAsync, its UnitsCapture is sent instead
                        // of 0.
                        leave = new LeaveApplication
                        {
                            SessionId = _session.Id,
                            UserId = _session.UserId,
                            UnitsOverridden = true,
                        };
                    }
                    // Overwrites the server-owned fields and recomputes State from ProcessStatus.
                    UpdateLeaveValuesFromServer(leave, serverLeave);
                    leaveEntries.Add(leave);
                }
                return leaveEntries;
            }

            /// <summary>
            /// Posts the application with the ignore-warnings flag in the path, where bool
            /// formatting renders it as True or False. State is set from the outcome: success
            /// without exceptions gives ApplicationSuccess plus a status refresh, success with
            /// exceptions gives ApplicationWarning, and failure gives ApplicationError. The
            /// server's exceptions are returned as LeaveException items in the warning and error
            /// cases.
            /// </summary>
            public async Task<LeaveApplicationResponse> SubmitLeaveApplicationAsync(CancellationToken cancellationToken, LeaveApplication leaveApplication, bool igoreWarnings)
            {
                // UnitsCapture goes out as the captured value only when UnitsOverridden is set;
                // e.g. 1.5 overridden units are sent as 1.5, otherwise 0 is sent.
                var response = await _session.HttpPostAsync($"api/public/ApplyLeave/{igoreWarnings}", cancellationToken, new DtoVipApplyLeaveInfo
                {
                    ReferenceNumber = leaveApplication.ReferenceNumber,
                    LeaveTypeId = leaveApplication.LeaveTypeID,
                    FromDate = leaveApplication.StartDate,
                    ToDate = leaveApplication.EndDate,
                    UnitsCapture = (leaveApplication.UnitsOverridden)? leaveApplication.UnitsCapture : 0,
                    Comment = leaveApplication.Comments,
                    LeaveReasonId = leaveApplication.LeaveReasonID
                }).GetResultAsync<DtoVipResponseResult>();

                // Example: Success true with two exceptions sets ApplicationWarning here, skips
                // the block below, and returns both exceptions as LeaveException items.
                if (response.Success && response.Exceptions != null && response.Exceptions.Any())
                {
                    leaveApplication.State = LeaveStatus.ApplicationWarning; // Submitted with warnings
                }

                if (response.Success)
                {
                    // Only a clean success stores the new transaction and process ids and
                    // refreshes the workflow status.
                    if (response.Exceptions == null || !response.Exceptions.Any())
                    {
                        leaveApplication.State = LeaveStatus.ApplicationSuccess;

                        if (response.Data != null)
                        {
                            leaveApplication.LeaveTransactionID = response.Data.transactionID;
                            leaveApplication.LeaveProcessID = response.Data.processID;

                            // Refreshes ProcessStatus, ProcessStatusDisplay and State from the new
                            // process id, so State may end up other than ApplicationSuccess.
                            await UpdateLeaveEntriesAsync(cancellationToken, new[] { leaveApplication });
                        }
                        else
                        {
                            // The exception is thrown after State was set to ApplicationSuccess on
                            // the passed object, and that change is not undone.
                            throw new ConnectorServiceException("No workflow information received." + Environment.NewLine + Environment.NewLine + "Please contact your admin.");
                        }
                    }
                }
                
                if (!response.Success)
                {
                    leaveApplication.State = LeaveStatus.ApplicationError; // Rejected
                }

                // Stays null, not an empty list, when the server sent no exceptions.
                List<LeaveException> leaveExceptions = null;
                if (response.Exceptions != null && response.Exceptions.Length > 0)
                {
                    leaveExceptions = response.Exceptions.Select(exception => new LeaveException
                    {
                        SessionId = _session.Id,
                        UserId = _session.UserId,
                        ReferenceNumber = leaveApplication.ReferenceNumber,
                        PropertyName = exception.PropertyName,
                        PropertyFriendlyName = exception.PropertyFriendlyName,
                        Message = exception.Message
                    }).ToList();
                }

                return new LeaveApplicationResponse()
                {
                    LeaveApplication = leaveApplication,
                    Exceptions = leaveExceptions
                };
            }

            /// <summary>
            /// Cancels through a PUT carrying the process id, transaction id and current
            /// ProcessStatus in the path. It does not look at the reply, then refreshes status. If
            /// the refreshed State is not Cancelled, the history for the leave's own dates is read
            /// again, and the row with the same transaction and process ids is copied onto the
            /// application.
            /// </summary>
            public async Task SubmitLeaveCancellationAsync(CancellationToken cancellationToken, LeaveApplication leaveApplication)
            {
                await _session.HttpPutAsync($"api/public/cancelLeaveTransaction/{leaveApplication.LeaveProcessID}/{leaveApplication.LeaveTransactionID}/{leaveApplication.ProcessStatus}", cancellationToken).GetResultAsync<DtoVipGeneralResponse>();

                // Uses CancellationToken.None, so this refresh is not cancelled even if the
                // caller's token fires after the PUT.
                await UpdateLeaveEntriesAsync(CancellationToken.None, new[] { leaveApplication });

                if (leaveApplication.State != LeaveStatus.Cancelled)
                {
                    // Retrieve the cancel transaction
                    string requestCancelTransaction = $"api/public/getLeaveHistoryAll/" + leaveApplication.StartDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "/" + leaveApplication.EndDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    var serverLeaves = await _session.HttpGetAsync(requestCancelTransaction.ToString(), cancellationToken).GetResultAsync<List<DtoVipLeaveHistoryAll>>();
                    // Matches on both ids, so other rows in the same date range are ignored.
                    var serverLeave = serverLeaves.FirstOrDefault(leave => leave.LeaveTransactionID == leaveApplication.LeaveTransactionID && leave.ProcessID == leaveApplication.LeaveProcessID);
                    UpdateLeaveValuesFromServer(leaveApplication, serverLeave);
                }
            }

            /// <summary>
            /// Refreshes many applications with one POST of their process ids, then sets
            /// ProcessStatus, ProcessStatusDisplay and State on each. An empty input sends nothing.
            /// The lookup throws KeyNotFoundException if the reply omits a requested process id,
            /// and building it throws ArgumentException if the reply holds the same process id
            /// twice.
            /// </summary>
            public async Task UpdateLeaveEntriesAsync(CancellationToken cancellationToken, IEnumerable<LeaveApplication> leaveEntries)
            {
                var processIds = leaveEntries.Select(d => d.LeaveProcessID).ToArray();
                if (processIds.Length > 0)
                {
                    var workflowStatuses = await _session.HttpPostAsync("api/public/GetListWorkflowStatusFromProcessID", cancellationToken, processIds).GetResultAsync<List<DtoVipWorkflowStatus>>();
                    if (workflowStatuses != null)
                    {
                        var statusLut = new Dictionary<int, DtoVipWorkflowStatus>();
                        foreach (var status in workflowStatuses)
                        {
                            await Task.Yield();
                            statusLut.Add(status.ProcessID, status);
                        }

                        foreach (var leave in leaveEntries)
                        {
                            await Task.Yield();
                            var status = statusLut[leave.LeaveProcessID];
                            leave.ProcessStatus = status.ProcessStatus;
                            leave.ProcessStatusDisplay = status.StatusDisplay;
                            leave.State = RetrieveLeaveState(status.ProcessStatus);
                        }
                    }
                }
            }
            
            public async Task UploadAttachmentAsync(CancellationToken cancellationToken, LeaveApplication leaveApplication, System.IO.Stream attachmentStream, string filename, string contentType)
            {
                if ((await _session.ServerConnectionInformant.GetVersionAsync(cancellationToken)) < new Version("17.2.3.0"))
                {
                    await UploadAttachmentV1Async(cancellationToken, leaveApplication.LeaveProcessID, attachmentStream, filename, contentType);
                }
                else
                {
                    await UploadAttachmentV2Async(cancellationToken, leaveApplication, attachmentStream, filename, contentType);
                }
            }

            private async Task UploadAttachmentV1Async(CancellationToken cancellationToken, int processId, System.IO.Stream attachmentStream, string filename, string contentType)
            {
                // Builds a two-part multipart form: a JSON part named model that says where the
                // file belongs, followed by the file part.
                var model = new StringContent(JsonConvert.SerializeObject(new DtoUploadAttachment
                {
                    ProcessId = processId,
                    IsApplication = false,
                }));
                model.Headers.Add("Content-Disposition", "form-data; name=\"model\"");
                // Removes the text/plain content type that StringContent sets by default, so the
                // model part goes out with only its Content-Disposition header.
                model.Headers.ContentType = null;

                var attachment = new MemoryStream();
                // The whole attachment is copied into memory synchronously, starting from the
                // stream's current position, before anything is sent.
                attachmentStream.CopyTo(attachment);
                var attachmentContent = new ByteArrayContent(attachment.ToArray());
                // The part name is the file name without its extension and filename is the full
                // name; e.g. scan.pdf gives name="scan"; filename="scan.pdf".
                attachmentContent.Headers.Add("Content-Disposition", "form-data; name=\"" + Path.GetFileNameWithoutExtension(filename) + "\"; filename=\"" + filename + "\"");
                attachmentContent.Headers.ContentType = new MediaTypeHeaderValue(contentType);

                var multipartFormData = new MultipartFormDataContent("-----------------------------7e0200296007fa");
                multipartFormData.Add(model);
                multipartFormData.Add(attachmentContent);

                // The reply text is awaited but not otherwise used.
                await _session.HttpPostAsync("api/content/postContent", multipartFormData, cancellationToken).GetResultAsync();
            }

            private async Task UploadAttachmentV2Async(CancellationToken cancellationToken, LeaveApplication leaveApplication, System.IO.Stream attachmentStream, string filename, string contentType)
            {
                // Version 2 metadata ties the file to the leave transaction, with a subject built
                // from the reference and the dates. E.g. reference R1 gives Ref No R1 -
                // From:yyyy/MM/dd To:yyyy/MM/dd, with both dates formatted by the invariant
                // culture.
                var model = new StringContent(JsonConvert.SerializeObject(new DtoUploadAttachmentV2
                {
                    relatedTable = "LeaveTransaction",
                    relatedKey = leaveApplication.LeaveTransactionID,
                    contentCategoryTypeCode = "LEAVE",
                    subject = "Ref No " + leaveApplication.ReferenceNumber + " - From:" + leaveApplication.StartDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)+" To:"+leaveApplication.EndDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture),
                }));
                model.Headers.Add("Content-Disposition", "form-data; name=\"model\"");
                model.Headers.ContentType = null;

                var attachment = new MemoryStream();
                attachmentStream.CopyTo(attachment);
                var attachmentContent = new ByteArrayContent(attachment.ToArray());
                attachmentContent.Headers.Add("Content-Disposition", "form-data; name=\"" + Path.GetFileNameWithoutExtension(filename) + "\"; filename=\"" + filename + "\"");
                attachmentContent.Headers.ContentType = new MediaTypeHeaderValue(contentType);

                var multipartFormData = new MultipartFormDataContent("---------------------------7e13421c141e54");
                multipartFormData.Add(model);
                multipartFormData.Add(attachmentContent);

                // Posts to postContentCustom; apart from the model, the request is built the same
                // way as in UploadAttachmentV1Async.
                await _session.HttpPostAsync("api/content/postContentCustom", multipartFormData, cancellationToken).GetResultAsync();
            }

            /// <summary>
            /// Asks the server whether a document input should be offered for this employee and
            /// leave type, and reads the reply as a JSON boolean.
            /// </summary>
            private async Task<bool> CheckCanAttachDocumentAsync(CancellationToken cancellationToken, int employeeId, int leaveTypeId, bool isApplication)
            {
                return await _session.HttpPostAsync("api/content/mustShowContentInput", cancellationToken, new DtoCanAttachDocument
                {
                    applicantID = employeeId,
                    itemID = leaveTypeId,
                    isApplication = isApplication,
                    workflowTypeID = 1
                }).GetResultAsync<bool>();
            }

            private async Task UpdateLeaveUnitsInfo(CancellationToken cancellationToken, LeaveType leaveType)
            {
                try
                {
                    var vipLeaveUnitsInfo = await _session.HttpPutAsync($"api/leave/getUnitsAvailableAndUnitsCapture/{_session.EmployeeId}/{leaveType.LeaveTypeId}", cancellationToken, new DtoVipGetUnitsAvailable
                    {
                        fromDate = null,
                        toDate = null
                    }).GetResultAsync<DtoVipLeaveUnitsInfo>();

                    if (vipLeaveUnitsInfo == null)
                    {
                        return;
                    }

                    leaveType.ActualUnitsAvailable = vipLeaveUnitsInfo.UnitsAvailable;
                }
                catch { }
            }

            /// <summary>
            /// Stores the answer for the application stage (isApplication true) on the LeaveType.
            /// GetLeaveTypesAsync calls it once per balance row.
            /// </summary>
            private async Task UpdateAllowApplicationAttachmentFlag(CancellationToken cancellationToken, LeaveType leaveType)
            {
                leaveType.AllowApplicationAttachment = await CheckCanAttachDocumentAsync(cancellationToken, _session.EmployeeId, leaveType.LeaveTypeId, isApplication: true);
            }            

            private async Task UpdateAllowProcessingAttachmentFlag(CancellationToken cancellationToken, LeaveType leaveType)
            {
                leaveType.AllowProcessingAttachment = await CheckCanAttachDocumentAsync(cancellationToken, _session.EmployeeId, leaveType.LeaveTypeId, isApplication: false);
            }

            /// <summary>
            /// Copies every server-owned field onto the local application. Local fields the server
            /// does not send, such as Comments and UnitsOverridden, are left untouched.
            /// </summary>
            private void UpdateLeaveValuesFromServer(LeaveApplication localLeave, DtoVipLeaveHistoryAll serverLeave)
            {
                localLeave.LeaveTransactionID = serverLeave.LeaveTransactionID;
                localLeave.LeaveTypeID = serverLeave.LeaveTypeID;
                localLeave.ReferenceNumber = serverLeave.ReferenceNumber;
                localLeave.StartDate = serverLeave.FromDate;
                localLeave.EndDate = serverLeave.ToDate;
                localLeave.Description = serverLeave.LeaveTypeDisplay;
                localLeave.UnitsCapture = serverLeave.UnitsCapture;
                localLeave.CanCancel = serverLeave.CanCancel;
                localLeave.LeaveProcessID = serverLeave.ProcessID;
                localLeave.ProcessStatus = serverLeave.ProcessStatus;
                localLeave.ProcessStatusDisplay = serverLeave.ProcessStatusDisplay;
                localLeave.State = RetrieveLeaveState(serverLeave.ProcessStatus);
            }

            /// <summary>
            /// Maps the numeric process status: 5 and 10 give Declined, 6 gives Cancelled, 12 and
            /// 18 give ApplicationError, and 17 and 19 give ApplicationWarning. Every other value
            /// from 1 to 19 gives ApplicationSuccess, and anything outside 1 to 19 returns 0.
            /// </summary>
            private int RetrieveLeaveState(int processStatus)
            {
                switch (processStatus)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                        return LeaveStatus.ApplicationSuccess;
                    case 5:
                        return LeaveStatus.Declined;
                    case 6:
                        return LeaveStatus.Cancelled;
                    case 7:
                    case 8:
                    case 9:
                        return LeaveStatus.ApplicationSuccess;
                    case 10:
                        return LeaveStatus.Declined;
                    case 11:
                        return LeaveStatus.ApplicationSuccess;
                    case 12:
                        return LeaveStatus.ApplicationError;
                    case 13:
                    case 14:
                    case 15:
                    case 16:
                        return LeaveStatus.ApplicationSuccess;
                    case 17:
                        return LeaveStatus.ApplicationWarning;
                    case 18:
                        return LeaveStatus.ApplicationError;
                    case 19:
                        return LeaveStatus.ApplicationWarning;
                    default:
                        return 0;
                }
            }

            #region Data Transfer Object classes
            /// <summary>
            /// Reply to ApplyLeave: Success says whether the application was accepted, Exceptions
            /// carries warnings or errors, and Data carries the new transaction and process ids.
            /// </summary>
            private class DtoVipResponseResult
            {
                public bool Success { get; set; }
                public DtoVipResponseInfo[] Exceptions { get; set; }
                public DtoVipResultData Data { get; set; }
            }

            /// <summary>
            /// One server message about a field, copied into a LeaveException.
            /// </summary>
            public class DtoVipResponseInfo
            {
                public string PropertyName { get; set; }
                public string PropertyFriendlyName { get; set; }
                public string Message { get; set; }
            }

            public class DtoVipResultData
            {
                public int transactionID { get; set; }
                public int processID { get; set; }
            }

            /// <summary>
            /// Model part of the version 1 upload.
            /// </summary>
            private class DtoUploadAttachment
            {
                public int ProcessId { get; set; }
                public bool IsApplication { get; set; }
            }

            private class DtoUploadAttachmentV2
            {
                public string relatedTable { get; set; }
                public int relatedKey { get; set; }                
                public string contentCategoryTypeCode { get; set; }
                public string subject { get; set; }

                public bool IsApplication { get; set; }
            }

            /// <summary>
            /// Body for mustShowContentInput; the camel-case property names become the JSON keys.
            /// </summary>
            private class DtoCanAttachDocument
            {
                public int applicantID { get; set; }
                public int itemID { get; set; }
                public bool isApplication { get; set; }
                public int workflowTypeID { get; set; }
            }

            /// <summary>
            /// ProcessStatus is the number RetrieveLeaveState maps. ProcessID is the key
            /// UpdateLeaveEntriesAsync uses to match statuses to applications.
            /// </summary>
            private class DtoVipWorkflowStatus
            {
                /// <summary>
                /// Gets or sets the current action status, and can be NEW, IN PROCESS, ESCALATED, COMPLETED, PARKED, DECLINED or RESUBMIT
                /// </summary>
                public int ProcessStatus { get; set; }

                /// <summary>
                /// Gets or sets the display string for ProcessStatus
                /// </summary>
                public string StatusDisplay { get; set; }
                public int ProcessID { get; set; }
            }

            private class DtoVipLeaveUnitsInfo
            {
                public decimal UnitsAvailable { get; set; }
                public decimal UnitsCapture { get; set; }
                public decimal UnitsTaken { get; set; }
            }

            private class DtoVipEmployeeWorkHours
            {
                public decimal HoursPerDay { get; set; }
            }

            private class DtoVipGetUnitsAvailable
            {
                public string fromDate { get; set; }
                public string toDate { get; set; }
            }

            #region GetEmployeeLeaveTypesWithBalances
            /// <summary>
            /// One balance row per leave type. Rows with the same LeaveTypeID are folded into one
            /// LeaveType.
            /// </summary>
            private class DtoVipEmployeeLeaveTypesWithBalances
            {
                public int EmployeeID { get; set; }
                public int LeaveTypeID { get; set; }
                public string LeaveType { get; set; }
                public bool MandatoryLeaveReason { get; set; }
                public decimal BalanceBroughtForward { get; set; }
                public decimal Accrued { get; set; }
                public decimal Adjustment { get; set; }
                public decimal BalanceSUM { get; set; }
                public decimal UnprocessedUnitsTaken { get; set; }
                public decimal PlannedUnitsTaken { get; set; }
                public decimal ActualUnitsAvailable { get; set; }
                public string EntitlementUnits { get; set; }
                public bool SickLeave { get; set; }
                public bool CountFullDay { get; set; }
                public bool CalendarDays { get; set; }
                public bool HideUnitsAvailableForESS { get; set; }
                public bool HideZeroUnitsAvailableForESS { get; set; }
            }
            #endregion

            #region GetLeaveHistoryAll
            /// <summary>
            /// One history row. ProcessStatus feeds RetrieveLeaveState, and ReferenceNumber
            /// together with LeaveTransactionID identifies a stored application.
            /// </summary>
            private class DtoVipLeaveHistoryAll
            {
                /// <summary>
                /// Primary Key
                /// </summary>
                public int LeaveTransactionID { get; set; }

                /// <summary>
                /// Leave Type
                /// </summary>
                public int LeaveTypeID { get; set; }

                /// <summary>
                /// Leave Type ShortDescription
                /// </summary>
                public string LeaveTypeDisplay { get; set; }

                /// <summary>
                /// Unique Reference Number
                /// </summary>
                public string ReferenceNumber { get; set; }

                /// <summary>
                /// From Date
                /// </summary>
                public DateTime FromDate { get; set; }

                /// <summary>
                /// To Date
                /// </summary>
                public DateTime ToDate { get; set; }

                /// <summary>
                /// Gets or sets the units that the employee has taken.
                /// </summary>
                public decimal UnitsTaken { get; set; }

                /// <summary>
                /// Gets or sets the units capture.
                /// </summary>
                public decimal UnitsCapture { get; set; }

                public int ProcessID { get; set; }

                /// <summary>
                /// Gets or sets the current action status, and can be NEW, IN PROCESS, ESCALATED, COMPLETED, PARKED, DECLINED or RESUBMIT
                /// </summary>
                public int ProcessStatus { get; set; }

                /// <summary>
                /// Gets or sets the display string for ProcessStatus
                /// </summary>
                public string ProcessStatusDisplay { get; set; }

                /// <summary>
                /// PrimaryKey
                /// </summary>
                public int LeaveReasonID { get; set; }

                /// <summary>
                /// Type Descrition
                /// </summary>
                public string LeaveReasonDisplay { get; set; }

                /// <summary>
                /// Foreign Key, Applicant ID
                /// </summary>
                public int EmployeeID { get; set; }

                /// <summary>
                /// Gets or sets the attachment count.
                /// </summary>
                public int AttachmentCount { get; set; }

                public bool CanCancel { get; set; }
            }
            #endregion

            #region GetLeaveReasons
            private class DtoVipLeaveReason
            {
                public int LeaveReasonId { get; set; }
                public string LeaveReasonCode { get; set; }
                public string Description { get; set; }
                public string ModelName { get; set; }
                public string[] FieldInfoMapping { get; set; }
                public bool IgnoreWarnings { get; set; }
            }
            #endregion

            #region GetLeaveTypes
            /// <summary>
            /// Leave type definition; GetLeaveTypesAsync reads LeaveTypeID, Code and CaptureUnits
            /// from it.
            /// </summary>
            private class DtoVipLeaveType
            {
                public int LeaveTypeID { get; set; }
                public string Code { get; set; }
                public string ShortDescription { get; set; }
                public string EntitlementUnits { get; set; }
                public string CaptureUnits { get; set; }
                public bool IsSickLeave { get; set; }
                public bool DenyUserCapture { get; set; }
                public bool HideForESS { get; set; }
                public bool MandatoryLeaveReason { get; set; }
                public bool HideUnitsAvailableForESS { get; set; }
                public bool CountFullDay { get; set; }
            }
            #endregion

            #region ApplyLeave
            /// <summary>
            /// Body of ApplyLeave. Both dates are written through VipDateConverter instead of
            /// Newtonsoft.Json's default ISO format.
            /// </summary>
            private class DtoVipApplyLeaveInfo
            {
                public string ReferenceNumber { get; set; }
                public int LeaveTypeId { get; set; }

                [JsonConverter(typeof(VipDateConverter))]
                public DateTime FromDate { get; set; }

                [JsonConverter(typeof(VipDateConverter))]
                public DateTime ToDate { get; set; }
                public decimal UnitsCapture { get; set; }
                public string Comment { get; set; }
                public int LeaveReasonId { get; set; }
                public string NoteReceived { get; set; }
                public string DoctorName { get; set; }
                public string PracticeNumber { get; set; }
            }

            /// <summary>
            /// Writes a date as two-digit day, full English month name and four-digit year, using
            /// the invariant culture. Reading goes through DateTime.Parse with the current culture.
            /// </summary>
            private class VipDateConverter : DateTimeConverterBase
            {
                public override object ReadJson(JsonReader reader, Type objectType,
               object existingValue, JsonSerializer serializer)
                {
                    return DateTime.Parse(reader.Value.ToString());
                }

                public override void WriteJson(JsonWriter writer, object value,
                    JsonSerializer serializer)
                {
                    writer.WriteValue(((DateTime)value).ToString("dd MMMM yyyy", CultureInfo.InvariantCulture));
                }
            }
            #endregion
            #endregion
        }
    }
}
