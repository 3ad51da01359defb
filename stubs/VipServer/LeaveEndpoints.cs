// Stands in for the Sage 300 People self-service API: the employee's leave (types, balances, reasons, history, apply, cancel, attachments).
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;

namespace VipServer
{
    public static class LeaveEndpoints
    {
        public class CanAttachRequest { public int applicantID { get; set; } public int itemID { get; set; } public bool isApplication { get; set; } public int workflowTypeID { get; set; } }

        public static void Map(RouteGroupBuilder api, VipState state)
        {
            api.MapGet("/public/GetEmployeeHours", (HttpContext context) => Results.Json(new { VipServerApp.Me(context).HoursPerDay }));

            // Plain integer: 0 no access, 1 full access, 2 read only.
            api.MapGet("/public/GetEmployeeAccess/{item}", (HttpContext context, string item) =>
            {
                var e = VipServerApp.Me(context);
                var access = item == "CreateLeaveWorkflowItem" ? e.LeaveAccess : item == "ViewPayslip" ? e.PayslipAccess : 0;
                return Results.Text(access.ToString(), "application/json");
            });

            api.MapGet("/public/GetEmployeeLeaveTypesWithBalances", (HttpContext context) =>
            {
                var e = VipServerApp.Me(context);
                lock (state.Sync)
                    return Results.Json(e.Balances.Select(b => (Balance: b, Type: state.FindLeaveType(b.LeaveTypeID))).Where(x => x.Type != null).Select(x =>
                    {
                        var (sum, pending, available) = state.Balance(e, x.Balance);
                        return new
                        {
                            EmployeeID = e.EmployeeID, x.Type.LeaveTypeID, LeaveType = x.Type.Description, x.Type.MandatoryLeaveReason,
                            BalanceBroughtForward = x.Balance.BroughtForward, x.Balance.Accrued, x.Balance.Adjustment, BalanceSUM = sum,
                            UnprocessedUnitsTaken = pending, PlannedUnitsTaken = 0m, ActualUnitsAvailable = available, x.Type.EntitlementUnits,
                            x.Type.SickLeave, x.Type.CountFullDay, x.Type.CalendarDays, HideUnitsAvailableForESS = false, HideZeroUnitsAvailableForESS = false
                        };
                    }).ToList());
            });

            api.MapGet("/public/GetLeaveType", () => Results.Json(state.Data.LeaveTypes.Select(t => new
            {
                t.LeaveTypeID, t.Code, ShortDescription = t.Description, t.EntitlementUnits, t.CaptureUnits, IsSickLeave = t.SickLeave,
                DenyUserCapture = false, HideForESS = false, t.MandatoryLeaveReason, HideUnitsAvailableForESS = false, t.CountFullDay
            }).ToList()));

            api.MapGet("/public/GetLeaveReason/{leaveTypeId:int}", (int leaveTypeId) =>
                Results.Json((state.FindLeaveType(leaveTypeId)?.Reasons ?? new System.Collections.Generic.List<LeaveReasonData>()).Select(r => new
                {
                    r.LeaveReasonId, LeaveReasonCode = r.Code, r.Description, ModelName = (string)null, FieldInfoMapping = new string[0], IgnoreWarnings = false
                }).ToList()));

            api.MapPost("/content/mustShowContentInput", (CanAttachRequest request) =>
                Results.Json(state.FindLeaveType(request.itemID)?.AllowAttachment ?? false));

            // from/to are yyyy-MM-dd or "null"; lists leave overlapping the range.
            api.MapGet("/public/getLeaveHistoryAll/{from}/{to}", (HttpContext context, string from, string to) =>
            {
                var e = VipServerApp.Me(context);
                DateTime? start = ParseDay(from), end = ParseDay(to);
                lock (state.Sync)
                    return Results.Json(state.Leaves.Where(l => l.Employee == e && (start == null || l.ToDate >= start) && (end == null || l.FromDate <= end))
                        .Select(l => new
                        {
                            l.LeaveTransactionID, l.Type.LeaveTypeID, LeaveTypeDisplay = l.Type.Description, l.ReferenceNumber, l.FromDate, l.ToDate,
                            UnitsTaken = l.Units, UnitsCapture = l.Units, l.Process.ProcessID, ProcessStatus = l.Process.Status,
                            ProcessStatusDisplay = VipState.StatusDisplay[l.Process.Status], LeaveReasonID = l.Reason?.LeaveReasonId ?? 0,
                            LeaveReasonDisplay = l.Reason?.Description, EmployeeID = e.EmployeeID, AttachmentCount = l.Attachments.Count,
                            CanCancel = l.Process.Status == VipState.Pending || l.Process.Status == VipState.Approved
                        }).ToList());
            });

            api.MapPost("/public/ApplyLeave/{ignoreWarnings:bool}", (HttpContext context, bool ignoreWarnings, ApplyLeaveInfo info) =>
            {
                lock (state.Sync)
                    return Results.Json(state.ApplyLeave(VipServerApp.Me(context), info, ignoreWarnings));
            });

            // Every requested process answered once; unknown ones as "Process Not Found".
            api.MapPost("/public/GetListWorkflowStatusFromProcessID", (HttpContext context, [FromBody] int[] processIds) =>
            {
                var e = VipServerApp.Me(context);
                lock (state.Sync)
                    return Results.Json((processIds ?? new int[0]).Distinct().Select(id =>
                    {
                        var status = state.Processes.TryGetValue(id, out var p) && (p.Leave.Employee == e || p.Approver == e) ? p.Status : VipState.NotFound;
                        return new { ProcessStatus = status, StatusDisplay = VipState.StatusDisplay[status], ProcessID = id };
                    }).ToList());
            });

            api.MapPut("/public/cancelLeaveTransaction/{processId:int}/{transactionId:int}/{processStatus:int}", (HttpContext context, int processId, int transactionId) =>
            {
                lock (state.Sync)
                    return Results.Json(new { Success = true, Message = state.CancelLeave(VipServerApp.Me(context), processId, transactionId) });
            });

            // Attachments: multipart with a "model" JSON part and the file parts.
            api.MapPost("/content/postContent", (HttpContext context, VipState s) => PostContent(context, s, false));
            api.MapPost("/content/postContentCustom", (HttpContext context, VipState s) => PostContent(context, s, true));
        }

