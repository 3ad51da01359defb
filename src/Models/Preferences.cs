/*
 * SQLite row holding only a local auto-increment Id and a SessionId string.
 */
using sqlite = SQLite;

namespace MivoTro.Models
{
    public class Preferences
    {
        [sqlite.PrimaryKey, sqlite.AutoIncrement]
        public int? Id { get; set; }
        public string? SessionId { get; set; }
    }
}
