// Stands in for the Sage 300 People self-service API: device registration, password check, version, QR code, employee details, PDF password.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace VipServer
{
    public static class SessionEndpoints
    {
        /// <summary>Endpoints reached without a session cookie.</summary>
        public static void MapPublic(WebApplication app, VipState state)
        {
            // The QR code's RU: registers a device and answers its token in the PeopleEssUser cookie.
            app.MapPost("/api/mobile/registerDevice/{code}", async (HttpContext context, string code) =>
            {
                var form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : null;
                lock (state.Sync)
                {
                    var employee = state.Data.Employees.FirstOrDefault(e => e.RegistrationCode == code);
                    if (employee == null)
                        return Results.StatusCode(401);
                    if (DateTime.Today > state.QrExpiry)
                        return Results.StatusCode(558);
                    string deviceId = form?["deviceIdentifier"];
                    if (string.IsNullOrEmpty(deviceId))
                        throw new ApiError(400, "The device identifier is required.");
                    var token = NewSession(state, employee, deviceId, form["deviceName"], form["deviceType"]);
                    context.Response.Headers.Append("Set-Cookie", $"PeopleEssUser={token}; path=/");
                    return Results.Json(new { Success = true, Message = "Device registered." });
                }
            });

            // OAuth password grant: checks user name and password.
            app.MapPost("/token", async (HttpContext context) =>
            {
                var form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : null;
                if ((string)form?["grant_type"] != "password")
                    return Results.Json(new { error = "unsupported_grant_type" }, statusCode: 400);
                lock (state.Sync)
                {
                    var employee = state.FindUser(form["username"]);
                    if (employee == null || employee.Password != form["password"])
                        return Results.Json(new { error = "invalid_grant", error_description = "The user name or password is incorrect." }, statusCode: 400);
                    var token = NewSession(state, employee, "web", "Web login", "W");
                    context.Response.Headers.Append("Set-Cookie", $"PeopleEssUser={token}; path=/");
                    return Results.Json(new { access_token = token, token_type = "bearer", expires_in = 1199, userName = employee.UserName });
                }
            });
        }

        private static string NewSession(VipState state, Employee employee, string deviceId, string deviceName, string deviceType)
        {
            var token = Guid.NewGuid().ToString("N");
            state.Sessions[token] = new DeviceSession { Token = token, Employee = employee, DeviceIdentifier = deviceId, DeviceName = deviceName, DeviceType = deviceType };
            return token;
        }

        public static void Map(RouteGroupBuilder api, VipState state)
        {
            api.MapGet("/database/GetPeopleVersion", () => Results.Json(state.Version));

            api.MapGet("/mobile/GetMobileQRCodeString", (HttpContext context) =>
            {
                lock (state.Sync)
                    return Results.Json(state.QrText(VipServerApp.Me(context), VipServerApp.BaseUrl(context.Request)));
            });

            api.MapGet("/mobile/GetEmployeeBasicInfo", (HttpContext context) =>
            {
                var e = VipServerApp.Me(context);
                var manager = state.FindEmployee(e.ManagerEmployeeID);
                return Results.Json(new
                {
                    e.DisplayName, e.EmployeeCode, e.Title, e.Initials, e.FirstName, e.KnownAsName, e.Surname, e.BirthDate,
                    e.LanguageTypeId, e.LanguageType, e.Gender, e.MaritalStatusTypeID, e.MaritalStatusType,
                    ReportToEmployeeID = manager?.EmployeeID ?? 0,
                    ReportsToEmployeeDisplay = manager == null ? null : manager.EmployeeCode + " - " + manager.DisplayName,
                    e.CompanyRuleID, e.CompanyRuleDescription, e.PositionID, e.PositionDisplay, e.PositionDescription
                });
            });

            api.MapGet("/mobile/GetEmployeeContactDetails", (HttpContext context) =>
            {
                var c = VipServerApp.Me(context).Contact;
                return Results.Json(new { c.CellNumber, c.EmailAddress, c.Faxnumber, c.HomeNumber, c.WorkNumber });
            });

            api.MapGet("/mobile/GetEmployeePhoto", (HttpContext context) => Results.Json(new { VipServerApp.Me(context).Photo }));

            api.MapGet("/public/GetEmployeeCalendarDays/{from}/{to}", (DateTime from, DateTime to) =>
            {
                var start = from.Date < state.CalendarStart ? state.CalendarStart : from.Date;
                var end = to.Date > state.CalendarEnd ? state.CalendarEnd : to.Date;
                var days = Enumerable.Range(0, Math.Max(0, (end - start).Days + 1)).Select(i => start.AddDays(i)).Select(d => new
                {
                    CalendarDayId = int.Parse(d.ToString("yyyyMMdd")),
                    Date = d,
                    DayType = state.DayType(d),
                    OtherDayType = state.Holidays.ContainsKey(d) ? "P" : null
                });
                return Results.Json(days.ToList());
            });

            // Body: the encrypted PDF password as a JSON string; no body (or null/empty) removes it.
            api.MapPost("/mobile/createUpdateMobilePinENC", async (HttpContext context) =>
            {
                var body = (await new StreamReader(context.Request.Body).ReadToEndAsync()).Trim();
                var encrypted = body.StartsWith("\"") ? JsonSerializer.Deserialize<string>(body) : body == "null" ? null : body;
                var employee = VipServerApp.Me(context);
                lock (state.Sync)
                {
                    if (string.IsNullOrEmpty(encrypted))
                    {
                        employee.PdfPasswordEncrypted = null;
                        return Results.Json(new { Success = true, Message = "PDF password removed." });
                    }
                    try
                    {
                        if (state.Decrypt(encrypted).Length == 0)
                            return Results.Json(new { Success = false, Message = "The PDF password may not be empty." });
                    }
                    catch (Exception ex) when (ex is FormatException || ex is System.Security.Cryptography.CryptographicException)
                    {
                        return Results.Json(new { Success = false, Message = "The PDF password could not be read." });
                    }
                    employee.PdfPasswordEncrypted = encrypted;
                    return Results.Json(new { Success = true, Message = "PDF password changed." });
                }
            });
        }
    }
}
