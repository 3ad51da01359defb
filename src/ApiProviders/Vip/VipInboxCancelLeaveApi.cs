using System;
using System.Collections.Generic;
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
        /// <summary>
        /// Inbox of leave cancellations awaiting this user's approval. Reassigning, listing
        /// attachments and opening attachments all throw NotSupportedException.
        /// </summary>
        private class VipInboxCancelLeaveApi : IInboxApi<InboxCancelledLeave>
        {
            public delegate VipInboxCancelLeaveApi Factory(VipSession session);

            private readonly VipSession _session;
            private readonly IDataStore _dataStore;

            public VipInboxCancelLeaveApi(VipApiProvider.VipSession session, IDataStore dataStore)
            {
                _session = session;
                _dataStore = dataStore;
            }

            /// <summary>
            /// Fetches the transaction detail for one item and rebuilds ExtraInformation from
            /// scratch. If the detail is null, only the last three lines are written and Comment
            /// and LeaveReason keep their old values. The dates use the current culture's month
            /// names in "dd MMM yyyy" form.
            /// </summary>
            private async Task UpdateExtraInfos(CancellationToken cancellationToken, InboxCancelledLeave leave)
            {
                var extraInformation = new System.Text.StringBuilder();

                var extraInfo = await _session.HttpGetAsync($"api/leave/getLeaveTransactionDetail/{leave.EmployeeID}/{leave.ProcessID}",cancellationToken).GetResultAsync<DtoVipLeaveTransactionDetail>();
                if (extraInfo != null)
                {
                    leave.Comment = extraInfo.Comment;

                    extraInformation.AppendLine($"Reference No.: {extraInfo.ReferenceNumber}");
                    extraInformation.AppendLine();

                    // The reason is looked up only among leave reasons already stored for this
                    // session and leave type. When no stored reason matches, LeaveReason stays as
                    // it was.
                    var leaveReason = _dataStore.GetLeaveReasonByLeaveType(_session.Id, extraInfo.LeaveTypeID)
                                                .FirstOrDefault(x => x.LeaveReasonId == extraInfo.LeaveReasonID);
                    if (leaveReason != null)
                    {
                        leave.LeaveReason = leaveReason.Description;                        
                    }
                }
                extraInformation.AppendLine($"Date Submitted: {leave.DateSubmitted.ToString("dd MMM yyyy") ?? "-"}");
                extraInformation.AppendLine($"Workflow Process ID: {leave.ProcessID.ToString() ?? "-"}");
                extraInformation.AppendLine($"Workflow Process Status: {leave.ProcessStatus ?? "-"}");
                leave.ExtraInformation = extraInformation.ToString();
            }

            /// <summary>
            /// Server rows are merged by WorkflowBOID. The first row with an id creates the item
            /// and fixes its position in the result, and later rows with the same id overwrite its
            /// fields. Items are always built fresh, never reused from the local store.
            /// </summary>
            public async Task<IList<InboxCancelledLeave>> GetItemsAsync(CancellationToken cancellationToken)
            {
                var vipApprovalLeaveItems = await _session.HttpGetAsync("api/inbox/getCancelledLeaveApprovalItems", cancellationToken)
                                                          .GetResultAsync<List<VipApprovalItemCancelLeave>>();

                var leaveItems = new List<InboxCancelledLeave>();
                var leaveItemsLut = new Dictionary<int, InboxCancelledLeave>();
                var extraInfoTasks = new List<Task>();

                foreach (var vipLeave in vipApprovalLeaveItems)
                {
                    // GetValueOrDefault returns null for an unseen WorkflowBOID, which triggers
                    // creation below.
                    var item = leaveItemsLut.GetValueOrDefault(vipLeave.WorkflowBOID);

                    if (item == null)
                    {
                        item = new InboxCancelledLeave();
                        leaveItemsLut.Add(vipLeave.WorkflowBOID, item);

                        leaveItems.Add(item);
                    }
                    item.SessionId = _session.Id;
                    item.StepApproverID = vipLeave.StepApproverID;
                    item.EntityCode = vipLeave.EntityCode;
                    item.EmployeeCode = vipLeave.EmployeeCode;
                    item.Title = vipLeave.Title;
                    item.Initials = vipLeave.Initials;
                    item.FirstName = vipLeave.FirstName;
                    item.LastName = vipLeave.LastName;
                    item.KnownAsName = vipLeave.KnownAsName;
                    item.FromDate = vipLeave.FromDate;
                    item.ToDate = vipLeave.ToDate;
                    item.ProcessStatus = vipLeave.ProcessStatus;
                    item.ProcessStatusID = vipLeave.ProcessStatusID;
                    item.ProcessID = vipLeave.ProcessID;
                    item.ApprovalMandatory = vipLeave.ApprovalMandatory;
                    item.TypeDescription = vipLeave.TypeDescription;
                    item.EmployeeID = vipLeave.EmployeeID;
                    item.ReAssignToId = vipLeave.ReAssignToId;
                    item.StepStatus = vipLeave.StepStatus;
                    item.StepID = vipLeave.StepID;
                    item.DateSubmitted = vipLeave.DateSubmitted;
                    item.WorkflowBOID = vipLeave.WorkflowBOID;
                    item.WorkflowTypeID = vipLeave.WorkflowTypeID;
                    item.EntitlementUnits = vipLeave.EntitlementUnits;
                    item.TotalUnits = vipLeave.TotalUnits;
                    item.AttachmentCount = vipLeave.AttachmentCount;
                    item.ApprovalStatus = vipLeave.ApprovalStatus;

                    // One detail request is started per server row, not per merged item. All the
                    // requests run concurrently.
                    extraInfoTasks.Add(UpdateExtraInfos(cancellationToken, item));
                }

                // WhenAll waits for every request. If any of them fails, the whole call fails with
                // that exception and no list is returned.
                await Task.WhenAll(extraInfoTasks);

                return leaveItems;
            }
                        
            /// <summary>
            /// The ids go in the path and the approver comment goes in the body. A null or empty
            /// server message returns null instead of a response, so a successful PUT with an empty
            /// body still gives the caller null.
            /// </summary>
            public async Task<ApprovalItemResponse> SubmitApproveItemAsync(CancellationToken cancellationToken, InboxCancelledLeave item)
            {
                var message = await _session.HttpPutAsync($"api/workflow/approveStep/{item.ProcessID}/{item.StepApproverID}/{item.WorkflowBOID}/{item.WorkflowTypeID}", cancellationToken, 
                    new DtoVipWorkflowComment{ Comment = item.ApproverComment })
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
            /// Same contract as approve: an empty message returns null. Only a non-empty message
            /// yields Success = true.
            /// </summary>
            public async Task<ApprovalItemResponse> SubmitDeclineItemAsync(CancellationToken cancellationToken, InboxCancelledLeave item)
            {
                var message = await _session.HttpPutAsync($"api/workflow/declineStep/{item.ProcessID}/{item.StepApproverID}/{item.WorkflowBOID}/{item.WorkflowTypeID}", cancellationToken,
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

            public Task<ApprovalItemResponse> SubmitReassignItemAsync(CancellationToken cancellationToken, InboxCancelledLeave item)
            {
                // Cancellations do not allows Reassignment
                throw new NotSupportedException();
            }

            /// <summary>
            /// Uses the same null-or-empty rule as approve and decline.
            /// </summary>
            public async Task<ApprovalItemResponse> SubmitResubmitItemAsync(CancellationToken cancellationToken, InboxCancelledLeave item)
            {
                var message = await _session.HttpPutAsync($"api/workflow/resubmitStepApprover/{item.ProcessID}/{item.StepApproverID}/{item.WorkflowBOID}/{item.WorkflowTypeID}", cancellationToken,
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

            public Task<IEnumerable<InboxLeaveAttachment>> GetItemAttachmentListAsync(CancellationToken cancellationToken, InboxCancelledLeave inboxItem)
            {
                throw new NotSupportedException();
            }


            public IDocument GetAttachmentDocument(InboxLeaveAttachment inboxAttachment)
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
                var permissionSetting = await _session.HttpGetAsync("api/inbox/getCanReassignAndCanReSubmit", cancellationToken).GetResultAsync<DtoVipPermissionSetting>();

                var accessRight = new List<AccessRight>();

                // A null server response yields an empty list, not an entry with None.
                if (permissionSetting != null)
                {
                    accessRight.Add(new AccessRight
                    {
                        SessionId = _session.Id,
                        ModuleName = "InboxCancelledLeaveResubmit",
                        Access = permissionSetting.canReSubmit ? AccessRightFlags.Full : AccessRightFlags.None
                    });
                }

                return accessRight;
            }
            
            #region Data Transfer Object classes
            /// <summary>
            /// Mirrors the server's transaction detail JSON. This class reads only Comment,
            /// ReferenceNumber, LeaveTypeID and LeaveReasonID.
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
            /// One server inbox row. Several rows can share a WorkflowBOID and are merged into one
            /// InboxCancelledLeave.
            /// </summary>
            private class VipApprovalItemCancelLeave
            {
                public string EmployeeCode { get; set; }
                public string EntityCode { get; set; }
                public string Title { get; set; }
                public string Initials { get; set; }
                public string FirstName { get; set; }
                public string LastName { get; set; }
                public string KnownAsName { get; set; }
                public string StepStatus { get; set; }
                public string ProcessStatus { get; set; }
                public int ProcessStatusID { get; set; }
                public int ProcessID { get; set; }
                public int StepApproverID { get; set; }
                public string ApprovalMandatory { get; set; }
                public int EmployeeID { get; set; }
                public int AttachmentCount { get; set; }
                public int ApprovalStatus { get; set; }
                public DateTime DateSubmitted { get; set; }
                public double TotalUnits { get; set; }
                public int StepID { get; set; }
                public int WorkflowBOID { get; set; }
                public int WorkflowTypeID { get; set; }
                public string TypeDescription { get; set; }
                public DateTime FromDate { get; set; }
                public DateTime ToDate { get; set; }
                public string EntitlementUnits { get; set; }
                public int ReAssignToId { get; set; }
            }
            #endregion
        }
    }
}
