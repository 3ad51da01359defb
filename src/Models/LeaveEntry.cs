using System;
using MivoTro.Enums;
using SQLite;

namespace MivoTro.Models
{
	/// <summary>
	/// Represents a leave entry drafted by the user, at least once the workflow process actually return the leave has been successfully submitted.
	/// </summary>
	public class LeaveEntry
	{
		/// <summary>
		/// Unique identifier.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		/// <summary>
		/// Session ID the user owning the leave entry.
		/// </summary>
		[Indexed]
		public string SessionId { get; set; }

		/// <summary>
		/// Sage Leave application reference number provided on server for a submitted leave entry, local users will not have this value.
		/// </summary>
		[Indexed]
		public string ReferenceNumber { get; set; }

		/// <summary>
		/// The id of the leave type. 
		/// </summary>
		public int LeaveTypeId { get; set; }

		/// <summary>
		/// Display text of the leave type.
		/// </summary>
		public string LeaveTypeDisplay { get; set; }

		/// <summary>
		/// The id of the leave reason.
		/// </summary>
		public int LeaveReasonId { get; set; }

		/// <summary>
		/// Display text of the leave reason.
		/// </summary>
		public string LeaveReasonDisplay { get; set; }

		/// <summary>
		/// Leave start date.
		/// </summary>
		public DateTime StartDate { get; set; }

		/// <summary>
		/// Leave end date.
		/// </summary>
		public DateTime EndDate { get; set; }

		/// <summary>
		/// The total adjusted units of leave captured, typically hours.
		/// </summary>
		public decimal UnitsCapture { get; set; }
		
		/// <summary>
		/// Leave unit type, how long is a single unit, hours or days.
		/// </summary>
		public LeaveUnitType UnitType { get; set; }

		/// <summary>
		/// Optional leave comments.
		/// </summary>
		public string Comments { get; set; }

		/// <summary>
		/// True when the leave may be cancelled.
		/// </summary>
		public bool CanCancel { get; set; }

		/// <summary>
		/// The date the leave was first create locally.
		/// </summary>
		public DateTime? CreatedDate { get; set; }

		/// <summary>
		/// The date we last made user made changes locally.
		/// </summary>
		public DateTime? ModifiedDate { get; set; }

		/// <summary>
		/// The date we last successfully synchronised the leave with the server.
		/// </summary>
		public DateTime? LastSyncDate { get; set; }

		/// <summary>
		/// Opaque text stored as-is. The model imposes no structure, so any reader must agree with
		/// the writer on the format.
		/// </summary>
		public string CustomData { get; set; }
	}
}
