/*
 * Fetches an employee's personal details, contact details, photo and calendar entries, with each
 * call asynchronous and cancellable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MivoTro.Models;
using System.Threading;

namespace MivoTro.ApiProviders
{
    public interface IEmployeeApi
    {
        Task<UserPersonalDetails> GetBasicInfoAsync(CancellationToken cancellationToken);

        Task<UserContactDetails> GetContactDetailsAsync(CancellationToken cancellationToken);

        Task<EmployeePhoto> GetEmployeePhotoAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Unlike the other calls, this one takes a date range after the cancellation token and
        /// returns the entries as a list.
        /// </summary>
        Task<List<UserCalendar>> GetUserCalendarEntriesAsync(CancellationToken cancellationToken,
            DateTime fromDate,
            DateTime toDate);
    }
}