        private static DateTime? ParseDay(string text) =>
            DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : (DateTime?)null;

        private static async System.Threading.Tasks.Task<IResult> PostContent(HttpContext context, VipState state, bool custom)
        {
            if (!context.Request.HasFormContentType)
                throw new ApiError(400, "A multipart body is required.");
            var form = await context.Request.ReadFormAsync();
            using var model = JsonDocument.Parse(form["model"].FirstOrDefault() ?? "{}");
            int Key(string name) => model.RootElement.EnumerateObject().Where(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Value.ValueKind == JsonValueKind.Number ? p.Value.GetInt32() : 0).FirstOrDefault();
            var employee = VipServerApp.Me(context);
            var files = form.Files.Select(f =>
            {
                using var stream = new System.IO.MemoryStream();
                f.CopyTo(stream);
                return (f.FileName, f.ContentType, Content: stream.ToArray());
            }).ToList();
            lock (state.Sync)
            {
                var leave = custom
                    ? state.Leaves.FirstOrDefault(l => l.LeaveTransactionID == Key("relatedKey"))
                    : state.Processes.TryGetValue(Key("ProcessId"), out var process) ? process.Leave : null;
                if (leave == null || leave.Employee != employee)
                    throw new ApiError(404, "Leave transaction not found.");
                if (files.Count == 0)
                    throw new ApiError(400, "No file was received.");
                var ids = files.Select(f =>
                {
                    var attachment = new Attachment { ID = state.NextId(), UserID = employee.UserID, FileName = f.FileName, ContentType = f.ContentType ?? "application/octet-stream", Content = f.Content };
                    leave.Attachments.Add(attachment);
                    return attachment.ID;
                }).ToList();
                return Results.Json(new { Success = true, Message = "Content saved.", IDs = ids });
            }
        }
    }
}
