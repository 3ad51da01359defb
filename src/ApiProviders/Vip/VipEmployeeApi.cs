/*
 * Reads the signed-in employee's own profile, contact details, photo and calendar days from the
 * server and maps each response onto the app's models. Each method sends one GET through the
 * session, which first checks the host version. GetResultAsync turns the JSON body into a private
 * DTO, and the method then copies the fields across and stamps the result with the session's Id,
 * plus the user id where the model has one. No state is kept between calls beyond the session
 * given to the constructor.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MivoTro.ExtensionMethods;
using MivoTro.Interfaces;
using System;
using MivoTro.Models;

namespace MivoTro.ApiProviders.Vip
{
    public partial class VipApiProvider
    {
        private class VipEmployeeApi : IEmployeeApi
        {
            /// <summary>
            /// Autofac delegate factory used by VipApiProvider to create an instance bound to a
            /// given session. The constructor needs nothing else.
            /// </summary>
            public delegate VipEmployeeApi Factory(VipSession session);

            private readonly VipSession _session;

            public VipEmployeeApi(VipSession session)
            {
                _session = session;
            }

            /// <summary>
            /// Combines the server fields with the session's Id and UserId. UserId comes from the
            /// registration data, not from this response.
            /// </summary>
            public async Task<UserPersonalDetails> GetBasicInfoAsync(CancellationToken cancellationToken)
            {
                var basicInfo = await _session.HttpGetAsync("api/mobile/GetEmployeeBasicInfo", cancellationToken).GetResultAsync<DtoVipEmployeeBasicInfo>();

                // Field names differ in casing between DTO and model, e.g. LanguageTypeId goes to
                // LanguageTypeID and MaritalStatusTypeID goes to MaritalStatusTypeId. Keep each
                // pairing as written when editing.
                return new UserPersonalDetails
                {
                    SessionId = _session.Id,
                    UserId = _session.UserId,
                    EmployeeCode = basicInfo.EmployeeCode,
                    DisplayName = basicInfo.DisplayName,
                    Title = basicInfo.Title,
                    Initials = basicInfo.Initials,
                    FirstName = basicInfo.FirstName,
                    KnownAsName = basicInfo.KnownAsName,
                    Surname = basicInfo.Surname,
                    BirthDate = basicInfo.BirthDate,
                    LanguageTypeID = basicInfo.LanguageTypeId,
                    LanguageType = basicInfo.LanguageType,
                    Gender = basicInfo.Gender,
                    MaritalStatusTypeId = basicInfo.MaritalStatusTypeID,
                    MaritalStatusType = basicInfo.MaritalStatusType,

                    CompanyRuleDescription = basicInfo.CompanyRuleDescription,
                    CompanyRuleID = basicInfo.CompanyRuleID,
                    PositionID = basicInfo.PositionID,
                    PositionDisplay = basicInfo.PositionDisplay,
                    PositionDescription = basicInfo.PositionDescription,
                    ReportsToEmployeeDisplay = basicInfo.ReportsToEmployeeDisplay,
                    ReportToEmployeeID = basicInfo.ReportToEmployeeID
                };
            }

            /// <summary>
            /// The email and the four phone numbers are copied one-to-one. Only SessionId is added
            /// from the session.
            /// </summary>
            public async Task<UserContactDetails> GetContactDetailsAsync(CancellationToken cancellationToken)
            {
                var contactDetails = await _session.HttpGetAsync("api/mobile/GetEmployeeContactDetails", cancellationToken).GetResultAsync<DtoVipContactDetails>();

                return new UserContactDetails
                {
                    SessionId = _session.Id,
                    EmailAddress = contactDetails.EmailAddress,
                    HomeNumber = contactDetails.HomeNumber,
                    Faxnumber = contactDetails.Faxnumber,
                    CellNumber = contactDetails.CellNumber,
                    WorkNumber = contactDetails.WorkNumber
                };
            }

            /// <summary>
            /// The photo is a byte array, which Newtonsoft.Json decodes from a base64 string in the
            /// JSON. It is passed through unchanged as the Image.
            /// </summary>
            public async Task<EmployeePhoto> GetEmployeePhotoAsync(CancellationToken cancellationToken)
            {
                var employeePhoto = await _session.HttpGetAsync("api/mobile/GetEmployeePhoto", cancellationToken)
                    .GetResultAsync<DtoVipEmployeePhoto>();

                return new EmployeePhoto
                {
                    SessionId = _session.Id,
                    Image = employeePhoto.Photo
                };
            }

            /// <summary>
            /// Both bounds are formatted as yyyy-MM-dd with the invariant culture and put into the
            /// path as two segments. Any time of day on fromDate or toDate is dropped before the
            /// request.
            /// </summary>
            public async Task<List<UserCalendar>> GetUserCalendarEntriesAsync(CancellationToken cancellationToken, DateTime fromDate, DateTime toDate)
            {
                var vipUserCalendarItems = await _session.HttpGetAsync("api/public/GetEmployeeCalendarDays/" + fromDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "/" + toDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), cancellationToken).GetResultAsync<List<DtoVipUserCalendar>>();
                var userCalendars = new List<UserCalendar>();

                foreach (var userCalendar in vipUserCalendarItems)
                {
                    // Task.Yield hands control back once per item, so a long list is not mapped in
                    // one synchronous stretch on the caller's context.
                    await Task.Yield();
                    userCalendars.Add(new UserCalendar()
                    {
                        SessionId = _session.Id,
                        UserId = _session.UserId,
                        CalendarDayId = userCalendar.CalendarDayId,
                        Date = userCalendar.Date,
                        DayType = userCalendar.DayType,
                        OtherDayType = userCalendar.OtherDayType
                    });
                }

                return userCalendars;
            }

            #region Data Transfer Objects

            /// <summary>
            /// Shape of each calendar day in the response. DayType is a decimal and OtherDayType is
            /// text, and both are copied as they are.
            /// </summary>
            private class DtoVipUserCalendar
            {
                public int CalendarDayId { get; set; }
                public DateTime Date { get; set; }
                public decimal DayType { get; set; }
                public string OtherDayType { get; set; }
            }

            private class DtoVipContactDetails
            {
                public string CellNumber { get; set; }
                public string EmailAddress { get; set; }
                public string Faxnumber { get; set; }
                public string HomeNumber { get; set; }
                public string WorkNumber { get; set; }
            }

            /// <summary>
            /// Property names mirror the JSON keys of GetEmployeeBasicInfo. Newtonsoft.Json matches
            /// keys to properties without regard to case by default, so renaming a property changes
            /// which key is read.
            /// </summary>
            private class DtoVipEmployeeBasicInfo
            {
                public string DisplayName { get; set; }
                public string EmployeeCode { get; set; }
                public string Title { get; set; }
                public string Initials { get; set; }
                public string FirstName { get; set; }
                public string KnownAsName { get; set; }
                public string Surname { get; set; }
                public DateTime BirthDate { get; set; }
                public int LanguageTypeId { get; set; }
                public string LanguageType { get; set; }
                public string Gender { get; set; }
                public int MaritalStatusTypeID { get; set; }
                public string MaritalStatusType { get; set; }
                public int ReportToEmployeeID { get; set; }
                public string ReportsToEmployeeDisplay { get; set; }
                public int CompanyRuleID { get; set; }
                public string CompanyRuleDescription { get; set; }
                public int PositionID { get; set; }
                public string PositionDisplay { get; set; }
                public string PositionDescription { get; set; }
            }

            /// <summary>
            /// Single-field reply of GetEmployeePhoto.
            /// </summary>
            private class DtoVipEmployeePhoto
            {
                public byte[] Photo { get; set; }
            }

            #endregion
        }
    }
}
