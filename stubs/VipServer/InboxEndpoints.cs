// Stands in for the Sage 300 People self-service API: the approver's inboxes, workflow actions and leave documents.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace VipServer
{
    public static class InboxEndpoints
    {
        public class WorkflowComment { public string Comment { get; set; } }
        public class DocumentsRequest { public int processID { get; set; } public int relatedKey { get; set; } public string relatedTable { get; set; } }

        public static void Map(RouteGroupBuilder api, VipState state)
        {
            api.MapGet("/inbox/getInboxLeaveApprovalItems", (HttpContext context) =>
            {
                lock (state.Sync)
                    return Results.Json(Waiting(state, VipServerApp.Me(context), 1).Select(p =>
                    {
                        var l = p.Leave;
                        var e = l.Employee;
                        return new
                        {
                            l.LeaveTransactionID, CancelTransactionID = 0, p.StepApproverID, state.Data.Company.EntityCode, e.EmployeeCode, e.Title, e.Initials,
                            e.FirstName, LastName = e.Surname, e.KnownAsName, l.FromDate, l.ToDate, UnitsCapture = l.Units,
                            Available = state.Available(e, l.Type.LeaveTypeID) + l.Units, LeaveReason = l.Reason?.Description,
                            ProcessStatus = VipState.StatusDisplay[p.Status], ProcessStatusID = p.Status, p.ProcessID, ApprovalMandatory = "Yes",
                            LeaveType = l.Type.Description, e.EmployeeID, ParkExpiryDate = DateTime.MinValue, HasAttachments = l.Attachments.Count > 0,
                            CanPark = false, StepStatus = "Awaiting Approval", IsEscalated = false, DateSubmitted = p.Submitted, IsEscalation = false,
                            WorkflowBOID = l.LeaveTransactionID, p.WorkflowTypeID, l.Type.EntitlementUnits, UnitsTaken = l.Units
                        };
                    }).ToList());
            });

            api.MapGet("/inbox/getCancelledLeaveApprovalItems", (HttpContext context) =>
            {
                lock (state.Sync)
                    return Results.Json(Waiting(state, VipServerApp.Me(context), 2).Select(p =>
                    {
                        var l = p.Leave;
                        var e = l.Employee;
                        return new
                        {
                            e.EmployeeCode, state.Data.Company.EntityCode, e.Title, e.Initials, e.FirstName, LastName = e.Surname, e.KnownAsName,
                            StepStatus = "Awaiting Approval", ProcessStatus = VipState.StatusDisplay[p.Status], ProcessStatusID = p.Status, p.ProcessID,
                            p.StepApproverID, ApprovalMandatory = "Yes", e.EmployeeID, AttachmentCount = l.Attachments.Count, ApprovalStatus = 0,
                            DateSubmitted = p.Submitted, TotalUnits = -l.Units, StepID = 1, WorkflowBOID = p.CancelTransactionID, p.WorkflowTypeID,
                            TypeDescription = l.Type.Description, l.FromDate, l.ToDate, l.Type.EntitlementUnits, ReAssignToId = 0
                        };
                    }).ToList());
            });

            api.MapGet("/leave/getLeaveTransactionDetail/{employeeId:int}/{processId:int}", (HttpContext context, int employeeId, int processId) =>
            {
                var me = VipServerApp.Me(context);
                lock (state.Sync)
                {
                    if (!state.Processes.TryGetValue(processId, out var p) || p.Leave.Employee.EmployeeID != employeeId || (p.Leave.Employee != me && p.Approver != me))
                        throw new ApiError(404, "Leave transaction not found.");
                    var l = p.Leave;
                    return Results.Json(new
                    {
                        AddtionalInfoMessages = new string[0], AllowReassign = false, AllowResubmit = p.Approver?.CanReSubmit ?? false, AMPMOptionType = 0,
                        p.CancelTransactionID, CanPark = false, l.Employee.EmployeeID, l.FromDate, HasCancelChild = l.Cancellation != null,
                        LeaveDetailsItems = new object[0], l.LeaveTransactionID, l.Type.LeaveTypeID, LeaveReasonID = l.Reason?.LeaveReasonId ?? 0,
                        NoteReceived = false, OverrideUnits = l.Type.CaptureUnits == "I" || l.Type.CaptureUnits == "U", PayoutRate = (string)null,
                        PayPeriodID = 0, PayslipTransaction = false, p.ProcessID, l.ReferenceNumber, StatusID = p.Status, p.StepApproverID,
                        Subject = $"{l.Type.Description} - {l.ReferenceNumber}", l.ToDate, UnitsAvailable = state.Available(l.Employee, l.Type.LeaveTypeID),
                        UnitsCapture = l.Units, UnitsTaken = l.Units, WorkflowDisplay = p.WorkflowTypeID == 2 ? "Leave Cancellation" : "Leave Application",
                        l.Comment
                    });
                }
            });

            api.MapGet("/inbox/getCanReassignAndCanReSubmit", (HttpContext context) =>
                Results.Json(new { canReAssign = false, canReSubmit = VipServerApp.Me(context).CanReSubmit }));

            // Answers the text shown to the approver (a JSON string, never empty).
            foreach (var (path, action) in new[] { ("approveStep", "approve"), ("declineStep", "decline"), ("resubmitStepApprover", "resubmit") })
            {
                api.MapPut($"/workflow/{path}/{{processId:int}}/{{stepApproverId:int}}/{{workflowBoId:int}}/{{workflowTypeId:int}}",
                    (HttpContext context, int processId, int stepApproverId, WorkflowComment body) =>
                    {
                        lock (state.Sync)
                            return Results.Json(state.Action(VipServerApp.Me(context), action, processId, stepApproverId, body?.Comment));
                    });
            }

            // Documents of a leave, as an object keyed by document ID (V1 by process, V2 by leave transaction).
            api.MapPost("/content/getDocuments", (HttpContext context, DocumentsRequest request) =>
            {
                lock (state.Sync)
                    return Documents(VipServerApp.Me(context), state.Processes.TryGetValue(request.processID, out var p) ? p.Leave : null);
            });
            api.MapPost("/content/getDocumentsCustom", (HttpContext context, DocumentsRequest request) =>
            {
                lock (state.Sync)
                    return Documents(VipServerApp.Me(context), state.Leaves.FirstOrDefault(l => l.LeaveTransactionID == request.relatedKey));
            });

            // getFileFromServer/{ID}/{FileName}/{Extension}: only the ID is needed.
            api.MapGet("/content/getFileFromServer/{id:int}/{**rest}", (HttpContext context, int id) =>
            {
                var me = VipServerApp.Me(context);
                lock (state.Sync)
                {
                    var leave = state.Leaves.FirstOrDefault(l => l.Attachments.Any(a => a.ID == id));
                    if (leave == null || !CanSee(me, leave))
                        throw new ApiError(404, "Document not found.");
                    var attachment = leave.Attachments.First(a => a.ID == id);
                    return Results.File(attachment.Content, attachment.ContentType, attachment.FileName);
                }
            });
        }

        private static IEnumerable<WorkflowProcess> Waiting(VipState state, Employee approver, int workflowTypeId) =>
            state.Processes.Values.Where(p => p.Approver == approver && p.WorkflowTypeID == workflowTypeId && p.Status == VipState.Pending
                && (workflowTypeId == 2 || p.Leave.Process.Status == VipState.Pending)).OrderBy(p => p.ProcessID);

        private static bool CanSee(Employee me, LeaveTransaction leave) =>
            leave.Employee == me || leave.Process.Approver == me || leave.Cancellation?.Approver == me;

        private static IResult Documents(Employee me, LeaveTransaction leave)
        {
            var documents = new Dictionary<int, object>();
            if (leave != null && CanSee(me, leave))
                foreach (var a in leave.Attachments)
                    documents[a.ID] = new { a.ID, a.FileName, EntityID = leave.Employee.EmployeeID, HasBeenActioned = leave.Process.Status != VipState.Pending, a.UserID };
            return Results.Json(documents);
        }
    }
}
