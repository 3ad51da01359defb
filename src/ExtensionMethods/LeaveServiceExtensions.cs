using Autofac;
using MivoTro.Models;

namespace MivoTro.ExtensionMethods
{
    public static class LeaveServiceExtensions
    {
        public static bool IsServerBound(this LeaveApplication leave)
        {
            return leave.State != 3
                && leave.State != 1
                && leave.State != 5
                && leave.State != 4;
        }
    }
}
