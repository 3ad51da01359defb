using SQLite;

namespace MivoTro.Models
{
	public class InboxLeaveAttachment
	{
		/// <summary>
		/// Unique identifier.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		/// <summary>
		/// Session ID identifying the Employee.
		/// </summary>
		[Indexed]
		public string SessionId { get; set; }

		/// <summary>
		/// Leave application this attachment is for.
		/// </summary>
		public int InboxLeaveId { get; set; }

		public int SourceDocId { get; set; }

		public string DocumentName { get; set; }

		public string SourceInfo { get; set; }

		/// <summary>
		/// The enum is persisted as its numeric value, so reordering its members changes the
		/// meaning of rows already stored.
		/// </summary>
		public AttachmentLocalStatus Status { get; set; }

		public string DocumentId { get; set; }
	}
}
