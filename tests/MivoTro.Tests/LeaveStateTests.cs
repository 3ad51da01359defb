/*
 * Tests two leave application helpers: which states count as bound for the server, and how a
 * dotted property path reads through a null member.
 */
using MivoTro.Enums;
using MivoTro.ExtensionMethods;
using MivoTro.Models;
using Xunit;

namespace MivoTro.Tests
{
    public class LeaveStateTests
    {
        [Theory]
        [InlineData(LeaveApplicationState.Draft, false)]
        [InlineData(LeaveApplicationState.AwaitingSubmission, false)]
        [InlineData(LeaveApplicationState.ApprovalFailedWithError, false)]
        [InlineData(LeaveApplicationState.ApprovalFailedWithWarning, false)]
        [InlineData(LeaveApplicationState.SubmittedApprovalNotVerified, true)]
        [InlineData(LeaveApplicationState.SubmittedCancellationNotVerified, true)]
        [InlineData(LeaveApplicationState.CancelApproved, true)]
        [InlineData(LeaveApplicationState.Declined, true)]
        public void OnlyLeaveThatReachedTheServerIsServerBound(LeaveApplicationState state, bool serverBound)
        {
            // The model keeps its state as an int, so the enum is cast on the way in.
            var leave = new LeaveApplication { State = (int)state };

            Assert.Equal(serverBound, leave.IsServerBound());
        }

        [Fact]
        public void APropertyPathThroughANullValueReadsAsNull()
        {
            var leave = new LeaveApplication();

            // A freshly built application is expected to stop at the null Description and yield
            // null, rather than throw while reading Length.
            Assert.Null(leave.TryGetPropertyValue("Description.Length"));
        }
    }
}
