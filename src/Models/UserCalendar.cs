/*
 * SQLite row for one day of a user's work calendar within a session. It holds the date, a calendar
 * day id, a decimal day type, and a free-text other day type.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace MivoTro.Models
{
    public class UserCalendar
    {
        /// <summary>
        /// Unique identifier.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }

        /// <summary>
        /// Session ID identifying the Employee.
        /// </summary>
        public string SessionId { get; set; }

        public int UserId { get; set; }

        public int CalendarDayId { get; set; }

        public DateTime Date { get; set; }

        public decimal DayType { get; set; }

        public string OtherDayType { get; set; }
    }
}
