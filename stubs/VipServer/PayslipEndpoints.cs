// Stands in for the Sage 300 People self-service API: the employee's payslips and their PDFs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace VipServer
{
    public static class PayslipEndpoints
    {
        public static void Map(RouteGroupBuilder api, VipState state)
        {
            // ?from=yyyy-MM-dd&to=yyyy-MM-dd&type=Payslips|Consolidated Payslips
            api.MapGet("/payslips", (HttpContext context, DateTime? from, DateTime? to, string type) =>
            {
                var me = VipServerApp.Me(context);
                lock (state.Sync)
                    return Results.Json(state.Payslips
                        .Where(p => p.Employee == me && (from == null || p.Period >= from.Value.Date) && (to == null || p.Period <= to.Value.Date)
                            && (string.IsNullOrEmpty(type) || p.PayslipType.Contains(type)))
                        .OrderByDescending(p => p.Period)
                        .Select(p => new { p.Id, Company = state.Data.Company.Name, Employee = me.EmployeeCode + " - " + me.DisplayName, p.Period, p.PayRun, p.Type, p.Description, p.PayslipType })
                        .ToList());
            });

            api.MapGet("/payslips/{id:int}.pdf", (HttpContext context, int id, string type) =>
            {
                var me = VipServerApp.Me(context);
                Payslip payslip;
                lock (state.Sync)
                    payslip = state.Payslips.FirstOrDefault(p => p.Id == id && p.Employee == me && (string.IsNullOrEmpty(type) || p.PayslipType.Contains(type)))
                        ?? throw new ApiError(404, "Payslip not found.");
                return Results.File(Pdf.Build(PayslipLines(state, payslip)), "application/pdf", payslip.PayRun?.Trim() + payslip.Period.ToString("yyyyMMdd") + ".pdf");
            });
        }

        private static IEnumerable<string> PayslipLines(VipState state, Payslip payslip)
        {
            var e = payslip.Employee;
            var currency = state.Data.Company.Currency ?? "";
            string Amount(decimal value) => (currency + " " + value.ToString("#,##0.00", CultureInfo.InvariantCulture)).PadLeft(16);
            string Line(PayLine line) => "  " + line.Description.PadRight(40) + Amount(line.Amount);
            var earnings = e.Earnings.Sum(l => l.Amount);
            var deductions = e.Deductions.Sum(l => l.Amount);
            return new[]
            {
                state.Data.Company.Name, payslip.Description.ToUpperInvariant(), "",
                "Employee:   " + e.EmployeeCode + " - " + e.DisplayName, "Position:   " + e.PositionDescription,
                "Pay run:    " + payslip.PayRun, "Period end: " + payslip.Period.ToString("yyyy-MM-dd"), "", "Earnings"
            }.Concat(e.Earnings.Select(Line)).Concat(new[] { "Deductions" }).Concat(e.Deductions.Select(Line)).Concat(new[]
            {
                "", "Total earnings".PadRight(42) + Amount(earnings), "Total deductions".PadRight(42) + Amount(deductions),
                "Nett pay".PadRight(42) + Amount(earnings - deductions)
            });
        }
    }
}
