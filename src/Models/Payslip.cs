/*
 * SQLite row for one payslip: a local auto-increment Id separate from PayslipID, header text
 * fields, the period as a DateTime, and LocalDocId with LocalDocStatus.
 */
using System;
using sqlite = SQLite;
using MivoTro.Enums;

namespace MivoTro.Models
{
    public class Payslip
    {
        [sqlite.PrimaryKey, sqlite.AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// Assigning null! only silences nullable warnings; these strings stay null until they are
        /// set.
        /// </summary>
        public string SessionId { get; set; } = null!;
        public int PayslipID { get; set; }

        public int UserID { get; set; }
        public string Company { get; set; } = null!;
        public string Employee { get; set; } = null!;
        public DateTime Period { get; set; }
        public string Description { get; set; } = null!;

        public string PayRun { get; set; } = null!;

        public string PayslipType { get; set; } = null!;

        public string Type { get; set; } = null!;

        public string? LocalDocId { get; set; }

        public PayslipLocalDocStatus LocalDocStatus { get; set; }
    }
}
