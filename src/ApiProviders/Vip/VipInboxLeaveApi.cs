/*
 * Backs the manager's leave-approval inbox. It downloads pending approval items, merges them with
 * inbox entries already in the data store, adds transaction details to each, lists and opens their
 * attachments, and sends approve, decline and resubmit actions to the workflow. GetItemsAsync is
 * the entry point; it reuses stored InboxLeave objects matched by LeaveTransactionID, so their
 * local properties stay on the same object across a refresh. It starts one detail request per
 * item, and these run concurrently. Attachment listing picks one of two endpoints by host version,
 * and the JSON it keeps in SourceInfo is what GetAttachmentDocument later reads to download the
 * file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MivoTro.Enums;
using MivoTro.ExtensionMethods;
using MivoTro.Interfaces;
using MivoTro.Models;
using static MivoTro.Services.DocumentService;
using MivoTro.Utility;

namespace MivoTro.ApiProviders.Vip
{
    public partial class VipApiProvider
    {
        /// <summary>
        /// Every request goes through the session, so each one first passes the host version check.
        /// </summary>
        private class VipInboxLeaveApi : IInboxApi<InboxLeave>
        {
            /// <summary>
            /// Autofac delegate factory. The caller supplies the session and the container injects
            /// the data store.
            /// </summary>
            public delegate VipInboxLeaveApi Factory(VipSession session);

            private readonly IDataStore _dataStore;
            private readonly VipSession _session;

            public VipInboxLeaveApi(IDataStore dataStore, VipSession session)
            {
                _dataStore = dataStore;
                _session = session;
            }

            /// <summary>
            /// Replaces the summary text set in GetItemsAsync with a fuller one. When transaction
            /// details come back it also sets Comment and starts the text with the reference number
            /// and a blank line. It then always appends the submitted date, process id and status.
            /// It runs concurrently with the same call for other items, and each call writes only
            /// to its own InboxLeave.
            /// </summary>
            private async Task UpdateExtraInfos(CancellationToken cancellationToken, InboxLeave leave)
            {
                var extraInformation = new System.Text.StringBuilder();

                // The path uses the employee and process ids; e.g. employee 12 and process 345
                // give api/leave/getLeaveTransactionDetail/12/345.
                var extraInfo = await _session.HttpGetAsync($"api/leave/getLeaveTransactionDetail/{leave.EmployeeID}/{leave.ProcessID}",cancellationToken).GetResultAsync<DtoVipLeaveTransactionDetail>();
                // A null result skips the reference number and Comment, so Comment keeps whatever
                // the reused or new object already had.
                if (extraInfo != null)
                {
                    leave.Comment = extraInfo.Comment;
                    extraInformation.AppendLine($"Reference No.: {extraInfo.ReferenceNumber}");
                    extraInformation.AppendLine();
                    
                }

                // The dd MMM yyyy pattern is formatted with the current culture, so the month
                // abbreviation follows the device language.
                extraInformation.AppendLine($"Date Submitted: {leave.DateSubmitted.ToString("dd MMM yyyy") ?? "-"}");
                extraInformation.AppendLine($"Workflow Process ID: {leave.ProcessID.ToString() ?? "-"}");
                extraInformation.AppendLine($"Workflow Process Status: {leave.ProcessStatus ?? "-"}");
                // Overwrites the interim summary that GetItemsAsync assigned before starting this
                // call.
                leave.ExtraInformation = extraInformation.ToString();
            }

            /// <summary>
            /// Fetches pending approval items and maps each onto an InboxLeave keyed by
            /// LeaveTransactionID. It waits for every detail lookup before returning the distinct
            /// items.
            /// </summary>
            public async Task<IList<InboxLeave>> GetItemsAsync(CancellationToken cancellationToken)
            {
                // Rows that share a LeaveTransactionID are folded into one InboxLeave below, with
                // later rows overwriting the fields set by earlier ones.
                var vipApprovalLeaveItems = await _session.HttpGetAsync("api/inbox/getInboxLeaveApprovalItems", cancellationToken).GetResultAsync<List<VipApprovalItemLeave>>();

                var leaveItemsLut = new Dictionary<int, InboxLeave>();
                // Stored inbox entries for this session. A match by LeaveTransactionID is updated
                // in place rather than replaced.
                var localLeaveEntries = _dataStore.GetInboxLeaveEnteries(_session.Id);
                var extraInfoTasks = new List<Task>();
                foreach (var vipLeave in vipApprovalLeaveItems)
                {
                    // Returns null for an id not seen yet in this call, since InboxLeave is a
                    // reference type.
                    InboxLeave leave = leaveItemsLut.GetValueOrDefault(vipLeave.LeaveTransactionID);
                    if (leave == null)
                    {
                        // With no stored match, a new InboxLeave tagged with the session Id is
                        // used. If several stored entries share the id, FirstOrDefault takes the
                        // first.
                        leave = localLeaveEntries.FirstOrDefault(localLeave => localLeave.LeaveTransactionID == vipLeave.LeaveTransactionID) ?? new InboxLeave() {SessionId = _session.Id};
                        leaveItemsLut.Add(vipLeave.LeaveTransactionID, leave);
                    }

                    // Every server field is copied over, so for reused entries the server's values
                    // replace the stored ones for these properties.
                    leave.LeaveTransactionID = vipLeave.LeaveTransactionID;
                    leave.CancelTransactionID = vipLeave.CancelTransactionID;
                    leave.StepApproverID = vipLeave.StepApproverID;
                    leave.EntityCode = vipLeave.EntityCode;
                    leave.EmployeeCode = vipLeave.EmployeeCode;
                    leave.Title = vipLeave.Title;
                    leave.Initials = vipLeave.Initials;
                    leave.FirstName = vipLeave.FirstName;
                    leave.LastName = vipLeave.LastName;
                    leave.KnownAsName = vipLeave.KnownAsName;
                    leave.FromDate = vipLeave.FromDate;
                    leave.ToDate = vipLeave.ToDate;
                    leave.UnitsCapture = vipLeave.UnitsCapture;
                    leave.Available = vipLeave.Available;
                    leave.LeaveReason = vipLeave.LeaveReason;
                    leave.ProcessStatus = vipLeave.ProcessStatus;
                    leave.ProcessStatusID = vipLeave.ProcessStatusID;
                    leave.ProcessID = vipLeave.ProcessID;
                    leave.ApprovalMandatory = vipLeave.ApprovalMandatory;
                    leave.LeaveType = vipLeave.LeaveType;
                    leave.EmployeeID = vipLeave.EmployeeID;
                    leave.ParkExpiryDate = vipLeave.ParkExpiryDate;
                    leave.HasAttachments = vipLeave.HasAttachments;
                    leave.CanPark = vipLeave.CanPark;
                    leave.StepStatus = vipLeave.StepStatus;
                    leave.IsEscalated = vipLeave.IsEscalated;
                    leave.DateSubmitted = vipLeave.DateSubmitted;
                    leave.IsEscalation = vipLeave.IsEscalation;
                    leave.WorkflowBOID = vipLeave.WorkflowBOID;
                    leave.WorkflowTypeID = vipLeave.WorkflowTypeID;
                    leave.EntitlementUnits = vipLeave.EntitlementUnits;
                    leave.UnitsTaken = vipLeave.UnitsTaken;

                    // Interim summary shown until UpdateExtraInfos replaces it. It puts a blank
                    // line between the process id and the status, which the later version does
                    // not.
                    var extraInformation = new StringBuilder();
                    extraInformation.Append($"Date Submitted: {vipLeave.DateSubmitted.ToString("dd MMM yyyy") ?? "-"}");
                    extraInformation.AppendLine();
                    extraInformation.AppendLine($"Workflow Process ID: {vipLeave.ProcessID.ToString() ?? "-"}");
                    extraInformation.AppendLine();
                    extraInformation.AppendLine($"Workflow Process Status: {vipLeave.ProcessStatus ?? "-"}");
                    leave.ExtraInformation = extraInformation.ToString();

                    // The detail request starts here and is not awaited, so the requests for all
                    // items are in flight together. A duplicate transaction row starts a second
                    // request for the same InboxLeave.
                    extraInfoTasks.Add(UpdateExtraInfos(cancellationToken, leave));
                }

                // If any detail request fails, awaiting WhenAll throws, and the whole call fails
                // without returning the list.
                await Task.WhenAll(extraInfoTasks);


                // One entry per distinct LeaveTransactionID.
                return leaveItemsLut.Values.ToList();
            }

            public async Task<IEnumerable<InboxLeaveAttachment>> GetItemAttachmentListAsync(CancellationToken cancellationToken, InboxLeave inboxLeave)
            {
                if ((await _session.ServerConnectionInformant.GetVersionAsync(cancellationToken)) < new Version("17.2.3.0"))
                {
                    return await GetItemAttachmentListV1Async(cancellationToken, inboxLeave);                    
                }
                else
                {
                    return await GetItemAttachmentListV2Async(cancellationToken, inboxLeave);
                }
            }

            /// <summary>
            /// Version 1 listing: posts the process id with isApplication false and no step
            /// approver. The returned sequence is lazy, so the matching against stored attachments
            /// runs again each time the caller enumerates it, creating fresh objects for unmatched
            /// ones on every pass.
            /// </summary>
            private async Task<IEnumerable<InboxLeaveAttachment>> GetItemAttachmentListV1Async(CancellationToken cancellationToken, InboxLeave inboxLeave)
            {
                var attachmentSet = await _session.HttpPostAsync("api/content/getDocuments", cancellationToken, new DtoVipGetAttachmentListV1
                {
                    processID = inboxLeave.ProcessID,
                    isApplication = false,
                    stepApproverID = null
                }).GetResultAsync<DtoVipAttachmentSet>();

                if (attachmentSet != null)
                {
                    // Stored attachments for this inbox item, matched below by SourceDocId against
                    // the server's attachment ID.
                    var localLeaveAttachments = _dataStore.GetInboxLeaveAttachments(_session.Id, inboxLeave.Id);

                    // Only the dictionary's values are used; the integer keys play no part.
                    return attachmentSet.Values
                                        .Select(serverAttachment =>
                                        {
                                            var attachment = localLeaveAttachments.FirstOrDefault(localAttachment => localAttachment.SourceDocId == serverAttachment.ID);

                                            if (attachment == null)
                                            {
                                                attachment = new InboxLeaveAttachment()
                                                {
                                                    SessionId = _session.Id,
                                                    InboxLeaveId = inboxLeave.Id,
                                                };
                                            }

                                            attachment.SourceDocId = serverAttachment.ID;
                                            attachment.DocumentName = serverAttachment.FileName;
                                            // The whole server record is kept as JSON so
                                            // VipInboxAttachment can later read ID and FileName to
                                            // build the download path.
                                            attachment.SourceInfo = JsonConvert.SerializeObject(serverAttachment);

                                            return attachment;
                                        });
                }

                // A null set yields an empty array instead of null.
                return new InboxLeaveAttachment[0];
            }

            /// <summary>
            /// Version 2 listing: asks by related table, leave transaction id and category code,
            /// leaving entryPointTable and entryPointKey unset. The mapping below is the same as in
            /// version 1 and is lazy in the same way.
            /// </summary>
            private async Task<IEnumerable<InboxLeaveAttachment>> GetItemAttachmentListV2Async(CancellationToken cancellationToken, InboxLeave inboxLeave)
            {
                var attachmentSet = await _session.HttpPostAsync("api/content/getDocumentsCustom", cancellationToken, new DtoVipGetAttachmentListV2
                {
                    relatedTable = "LeaveTransaction",
                    relatedKey = inboxLeave.LeaveTransactionID,
                    contentCategoryTypeCode = "LEAVE"
                }).GetResultAsync<DtoVipAttachmentSet>();

                if (attachmentSet != null)
                {
                    var localLeaveAttachments = _dataStore.GetInboxLeaveAttachments(_session.Id, inboxLeave.Id);

                    return attachmentSet.Values
                                        .Select(serverAttachment =>
                                        {
                                            var attachment = localLeaveAttachments.FirstOrDefault(localAttachment => localAttachment.SourceDocId == serverAttachment.ID);

                                            if (attachment == null)
                                            {
                                                attachment = new InboxLeaveAttachment()
                                                {
                                                    SessionId = _session.Id,
                                                    InboxLeaveId = inboxLeave.Id,
                                                };
                                            }

                                            attachment.SourceDocId = serverAttachment.ID;
                                            attachment.DocumentName = serverAttachment.FileName;
                                            attachment.SourceInfo = JsonConvert.SerializeObject(serverAttachment);

                                            return attachment;
                                        });
                }

                return new InboxLeaveAttachment[0];
            }

            /// <summary>
            /// No request is made here; the returned document downloads only when its stream is
            /// opened.
            /// </summary>
            public IDocument GetAttachmentDocument(InboxLeaveAttachment inboxAttachment)
            {
                return new VipInboxAttachment(_session, inboxAttachment.SourceInfo);
            }

            /// <summary>
            /// Approves via PUT, with the process, step approver, workflow object and workflow type
            /// ids in the path and the approver's comment in the body. A null or empty reply yields
            /// null. Any other reply text is returned as a successful response.
            /// </summary>
            public async Task<ApprovalItemResponse> SubmitApproveItemAsync(CancellationToken cancellationToken, InboxLeave item)
            {
                var message = await _session.HttpPutAsync($"api/workflow/approveStep/{item.ProcessID}/{item.StepApproverID}/{item.WorkflowBOID}/{item.WorkflowTypeID}", cancellationToken,
                    new DtoVipWorkflowComment { Comment = item.ApproverComment })
                    .GetResultAsync();

                if (string.IsNullOrEmpty(message))
                    return null;

                return new ApprovalItemResponse
                {
                    Success = true,
                    Message = message
                };
            }

            /// <summary>
            /// Same request shape as approval, but against declineStep. Here only a null reply
            /// yields null, so an empty reply still counts as success with an empty message.
            /// </summary>
            public async Task<ApprovalItemResponse> SubmitDeclineItemAsync(CancellationToken cancellationToken, InboxLeave item)
            {
                var message = await _session.HttpPutAsync($"api/workflow/declineStep/{item.ProcessID}/{item.StepApproverID}/{item.WorkflowBOID}/{item.WorkflowTypeID}", cancellationToken,
                    new DtoVipWorkflowComment { Comment = item.ApproverComment })
                    .GetResultAsync();

                if (message == null)
                    return null;

                return new ApprovalItemResponse
                {
                    Success = true,
                    Message = message
                };
            }

            /// <summary>
            /// Sends the step back through resubmitStepApprover, with the same path ids, body and
            /// null handling as decline.
            /// </summary>
            public async Task<ApprovalItemResponse> SubmitResubmitItemAsync(CancellationToken cancellationToken, InboxLeave item)
            {
                var message = await _session.HttpPutAsync($"api/workflow/resubmitStepApprover/{item.ProcessID}/{item.StepApproverID}/{item.WorkflowBOID}/{item.WorkflowTypeID}", cancellationToken,
                    new DtoVipWorkflowComment { Comment = item.ApproverComment })
                    .GetResultAsync();

                if (message == null)
                    return null;

                return new ApprovalItemResponse
                {
                    Success = true,
                    Message = message
                };
            }

            /// <summary>
            /// Reassignment is not offered by this provider; the call always throws
            /// NotSupportedException.
            /// </summary>
            public Task<ApprovalItemResponse> SubmitReassignItemAsync(CancellationToken cancellationToken, InboxLeave item)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Gets the permission settings so the application knows when to display the link to the reassign or resubmit pages
            /// </summary>
            /// <param name="cancellationToken"></param>
            /// <returns></returns>
            public async Task<IEnumerable<AccessRight>> GetPermissionSetting(CancellationToken cancellationToken)
            {
                // Only canReSubmit becomes an access right, under the module name
                // InboxLeaveResubmit: true gives Full and false gives None. A null response yields
                // an empty list rather than an entry with None.
                var permissionSetting = await _session.HttpGetAsync("api/inbox/getCanReassignAndCanReSubmit", cancellationToken).GetResultAsync<DtoVipPermissionSetting>();

                var accessRight = new List<AccessRight>();

                if (permissionSetting != null)
                {
                    accessRight.Add(new AccessRight
                    {
                        SessionId = _session.Id,
                        ModuleName = "InboxLeaveResubmit",
                        Access = permissionSetting.canReSubmit ? AccessRightFlags.Full : AccessRightFlags.None
                    });
                }

                return accessRight;
            }



            #region Data Transfer Object classes
            /// <summary>
            /// Detail record for one transaction. UpdateExtraInfos reads Comment and
            /// ReferenceNumber from it.
            /// </summary>
            private class DtoVipLeaveTransactionDetail
            {
                public string[] AddtionalInfoMessages { get; set; }
                public bool AllowReassign { get; set; }
                public bool AllowResubmit { get; set; }
                public int AMPMOptionType { get; set; }
                public int CancelTransactionID { get; set; }
                public bool CanPark { get; set; }
                public int EmployeeID { get; set; }
                public DateTime FromDate { get; set; }
                public bool HasCancelChild { get; set; }
                public IEnumerable<DtoVipLeaveDetailsItems> LeaveDetailsItems { get; set; }
                /// <summary>
                /// Leave Approval Transaction ID
                /// </summary>
                public int LeaveTransactionID { get; set; }
                public int LeaveTypeID { get; set; }
                public int LeaveReasonID { get; set; }
                public bool NoteReceived { get; set; }
                public bool OverrideUnits { get; set; }
                public string PayoutRate { get; set; }
                public int PayPeriodID { get; set; }
                public bool PayslipTransaction { get; set; }
                public int ProcessID { get; set; }
                public string ReferenceNumber { get; set; }
                public int StatusID { get; set; }
                public int StepApproverID { get; set; }
                public string Subject { get; set; }
                public DateTime ToDate { get; set; }
                public double UnitsAvailable { get; set; }
                public double UnitsCapture { get; set; }
                public double UnitsTaken { get; set; }
                public string WorkflowDisplay { get; set; }

                /// <summary>
                /// Extension Property
                /// </summary>
                public string Comment { get; set; }
            }

            private class DtoVipLeaveDetailsItems
            {
                public int ID { get; set; }
                public string LeaveDefDisplay { get; set; }
                public int LeaveDefID { get; set; }
                public string PayPeriodDescription { get; set; }
                public int PayPeriodID { get; set; }
                public int UnitsAvailable { get; set; }
                public int UnitsTaken { get; set; }
            }

            /// <summary>
            /// Request body for approve, decline and resubmit, carrying the approver's comment.
            /// </summary>
            private class DtoVipWorkflowComment
            {
                public string Comment { get; set; }
            }

            private class DtoVipWorkflowResponse
            {
                public string Response { get; set; }
            }

            private class DtoVipPermissionSetting
            {
                public bool canReAssign { get; set; }
                public bool canReSubmit { get; set; }
            }

            /// <summary>
            /// Body for the version 1 listing. The camel-case property names are written as they
            /// stand into the JSON keys.
            /// </summary>
            private class DtoVipGetAttachmentListV1
            {
                public int processID { get; set; }
                public int? stepApproverID { get; set; }
                public bool isApplication { get; set; }
            }

            /// <summary>
            /// Body for the version 2 listing. GetItemAttachmentListV2Async sets relatedTable,
            /// relatedKey and contentCategoryTypeCode.
            /// </summary>
            private class DtoVipGetAttachmentListV2
            {
                public string relatedTable { get; set; }
                public int relatedKey { get; set; }
                public string entryPointTable { get; set; }
                public string entryPointKey { get; set; }
                public string contentCategoryTypeCode { get; set; }
            }

            /// <summary>
            /// The server returns the attachments as a JSON object whose keys parse as integers,
            /// and Newtonsoft.Json reads that object into this dictionary.
            /// </summary>
            private class DtoVipAttachmentSet: Dictionary<int, DtoVipAttachment>
            {
            }

            /// <summary>
            /// Server record for one attachment. It is serialized whole into SourceInfo and read
            /// back by VipInboxAttachment.
            /// </summary>
            private class DtoVipAttachment
            {
                public int ID { get; set; }
                public string FileName { get; set; }
                public int EntityID { get; set; }
                public bool HasBeenActioned { get; set; }
                public int UserID { get; set; }
            }

            /// <summary>
            /// Downloadable attachment rebuilt from the SourceInfo JSON. Name is the stored file
            /// name, and Extension from DocumentBase goes into the download path.
            /// </summary>
            private class VipInboxAttachment : DocumentBase
            {
                private DtoVipAttachment _vipAttachment;
                private VipSession _session;

                public VipInboxAttachment(VipSession session, string sourceInfo)
                {
                    _session = session;
                    // SourceInfo is deserialized and read right away, so a null or malformed value
                    // makes the constructor throw.
                    _vipAttachment = JsonConvert.DeserializeObject<DtoVipAttachment>(sourceInfo);

                    Name = _vipAttachment.FileName;
                }

                /// <summary>
                /// Requests the file with ResponseHeadersRead so the body can be streamed. The id,
                /// file name and extension are URL-escaped path segments; e.g. a space in the name
                /// becomes %20.
                /// </summary>
                public override async Task<System.IO.Stream> OpenReadStreamAsync(CancellationToken cancellationToken)
                {
                    var response = await _session.HttpGetAsync($"api/content/getFileFromServer/{_vipAttachment.ID}/{Uri.EscapeDataString(_vipAttachment.FileName)}/{Uri.EscapeDataString(Extension)}"
                                                 , HttpCompletionOption.ResponseHeadersRead
                                                 , cancellationToken);

                    // The response is not disposed here. It is handed to DownloadStream together
                    // with its content stream and the session's connection manager.
                    return new DownloadStream(_session.ServerConnectionMgr, response, await response.Content.ReadAsStreamAsync());
                }
            }

            /// <summary>
            /// One row of getInboxLeaveApprovalItems; GetItemsAsync copies every property onto
            /// InboxLeave.
            /// </summary>
            private class VipApprovalItemLeave
            {
                public int LeaveTransactionID { get; set; }
                public int CancelTransactionID { get; set; }
                public int StepApproverID { get; set; }
                public string EntityCode { get; set; }
                public string EmployeeCode { get; set; }
                public string Title { get; set; }
                public string Initials { get; set; }
                public string FirstName { get; set; }
                public string LastName { get; set; }
                public string KnownAsName { get; set; }
                public DateTime FromDate { get; set; }
                public DateTime ToDate { get; set; }
                public double UnitsCapture { get; set; }
                public double Available { get; set; }
                public string LeaveReason { get; set; }
                public string ProcessStatus { get; set; }
                public int ProcessStatusID { get; set; }
                public int ProcessID { get; set; }
                public string ApprovalMandatory { get; set; }
                public string LeaveType { get; set; }
                public int EmployeeID { get; set; }
                public DateTime ParkExpiryDate { get; set; }
                public bool HasAttachments { get; set; }
                public bool CanPark { get; set; }
                public string StepStatus { get; set; }
                public bool IsEscalated { get; set; }
                public DateTime DateSubmitted { get; set; }
                public bool IsEscalation { get; set; }
                public int WorkflowBOID { get; set; }
                public int WorkflowTypeID { get; set; }
                public string EntitlementUnits { get; set; }
                public double UnitsTaken { get; set; }
            }

            #endregion
        }
    }
}
