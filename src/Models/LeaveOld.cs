using System;
using SQLite;

namespace MivoTro.Models
{
    /// <summary>
    /// The Table attribute maps this class onto the LeaveApplication table, so it reads and writes
    /// rows stored under that name, not under the class name. CreatedDate and SubmittedDate are
    /// non-nullable and hold DateTime.MinValue until they are set.
    /// </summary>
    [Table("LeaveApplication")]
    public class LeaveApplicationOld
    {
        /// <summary>
        /// Unique identifier.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Session ID identifying the user.
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// Leave user name.
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Leave application number, empty until submitted to workflow.
        /// </summary>
        public string ReferenceNumber { get; set; }

        /// <summary>
        /// Leave type identification number.
        /// </summary>
        public int LeaveTypeID { get; set; }
    
        /// <summary>
        /// Optional description of leave.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Leave start date.
        /// </summary>
        public DateTime StartDate { get; set; }
    
        /// <summary>
        /// Leave end date.
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// True if only half of the leave type falls on the first leave day.
        /// </summary>
        public bool StartHalfDay { get; set; }

        /// <summary>
        /// True if only half of the leave type falls on the last leave day.
        /// </summary>
        public bool EndHalfDay { get; set; }

        /// <summary>
        /// True if user manually set leave units.
        /// </summary>
        public bool UnitsOverridden { get; set; }

        /// <summary>
        /// Total leave units
        /// </summary>
        public decimal UnitsCapture { get; set; }

        /// <summary>
        /// Leave unit type in capture.
        /// </summary>
        public string UnitTypeFlag { get; set; }

        /// <summary>
        /// Optional comments.
        /// </summary>
        public string Comments { get; set; }

        /// <summary>
        /// Identification of leave type.
        /// </summary>
        public int LeaveReasonID { get; set; }

        /// <summary>
        /// Leave transaction identification number.
        /// </summary>
        public int LeaveTransactionID { get; set; }

        /// <summary>
        /// Leave process identification number.
        /// </summary>
        public int LeaveProcessID { get; set; }

        /// <summary>
        /// Server specified process status code.
        /// </summary>
        public int ProcessStatus { get; set; }

        /// <summary>
        /// Server specified process status display message.
        /// </summary>
        public string ProcessStatusDisplay { get; set; }

        /// <summary>
        /// True if leave may be cancelled by user.
        /// </summary>
        public bool CanCancel { get; set; }

        /// <summary>
        /// True if leave has been cancelled by the user.
        /// </summary>
        public bool IsCancelled { get; set; }

        /// <summary>
        /// Status of how the leave will be submitted.
        /// </summary>
        public int State { get; set; }

        /// <summary>
        /// True if the items should not be submitted to the server.
        /// </summary>
        public bool IsLocal { get; set; }

        /// <summary>
        /// This could include the date it was changed while offline for example.
        /// </summary>
        public string StateMessage { get; set; }

        /// <summary>
        /// The date the leave was created.
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// The date the leave was successfully submitted to the server.
        /// </summary>
        public DateTime SubmittedDate { get; set; }

        /// <summary>
        /// A single AttachmentId with one sent flag allows at most one attachment per application
        /// in this model.
        /// </summary>
        public string AttachmentId { get; set; }

        public bool AttachmentSent { get; set; }
    }
}
