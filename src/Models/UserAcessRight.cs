/*
 * SQLite row holding one session's create-leave and view-payslip rights, each stored as a plain
 * integer rather than as flags.
 */
using SQLite;

namespace MivoTro.Models
{
    public class UserAccessRight
    {
        /// <summary>
        /// Unique Identifier
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string SessionId { get; set; }

        public int CreateLeave { get; set; }

        public int ViewPayslip { get; set; }
    }
}
