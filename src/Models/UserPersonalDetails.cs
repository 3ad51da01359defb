/*
 * SQLite row of an employee's personal details: names and title, birth date, language and marital
 * status, reporting line, company rule and position. Most lookups are stored twice, as a numeric
 * Id and as display text.
 */
using System;
using sqlite = SQLite;

namespace MivoTro.Models
{
    public class UserPersonalDetails
    {
        [sqlite.PrimaryKey, sqlite.AutoIncrement]
        public int Id { get; set; }
        public string? SessionId { get; set; }
        public int UserId { get; set; }
        public string? EmployeeCode { get; set; }
        public string? DisplayName { get; set; }
        public string? Title { get; set; }
        public string? Initials { get; set; }
        public string? FirstName { get; set; }
        public string? KnownAsName { get; set; }
        public string? Surname { get; set; }
        /// <summary>
        /// BirthDate is a non-nullable DateTime, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime BirthDate { get; set; }
        public int LanguageTypeID { get; set; }
        public string? LanguageType { get; set; }
        public string? Gender { get; set; }
        public int MaritalStatusTypeId { get; set; }
        public string? MaritalStatusType { get; set; }
        public int ReportToEmployeeID { get; set; }
        public string? ReportsToEmployeeDisplay { get; set; }
        public int CompanyRuleID { get; set; }
        public string? CompanyRuleDescription { get; set; }
        public int PositionID { get; set; }
        public string? PositionDisplay { get; set; }
        public string? PositionDescription { get; set; }
    }
}
