/*
 * SQLite row holding one leave type for an employee: identifiers and codes, descriptions, unit
 * settings, balance figures as decimals, and boolean rules such as whether a reason is mandatory
 * or attachments are allowed.
 */
using sqlite = SQLite;

namespace MivoTro.Models
{
    public class LeaveType
    {
        /// <summary>
        /// Id is the local auto-incremented key, distinct from the LeaveTypeId field.
        /// </summary>
        [sqlite.PrimaryKey, sqlite.AutoIncrement]
        public int? Id { get; set; }

        public string? SessionId { get; set; }

        public int UserId { get; set; }
        public int EmployeeId { get; set; }
        public string? EmployeeCode { get; set; }
        public int LeaveTypeId { get; set; }
        public string? LeaveTypeCode { get; set; }
        public string? ShortDescription { get; set; }
        public string? Description { get; set; }
        public bool MandatoryLeaveReason { get; set; }
        public string? EntitlementUnits { get; set; }
        public string? CaptureUnits { get; set; }
        public string? UnitsDescription { get; set; }
        /// <summary>
        /// The amounts are decimal, so in memory fractions such as 1.5 are held exactly instead of
        /// as binary floating-point approximations.
        /// </summary>
        public decimal Entitlement { get; set; }
        public decimal BalanceBroughtForward { get; set; }
        public decimal Accrued { get; set; }
        public decimal Adjustment { get; set; }
        public decimal Balance { get; set; }
        public decimal UnprocessUnitsTaken { get; set; }
        public decimal PlannedUnitsTaken { get; set; }
        public decimal ActualUnitsAvailable { get; set; }
        public bool IsSickLeave { get; set; }
        public bool CountFullDay { get; set; }
        public bool IsCalendarDays { get; set; }
        public bool IsNoLimit { get; set; }
        public int LeavePriority { get; set; }
        public bool AllowApplicationAttachment { get; set; }
        public bool AllowProcessingAttachment { get; set; }
    }
}
