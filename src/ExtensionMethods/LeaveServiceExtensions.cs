/*
 * A leave application is server-bound in every state except ApplicationError, Applying, Draft and
 * ApplicationWarning.
 */
using Autofac;
using MivoTro.Models;

namespace MivoTro.ExtensionMethods
{
    public static class LeaveServiceExtensions
    {
        public static bool IsServerBound(this LeaveApplication leave)
        {
            return leave.State != LeaveStatus.ApplicationError
                && leave.State != LeaveStatus.Applying
                && leave.State != LeaveStatus.Draft
                && leave.State != LeaveStatus.ApplicationWarning;
        }
    }
}
