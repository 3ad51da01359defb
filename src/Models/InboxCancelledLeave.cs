/*
 * SQLite row for one cancelled-leave item in an approver's inbox, scoped by SessionId. It carries
 * the employee's codes and names, workflow identifiers (process, step, approver, business object
 * and type), submission and leave dates, units and comments. State records the approver's pending
 * or confirmed action locally, using values from the nested LeaveState class, and ExtraInformation
 * carries free text alongside it.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace MivoTro.Models
{
    public class InboxCancelledLeave
    {  
        /// <summary>
        /// Unique identifier
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Session ID identifying the employee.
        /// </summary>
        [Indexed]
        public string SessionId { get; set; }

        public string EmployeeCode { get; set; }
        public string EntityCode { get; set; }

        public string Title { get; set; }

        public string Initials { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string KnownAsName { get; set; }

        public string StepStatus { get; set; }

        public string ProcessStatus { get; set; }
        public int ProcessStatusID { get; set; }
        public int ProcessID { get; set; }
        public int StepApproverID { get; set; }
        public string ApprovalMandatory { get; set; }
        public int EmployeeID { get; set; }
        public int AttachmentCount { get; set; }
        public int ApprovalStatus { get; set; }
        public DateTime DateSubmitted { get; set; }
        public Double TotalUnits { get; set; }
        public int StepID { get; set; }
        public int WorkflowBOID { get; set; }
        public int WorkflowTypeID { get; set; }
        public string TypeDescription { get; set; }
        public string LeaveReason { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public string EntitlementUnits { get; set; }
        public int ReAssignToId { get; set; }
        public string Comment { get; set; }
        public string ApproverComment { get; set; }

        /// <summary>
        /// Expected to hold one of the LeaveState constants; it is a plain int, so nothing here
        /// stops other values from being stored.
        /// </summary>
        public int State { get; set; }
        public string ExtraInformation { get; set; }

        /// <summary>
        /// Values of <see cref="State"/> while an approver's action is sent and then confirmed.
        /// </summary>
        public static class LeaveState
        {
            /// <summary>
            /// Each constant is an alias for an InboxApprovalState value, so cancelled and regular
            /// inbox items share one numbering, and changing InboxApprovalState changes what these
            /// rows mean. Each action has two values: the one for a submission still in progress
            /// (for example ToApprove) and the one for its confirmed result (Approved). Because
            /// these are const, their values are compiled into any code that uses them.
            /// </summary>
            public const int ToApprove = InboxApprovalState.SubmittingApprove;
            public const int Approved = InboxApprovalState.Approved;
            public const int ToReject = InboxApprovalState.SubmittingReject;
            public const int Rejected = InboxApprovalState.Rejected;
            public const int ToReassign = InboxApprovalState.SubmittingReassign;
            public const int Reassigned = InboxApprovalState.Reassigned;
            public const int ToResubmit = InboxApprovalState.SubmittingResubmit;
            public const int Resubmitted = InboxApprovalState.Resubmitted;
        }
    }
}
