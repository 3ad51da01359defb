/*
 * A read-only pair of dates, FromDate and ToDate.
 */
using System;
namespace MivoTro.Interfaces
{
    public interface IDateRange
    {
        DateTime FromDate { get; }

        DateTime ToDate { get; }
    }
}
