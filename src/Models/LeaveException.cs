/*
 * SQLite row keeping one validation message for a leave application, keyed by session, user and
 * reference number. It names the offending property by its code name and by a display name, so the
 * message can be shown against the right field.
 */
using SQLite;

namespace MivoTro.Models
{
    public class LeaveException
    {
        /// <summary>
        /// Unique identifier.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }

        /// <summary>
        /// Session ID identifying the employee.
        /// </summary>
        public string SessionId { get; set; }

        public int UserId { get; set; }

        public string ReferenceNumber { get; set; }

        public string PropertyName { get; set; }

        public string PropertyFriendlyName { get; set; }

        public string Message { get; set; }
    }
}
