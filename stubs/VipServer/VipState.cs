// Stands in for the Sage 300 People self-service API: the server's data (loaded from data.json, kept in memory) and its rules.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace VipServer
{
    public class CompanyData { public int ClientID; public string Name, SystemName, EntityCode, Currency; }
    public class HolidayData { public string Date, Name; public int Offset; }
    public class LeaveReasonData { public int LeaveReasonId; public string Code, Description; }
    public class BalanceData { public int LeaveTypeID; public decimal BroughtForward, Accrued, Adjustment, Taken; }
    public class PayLine { public string Description; public decimal Amount; }
    public class ContactData { public string CellNumber, EmailAddress, Faxnumber, HomeNumber, WorkNumber; }

    public class LeaveTypeData
    {
        public int LeaveTypeID;
        public string Code, Description, CaptureUnits, EntitlementUnits;
        public bool SickLeave, MandatoryLeaveReason, CountFullDay, CalendarDays, AllowAttachment;
        public List<LeaveReasonData> Reasons = new List<LeaveReasonData>();
        public bool InHours => CaptureUnits == "H" || CaptureUnits == "U";
    }

    public class Employee
    {
        public int UserID, EmployeeID, ManagerEmployeeID, LanguageTypeId, MaritalStatusTypeID, CompanyRuleID, PositionID, LeaveAccess, PayslipAccess;
        public string UserName, Password, EmployeeCode, Title, Initials, FirstName, KnownAsName, Surname, Gender, LanguageType, MaritalStatusType,
            CompanyRuleDescription, PositionDisplay, PositionDescription, PayRun;
        public DateTime BirthDate;
        public decimal HoursPerDay = 8;
        public bool CanReSubmit;
        public ContactData Contact = new ContactData();
        public byte[] Photo;
        public List<BalanceData> Balances = new List<BalanceData>();
        public List<PayLine> Earnings = new List<PayLine>(), Deductions = new List<PayLine>();

        // Runtime only.
        public string RegistrationCode, PdfPasswordEncrypted;
        public string DisplayName => FirstName + " " + Surname;
    }

    public class VipData
    {
        public CompanyData Company = new CompanyData();
        public string SecurityKey = "MivoTro.Sage300People.Mobile", PeopleVersion = "17.2.3.0";
        public int QrValidDays = 30, PayslipMonths = 6, ConsolidatedPayslipMonths;
        public List<HolidayData> PublicHolidays = new List<HolidayData>(), EasterHolidays = new List<HolidayData>();
        public List<LeaveTypeData> LeaveTypes = new List<LeaveTypeData>();
        public List<Employee> Employees = new List<Employee>();
    }

    public class DeviceSession { public string Token, DeviceIdentifier, DeviceName, DeviceType; public Employee Employee; }

    public class Attachment { public int ID, UserID; public string FileName, ContentType; public byte[] Content; }

    public class Payslip { public int Id; public Employee Employee; public DateTime Period; public string PayRun, Type, Description; public string[] PayslipType; }

    public class LeaveTransaction
    {
        public int LeaveTransactionID;
        public Employee Employee;
        public LeaveTypeData Type;
        public LeaveReasonData Reason;
        public string ReferenceNumber, Comment;
        public DateTime FromDate, ToDate, Submitted;
        public decimal Units;
        public WorkflowProcess Process, Cancellation;
        public List<Attachment> Attachments = new List<Attachment>();
    }

    /// <summary>A workflow process: type 1 = leave application, type 2 = leave cancellation.</summary>
    public class WorkflowProcess
    {
        public int ProcessID, WorkflowTypeID, CancelTransactionID, StepApproverID, Status, StatusBeforeCancel;
        public LeaveTransaction Leave;
        public Employee Approver;
        public DateTime Submitted;
        public string ApproverComment;
    }

    /// <summary>An error answered as HTTP status + {"Message": ...}.</summary>
    public class ApiError : Exception
    {
        public int Status { get; }
        public ApiError(int status, string message) : base(message) { Status = status; }
    }

    public class VipState
    {
        public const int Pending = 1, Approved = 4, Declined = 5, Cancelled = 6, CancellationPending = 7, ResubmitRequested = 10, NotFound = 12;

        /// <summary>ProcessStatus numbers and their StatusDisplay (mapped by the app's VipLeaveApi.RetrieveLeaveState).</summary>
        public static readonly Dictionary<int, string> StatusDisplay = new Dictionary<int, string>
        {
            [Pending] = "Pending Approval", [Approved] = "Approved", [Declined] = "Declined", [Cancelled] = "Cancelled",
            [CancellationPending] = "Cancellation Pending", [ResubmitRequested] = "Resubmit Requested", [NotFound] = "Process Not Found"
        };

        public readonly object Sync = new object();
        public VipData Data;
        public string Version;
        public DateTime QrExpiry, CalendarStart, CalendarEnd;
        public readonly Dictionary<DateTime, string> Holidays = new Dictionary<DateTime, string>();
        public readonly HashSet<DateTime> HalfDays = new HashSet<DateTime>();
        public readonly Dictionary<string, DeviceSession> Sessions = new Dictionary<string, DeviceSession>();
        public readonly List<LeaveTransaction> Leaves = new List<LeaveTransaction>();
        public readonly Dictionary<int, WorkflowProcess> Processes = new Dictionary<int, WorkflowProcess>();
        public readonly List<Payslip> Payslips = new List<Payslip>();
        private int _nextId = 3000;

        public static VipState Load(string path, string version)
        {
            var options = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            var state = new VipState { Data = JsonSerializer.Deserialize<VipData>(File.ReadAllText(path), options) };
            state.Version = version ?? state.Data.PeopleVersion;
            var today = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Unspecified);
            state.QrExpiry = today.AddDays(state.Data.QrValidDays);
            state.CalendarStart = new DateTime(today.Year - 1, 1, 1);
            state.CalendarEnd = new DateTime(today.Year + 1, 12, 31);
            for (var year = today.Year - 1; year <= today.Year + 1; year++)
            {
                foreach (var holiday in state.Data.PublicHolidays)
                {
                    var date = DateTime.ParseExact(year + "-" + holiday.Date, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    state.Holidays[date] = holiday.Name;
                    if (date.DayOfWeek == DayOfWeek.Sunday)
                        state.Holidays.TryAdd(date.AddDays(1), holiday.Name + " (observed)");
                }
                foreach (var holiday in state.Data.EasterHolidays)
                    state.Holidays[EasterSunday(year).AddDays(holiday.Offset)] = holiday.Name;
            }
            foreach (var employee in state.Data.Employees)
            {
                employee.RegistrationCode = Guid.NewGuid().ToString("N");
                var month = new DateTime(today.Year, today.Month, 1);
                for (var i = 1; i <= state.Data.PayslipMonths; i++)
                {
                    var period = month.AddMonths(-i + 1).AddDays(-1);
                    state.Payslips.Add(new Payslip
                    {
                        Id = state.NextId(), Employee = employee, Period = period, PayRun = employee.PayRun ?? "Monthly", Type = "Normal",
                        Description = "Payslip " + period.ToString("MMMM yyyy", CultureInfo.InvariantCulture), PayslipType = new[] { "Payslips" }
                    });
                    // The latest months also have a consolidated payslip (all pay runs of the month together).
                    if (i <= state.Data.ConsolidatedPayslipMonths)
                        state.Payslips.Add(new Payslip
                        {
                            Id = state.NextId(), Employee = employee, Period = period, PayRun = employee.PayRun ?? "Monthly", Type = "Consolidated",
                            Description = "Consolidated Payslip " + period.ToString("MMMM yyyy", CultureInfo.InvariantCulture), PayslipType = new[] { "Consolidated Payslips" }
                        });
                }
            }
            return state;
        }

        private static DateTime EasterSunday(int year)
        {
            int a = year % 19, b = year / 100, c = year % 100, d = b / 4, e = b % 4, f = (b + 8) / 25, g = (b - f + 1) / 3;
            int h = (19 * a + b - d - g + 15) % 30, i = c / 4, k = c % 4, l = (32 + 2 * e + 2 * i - h - k) % 7, m = (a + 11 * h + 22 * l) / 451;
            return new DateTime(year, (h + l - 7 * m + 114) / 31, (h + l - 7 * m + 114) % 31 + 1);
        }

        public int NextId() => ++_nextId;

        public Employee FindUser(string userName) =>
            Data.Employees.FirstOrDefault(e => string.Equals(e.UserName, userName, StringComparison.OrdinalIgnoreCase));

        public Employee FindEmployee(int employeeId) => Data.Employees.FirstOrDefault(e => e.EmployeeID == employeeId);

        public LeaveTypeData FindLeaveType(int leaveTypeId) => Data.LeaveTypes.FirstOrDefault(t => t.LeaveTypeID == leaveTypeId);

        #region Calendar and units

        /// <summary>Working-day fraction of a date: 1 on weekdays, 0.5 on half days, 0 on weekends and public holidays.</summary>
        public decimal DayType(DateTime date) =>
            date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday || Holidays.ContainsKey(date.Date) ? 0m : HalfDays.Contains(date.Date) ? 0.5m : 1m;

        public decimal ComputeUnits(LeaveTypeData type, Employee employee, DateTime from, DateTime to)
        {
            decimal days = 0;
            for (var date = from.Date; date <= to.Date; date = date.AddDays(1))
            {
                if (Holidays.ContainsKey(date))
                    continue;
                var dayType = DayType(date);
                days += type.CalendarDays ? 1 : type.CountFullDay && dayType > 0 ? 1 : dayType;
            }
            return type.InHours ? days * employee.HoursPerDay : days;
        }

        #endregion

        #region Balances

        private IEnumerable<LeaveTransaction> LeavesOf(Employee employee, int leaveTypeId) =>
            Leaves.Where(l => l.Employee == employee && l.Type.LeaveTypeID == leaveTypeId);

        private static int EffectiveStatus(LeaveTransaction leave) =>
            leave.Process.Status == CancellationPending ? leave.Process.StatusBeforeCancel : leave.Process.Status;

        /// <summary>Balance before pending leave, units pending approval, and units available after pending leave.</summary>
        public (decimal Sum, decimal Pending, decimal Available) Balance(Employee employee, BalanceData balance)
        {
            var leaves = LeavesOf(employee, balance.LeaveTypeID).ToList();
            var taken = balance.Taken + leaves.Where(l => EffectiveStatus(l) == Approved).Sum(l => l.Units);
            var pending = leaves.Where(l => EffectiveStatus(l) == Pending).Sum(l => l.Units);
            var sum = balance.BroughtForward + balance.Accrued + balance.Adjustment - taken;
            return (sum, pending, sum - pending);
        }

        public decimal Available(Employee employee, int leaveTypeId)
        {
            var balance = employee.Balances.FirstOrDefault(b => b.LeaveTypeID == leaveTypeId);
            return balance == null ? 0 : Balance(employee, balance).Available;
        }

        #endregion

        #region Leave workflow

        public static object Problem(string property, string friendlyName, string message) =>
            new { PropertyName = property, PropertyFriendlyName = friendlyName, Message = message };

        private static DateTime? ParseDate(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            text = text.Trim();
            if (DateTime.TryParseExact(text, "dd MMMM yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                return date.Date;
            return null;
        }

        /// <summary>Validates and records a leave application (POST api/public/ApplyLeave/{ignoreWarnings}).</summary>
        public object ApplyLeave(Employee employee, ApplyLeaveInfo info, bool ignoreWarnings)
        {
            var existing = Leaves.FirstOrDefault(l => l.Employee == employee && l.ReferenceNumber == info.ReferenceNumber
                && l.Process.Status != Declined && l.Process.Status != ResubmitRequested && l.Process.Status != Cancelled);
            if (existing != null && !string.IsNullOrEmpty(info.ReferenceNumber))
                return Result(existing, new object[0]);

            var errors = new List<object>();
            var type = FindLeaveType(info.LeaveTypeId);
            var balance = employee.Balances.FirstOrDefault(b => b.LeaveTypeID == info.LeaveTypeId);
            if (type == null || balance == null)
                errors.Add(Problem("LeaveTypeId", "Leave Type", "The leave type is not valid for this employee."));
            var from = ParseDate(info.FromDate);
            var to = ParseDate(info.ToDate);
            if (from == null)
                errors.Add(Problem("FromDate", "From Date", "The from date is not a valid date."));
            if (to == null)
                errors.Add(Problem("ToDate", "To Date", "The to date is not a valid date."));
            if (from > to)
                errors.Add(Problem("ToDate", "To Date", "The to date must be on or after the from date."));
            if (from < CalendarStart || to > CalendarEnd)
                errors.Add(Problem("FromDate", "From Date", $"Leave can only be applied for from {CalendarStart:dd MMM yyyy} to {CalendarEnd:dd MMM yyyy}."));
            LeaveReasonData reason = null;
            if (type != null)
            {
                reason = type.Reasons.FirstOrDefault(r => r.LeaveReasonId == info.LeaveReasonId);
                if (info.LeaveReasonId != 0 && reason == null)
                    errors.Add(Problem("LeaveReasonId", "Leave Reason", "The leave reason is not valid for this leave type."));
                else if (type.MandatoryLeaveReason && reason == null)
                    errors.Add(Problem("LeaveReasonId", "Leave Reason", "A leave reason is required for " + type.Description + "."));
            }
            if (info.UnitsCapture < 0)
                errors.Add(Problem("UnitsCapture", "Units", "The units may not be negative."));
            if (errors.Count > 0)
                return new { Success = false, Exceptions = errors, Data = (object)null };

            var units = info.UnitsCapture > 0 ? info.UnitsCapture : ComputeUnits(type, employee, from.Value, to.Value);
            if (units <= 0)
                errors.Add(Problem("UnitsCapture", "Units", "The selected period has no working days."));
            var overlap = Leaves.FirstOrDefault(l => l.Employee == employee && l.FromDate <= to && l.ToDate >= from
                && (l.Process.Status == Pending || l.Process.Status == Approved || l.Process.Status == CancellationPending));
            if (overlap != null)
                errors.Add(Problem("FromDate", "From Date", $"The leave overlaps leave {overlap.ReferenceNumber} from {overlap.FromDate:dd MMM yyyy} to {overlap.ToDate:dd MMM yyyy}."));
            if (errors.Count > 0)
                return new { Success = false, Exceptions = errors, Data = (object)null };

            var available = Balance(employee, balance).Available;
            if (units > available && !ignoreWarnings)
            {
                var warning = Problem("UnitsCapture", "Units", $"The {units:0.##} {type.EntitlementUnits} applied for exceed the {available:0.##} {type.EntitlementUnits} available.");
                return new { Success = true, Exceptions = new[] { warning }, Data = (object)null };
            }

            var leave = new LeaveTransaction
            {
                LeaveTransactionID = NextId(), Employee = employee, Type = type, Reason = reason, ReferenceNumber = info.ReferenceNumber,
                Comment = info.Comment, FromDate = from.Value, ToDate = to.Value, Units = units, Submitted = DateTime.Now
            };
            leave.Process = StartProcess(leave, 1, 0);
            Leaves.Add(leave);
            return Result(leave, new object[0]);
        }

        private static object Result(LeaveTransaction leave, object[] exceptions) =>
            new { Success = true, Exceptions = exceptions, Data = new { transactionID = leave.LeaveTransactionID, processID = leave.Process.ProcessID } };

        /// <summary>Starts a workflow process waiting on the applicant's manager; with no manager it completes at once.</summary>
        private WorkflowProcess StartProcess(LeaveTransaction leave, int workflowTypeId, int cancelTransactionId)
        {
            var approver = FindEmployee(leave.Employee.ManagerEmployeeID);
            var process = new WorkflowProcess
            {
                ProcessID = NextId(), WorkflowTypeID = workflowTypeId, CancelTransactionID = cancelTransactionId, Leave = leave,
                Approver = approver, StepApproverID = NextId(), Submitted = DateTime.Now, Status = approver == null ? Approved : Pending
            };
            Processes[process.ProcessID] = process;
            return process;
        }

        /// <summary>Opens a cancellation of a leave (PUT api/public/cancelLeaveTransaction/...).</summary>
        public string CancelLeave(Employee employee, int processId, int transactionId)
        {
            var leave = Leaves.FirstOrDefault(l => l.Employee == employee && l.LeaveTransactionID == transactionId && l.Process.ProcessID == processId)
                ?? throw new ApiError(404, "Leave transaction not found.");
            var status = leave.Process.Status;
            if (status == Cancelled || status == CancellationPending)
                return "The leave cancellation has already been requested.";
            if (status != Pending && status != Approved)
                throw new ApiError(400, "This leave can no longer be cancelled.");

            leave.Process.StatusBeforeCancel = status;
            leave.Process.Status = CancellationPending;
            leave.Cancellation = StartProcess(leave, 2, NextId());
            if (leave.Cancellation.Status == Approved)
                leave.Process.Status = Cancelled;
            return leave.Process.Status == Cancelled ? "The leave has been cancelled." : "The leave cancellation has been sent for approval.";
        }

        /// <summary>Approves, declines or sends back a workflow step (PUT api/workflow/{action}/...).</summary>
        public string Action(Employee approver, string action, int processId, int stepApproverId, string comment)
        {
            if (!Processes.TryGetValue(processId, out var process) || process.Approver != approver)
                throw new ApiError(404, "The workflow process was not found in your inbox.");
            if (process.Status != Pending)
                throw new ApiError(400, "This workflow step has already been actioned.");
            if (process.StepApproverID != stepApproverId)
                throw new ApiError(400, "The workflow step does not match the process.");

            process.ApproverComment = comment;
            process.Status = action == "approve" ? Approved : action == "decline" ? Declined : ResubmitRequested;
            var leave = process.Leave;
            if (process.WorkflowTypeID == 2)
            {
                leave.Process.Status = process.Status == Approved ? Cancelled : leave.Process.StatusBeforeCancel;
                if (process.Status != Approved)
                    leave.Cancellation = null;
            }
            var what = process.WorkflowTypeID == 2 ? "Leave cancellation" : "Leave application";
            return $"{what} {leave.ReferenceNumber} {StatusDisplay[process.Status].ToLowerInvariant()}.";
        }

        #endregion

        #region Security (same scheme as the app's MivoTro.Services.Security)

        private Aes CreateAes()
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(Data.SecurityKey));
            return aes;
        }

        /// <summary>AES-256-CBC, PKCS7, random 16-byte IV prepended, Base64.</summary>
        public string Encrypt(string plainText)
        {
            using (var aes = CreateAes())
            {
                aes.GenerateIV();
                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        public string Decrypt(string cipherText)
        {
            var bytes = Convert.FromBase64String(cipherText.Trim());
            if (bytes.Length <= 16)
                throw new CryptographicException("The cipher text is too short.");
            using (var aes = CreateAes())
                return Encoding.UTF8.GetString(aes.DecryptCbc(bytes.AsSpan(16), bytes.AsSpan(0, 16)));
        }

        /// <summary>The encrypted VipQRCode JSON of a user; baseUrl is the server's own address ending in '/'.</summary>
        public string QrText(Employee employee, string baseUrl)
        {
            var qr = new Dictionary<string, object>
            {
                ["S"] = Data.Company.SystemName, ["CID"] = Data.Company.ClientID, ["CN"] = Data.Company.Name, ["U"] = baseUrl,
                ["RU"] = baseUrl + "api/mobile/registerDevice/" + employee.RegistrationCode, ["UID"] = employee.UserID,
                ["UN"] = employee.UserName, ["EN"] = employee.DisplayName, ["EID"] = employee.EmployeeID, ["EXD"] = QrExpiry
            };
            return Encrypt(JsonSerializer.Serialize(qr));
        }

        #endregion
    }

    /// <summary>Body of POST api/public/ApplyLeave (the app's DtoVipApplyLeaveInfo; dates as "dd MMMM yyyy").</summary>
    public class ApplyLeaveInfo
    {
        public string ReferenceNumber { get; set; }
        public int LeaveTypeId { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
        public decimal UnitsCapture { get; set; }
        public string Comment { get; set; }
        public int LeaveReasonId { get; set; }
        public string NoteReceived { get; set; }
        public string DoctorName { get; set; }
        public string PracticeNumber { get; set; }
    }
}
