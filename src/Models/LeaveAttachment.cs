using SQLite;

namespace MivoTro.Models
{
	public class LeaveAttachment
	{
		/// <summary>
		/// Unique identifier.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		/// <summary>
		/// Leave application this attachment is for.
		/// </summary>
		[Indexed]
		public int LeaveApplicationId { get; set; }

		/// <summary>
		/// Session ID identifying the user.
		/// </summary>
		[Indexed]
		public string SessionId { get; set; }

		/// <summary>
		/// ID on server.
		/// </summary>
		public string DocumentId { get; set; }

		public string DocumentName { get; set; }

		/// <summary>
		/// The two flags are independent, so a row can be both sent and later marked deleted
		/// locally.
		/// </summary>
		public bool AttachmentSent { get; set; }

		public bool AttachmentDeleted { get; set; }
	}
}
