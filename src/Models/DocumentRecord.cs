/*
 * SQLite row describing one stored document for a session: its name, extension, content hash, MIME
 * type, size in bytes and owner.
 */
using SQLite;

namespace MivoTro.Models
{
	public class DocumentRecord
	{
		/// <summary>
		/// The string key is set by the caller; SQLite does not generate it.
		/// </summary>
		[PrimaryKey]
		public string Id { get; set; }

		/// <summary>
		/// Session ID identifying the user.
		/// </summary>
		[Indexed]
		public string SessionId { get; set; }

		public string Name { get; set; }

		public string Extension { get; set; }

		public string ContentHash { get; set; }

		public string ContentType { get; set; }

		public long ContentSize { get; set; }

		public string Owner { get; set; }
	}
}
