/*
 * Pairs a returned leave application with the validation exceptions reported for it.
 */
using System.Collections.Generic;

namespace MivoTro.Models
{
    public class LeaveApplicationResponse
    {
        public LeaveApplication LeaveApplication { get; set; }

        public IList<LeaveException> Exceptions { get; set; }
    }
}
