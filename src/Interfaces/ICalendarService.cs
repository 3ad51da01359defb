/*
 * Offers the user's calendar entries both as a DataSyncOp and through a synchronous getter.
 */
using System.Collections.Generic;
using MivoTro.Core;
using MivoTro.Models;
using MivoTro.Utility;

namespace MivoTro.Interfaces
{
    public interface ICalendarService
    {
        DataSyncOp<IEnumerable<UserCalendar>> CalendarEntriesSyncOp { get; }

        IEnumerable<UserCalendar> GetCalendarEntries();
    }
}
