/*
 * SQLite row of phone numbers and an email address, with a local auto-increment Id and a
 * SessionId; every contact field is an optional string.
 */
using sqlite = SQLite;

namespace MivoTro.Models
{
    public class UserContactDetails
    {
        [sqlite.PrimaryKey, sqlite.AutoIncrement]
        public int Id { get; set; }

        public string? SessionId { get; set; }
        public string? CellNumber { get; set; }
        public string? EmailAddress { get; set; }
        public string? Faxnumber { get; set; }
        public string? HomeNumber { get; set; }
        public string? WorkNumber { get; set; }
    }
}
