/*
 * SQLite row for one leave request waiting on the current approver, scoped by SessionId. It
 * carries the applicant's codes and names, leave dates, units captured, taken and available,
 * workflow and transaction identifiers, reassignment and parking details, escalation flags and
 * comments. State and ExtraInformation hold the local progress of the approver's action, as in
 * InboxCancelledLeave, but this class declares no constants for State.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace MivoTro.Models
{
    public class InboxLeave
    {
        /// <summary>
        /// Unique identifier.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// Session ID identifying the employee.
        /// </summary>
        [Indexed]
        public string SessionId { get; set; }

        public int LeaveTransactionID { get; set; }

        public int CancelTransactionID { get; set; }
        public int StepApproverID { get; set; }

        public string EntityCode { get; set; }

        public string EmployeeCode { get; set; }

        public string Title { get; set; }

        public string Initials { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string KnownAsName { get; set; }
        /// <summary>
        /// FromDate, ToDate and the other DateTime fields are non-nullable, so a row that sets no
        /// date holds DateTime.MinValue rather than null.
        /// </summary>
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }

        public double UnitsCapture { get; set; }

        public double Available { get; set; }

        public string LeaveReason { get; set; }

        public string ProcessStatus { get; set; }
        public int ProcessStatusID { get; set; }
        public int ProcessID { get; set; }
        public string ApprovalMandatory { get; set; }
        public string LeaveType { get; set; }
        public int EmployeeID { get; set; }

        public int ReAssignToId { get; set; }
        public string ReAssignToDisplay { get; set; }
        /// <summary>
        /// When no parking expiry has been set, this holds DateTime.MinValue.
        /// </summary>
        public DateTime ParkExpiryDate { get; set; }

        public bool HasAttachments { get; set; }

        public bool CanPark { get; set; }
        public string StepStatus { get; set; }
        public bool IsEscalated { get; set; }

        public DateTime DateSubmitted { get; set; }
        public bool IsEscalation { get; set; }

        public int WorkflowBOID { get; set; }

        public int WorkflowTypeID { get; set; }

        public string EntitlementUnits { get; set; }
        public double UnitsTaken { get; set; }
        public string Comment { get; set; }
        public string ApproverComment { get; set; }

        public int State { get; set; }
        public string ExtraInformation { get; set; }
    }
}
