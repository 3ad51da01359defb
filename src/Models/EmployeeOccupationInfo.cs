using SQLite;

namespace MivoTro.Models
{
	/// <summary>
	/// Represents an employee records.
	/// </summary>
	public class EmployeeOccupationInfo
	{
		/// <summary>
		/// Unique identifier.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		/// <summary>
		/// Session ID identifying the Employee.
		/// </summary>
		public string SessionId { get; set; }

		/// <summary>
		/// User employee ID.
		/// </summary>
		public int UserId { get; set; }

		/// <summary>
		/// Weekly work hours defined.
		/// </summary>
		public decimal WorkHours { get; set; }
	}
}
