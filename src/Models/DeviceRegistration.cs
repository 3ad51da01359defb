/*
 * SQLite row storing a device identifier and display name under an auto-incremented, nullable Id.
 */
using SQLite;

namespace MivoTro.Models
{
	public class DeviceRegistration
	{ 
		/// <summary>
		/// Unique Identifier
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int? Id { get; set; }

		public string DeviceId { get; set; }
		public string DeviceName { get; set; }
	}
}
