/*
 * SQLite row holding one session's access flags for a named module, indexed by session and module.
 */
using SQLite;

namespace MivoTro.Models
{
	public class AccessRight
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		[Indexed]
		public string SessionId { get; set; }

		[Indexed]
		public string ModuleName { get; set; }

		public Enums.AccessRightFlags Access { get; set; }
	}
}
