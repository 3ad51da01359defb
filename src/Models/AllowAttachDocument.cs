/*
 * SQLite row caching, per session, employee and leave type, whether a document may be attached;
 * IsApplication splits two cases. CanAttach is nullable, so a row may hold no answer.
 */
using SQLite;

namespace MivoTro.Models
{
    public class AllowAttachDocument
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public string SessionId { get; set; }
        [Indexed]
        public int EmployeeId { get; set; }
        [Indexed]
        public int LeaveTypeId { get; set; }
        [Indexed]
        public bool IsApplication { get; set; }

        public bool? CanAttach { get; set; }
    }
}
