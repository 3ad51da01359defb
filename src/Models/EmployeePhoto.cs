using SQLite;

namespace MivoTro.Models
{
    /// <summary>
    /// The image is kept as a raw byte blob in the row and is linked to its owner only by
    /// SessionId.
    /// </summary>
    public class EmployeePhoto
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
        /// Image bytes.
        /// </summary>
        public byte[] Image { get; set; }
    }
}
