/*
 * SQLite row for a leave reason with an auto-incremented local Id, a SessionId, and LeaveReasonId
 * and LeaveReasonCode held as separate fields.
 */
using sqlite = SQLite;

namespace MivoTro.Models
{
    public class LeaveReason
    {
        [sqlite.AutoIncrement, sqlite.PrimaryKey]
        public int? Id { get; set; }
        public string? SessionId { get; set; }

        public int UserId { get; set; }
        public int LeaveTypeId { get; set; }
        public int LeaveReasonId { get; set; }
        public string? LeaveReasonCode { get; set; }
        public string? Description { get; set; }
    }
}
