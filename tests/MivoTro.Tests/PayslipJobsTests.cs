/*
 * Drives a phone host through the My Payslips screen against an in-process server and checks what
 * the phone shows and stores. Each test starts a fresh server and data folder, registers the test
 * user, opens the payslip list, then taps rows and queues dialog answers through the shared
 * Terminal. The test edits the server's in-memory payslips under its Sync lock before or between
 * phone actions. Results are read from three places: screen targets whose items are payslip row
 * view models, PDF files in the phone's Documents folder, and viewer lines written to
 * Terminal.Out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MivoTro.Enums;
using MivoTro.Phone;
using MivoTro.ViewModels;
using Xunit;
using Row = MivoTro.ViewModels.PayslipHistoryViewModel.PayslipViewModel;

namespace MivoTro.Tests
{
    /// <summary>Payslips (J18): list, download and view the PDF, delete the local copy; Jane on her phone.</summary>
    public class PayslipJobsTests
    {
        /// <summary>
        /// Midnight on day 1 of the current month: any day in the month gives the same value, so
        /// ranges below are whole calendar months.
        /// </summary>
        static readonly DateTime Month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

        [Fact]
        public async Task MyPayslipsListsPayslipsAndConsolidatedPayslipsOfTheLatest12MonthsNewestFirst()
        {
            await using var server = await Server.StartAsync();
            using var phone = OpenPayslips(server);

            Assert.Contains("Show | Latest 12 Months Payslips", phone.LastScreen.Text);
            // The latest-12-months range runs from day 1 eleven months back to one second before
            // next month starts, so it covers 12 calendar months including the current one.
            AssertShows(phone, server, Month.AddMonths(-11), Month.AddMonths(1).AddSeconds(-1));
            Assert.Contains(Rows(phone), r => r.PayslipType == "Consolidated Payslips");
            Assert.Contains(Rows(phone), r => r.PayslipType == "Payslips");
        }

        [Fact]
        public async Task ATappedPayslipIsDownloadedIntoThePhoneAndThenOpenedInTheViewer()
        {
            await using var server = await Server.StartAsync();
            using var phone = OpenPayslips(server);
            var latest = Rows(phone)[0];

            // Offset 1 taps the target right after the row's label; on a row not yet downloaded
            // that starts the download.
            Tap(phone, latest.Description, 1);
            Assert.Equal(PayslipLocalDocStatus.Downloaded, Row(phone, latest.Description).LocalDocStatus);
            var pdf = Assert.Single(Documents(server));
            // PDF files begin with "%PDF"; the Latin1 read in Documents keeps each byte as one
            // character, so text checks work on the raw file.
            Assert.StartsWith("%PDF", pdf);
            // The upper-cased description appears in parentheses, as a PDF string literal, which
            // ties the file to the tapped payslip.
            Assert.Contains($"({latest.Description.ToUpperInvariant()})", pdf);

            // A second tap on a downloaded row opens it instead of downloading again, and the row
            // then shows the view icon.
            Assert.Contains("(image view_green.png)", Tap(phone, latest.Description, 1));
            // The viewer file name is "Monthly" followed by the period as yyyyMMdd; the next test
            // shows the name without that prefix when the payslip has no pay run.
            Assert.Contains($"[viewer] Monthly{latest.Period:yyyyMMdd}.pdf (application/pdf) is open", Terminal.Out.ToString());
        }

        [Fact]
        public async Task APayslipWithNoPayRunIsDownloadedAndOpened()
        {
            await using var server = await Server.StartAsync();
            lock (server.State.Sync)
                server.State.Payslips.ForEach(p => p.PayRun = null);
            using var phone = OpenPayslips(server);
            var latest = Rows(phone)[0];

            Tap(phone, latest.Description, 1);
            Assert.Equal(PayslipLocalDocStatus.Downloaded, Row(phone, latest.Description).LocalDocStatus);
            Tap(phone, latest.Description, 1);
            Assert.Contains($"[viewer] {latest.Period:yyyyMMdd}.pdf (application/pdf) is open", Terminal.Out.ToString());
        }

        [Fact]
        public async Task AFailedDownloadIsMarkedAndCanBeTriedAgain()
        {
            await using var server = await Server.StartAsync();
            // The server asked for port 0, so its real port comes from the bound URL; the phone is
            // registered to reach the server through the cable rather than directly.
            using var cable = new Cable(new Uri(server.App.Urls.First()).Port);
            using var phone = OpenPayslips(server, cable);
            var latest = Rows(phone)[0];

            // With the cable unplugged the download fails, and the row is marked with an error
            // instead of staying unchanged.
            cable.Unplug();
            Tap(phone, latest.Description, 1);
            Assert.Equal(PayslipLocalDocStatus.DownloadError, Row(phone, latest.Description).LocalDocStatus);

            cable.Plug();
            Tap(phone, latest.Description, 1);
            Assert.Equal(PayslipLocalDocStatus.Downloaded, Row(phone, latest.Description).LocalDocStatus);
        }

        [Fact]
        public async Task DeletingTheLocalCopyRemovesThePdfAndKeepsThePayslipListed()
        {
            await using var server = await Server.StartAsync();
            using var phone = OpenPayslips(server);
            var latest = Rows(phone)[0];
            var count = Rows(phone).Count;
            Tap(phone, latest.Description, 1);

            // Offset 2 taps the second target after the row's label, which deletes the local copy.
            var shown = Tap(phone, latest.Description, 2);
            Assert.DoesNotContain("delete_green", shown);
            Assert.Equal(count, Rows(phone).Count);
            Assert.Equal(PayslipLocalDocStatus.None, Row(phone, latest.Description).LocalDocStatus);
            Assert.Empty(Documents(server));
            phone.Answer("All Downloaded Payslips");
            // The downloaded-only filter now finds nothing, because the single downloaded PDF was
            // deleted.
            Assert.Contains("0 rows", phone.Execute("tap 1"));
        }

        [Fact]
        public async Task TheYearFiltersShowTheirCalendarYear()
        {
            await using var server = await Server.StartAsync();
            using var phone = OpenPayslips(server);

            // Covers the current year and the two before it, three filters in all; each range runs
            // from 1 January to one second before the next 1 January.
            for (var year = DateTime.Today.Year; year > DateTime.Today.Year - 3; year--)
            {
                phone.Answer($"Year {year} Payslips");
                phone.Execute("tap 1");
                AssertShows(phone, server, new DateTime(year, 1, 1), new DateTime(year + 1, 1, 1).AddSeconds(-1));
            }
        }

        [Fact]
        public async Task ACustomRangeAsksFromThenToNotBeforeFromAndBackReturnsToFrom()
        {
            await using var server = await Server.StartAsync();
            using var phone = OpenPayslips(server);
            DateTime from = Month.AddMonths(-13), to = Month.AddMonths(-9).AddDays(-1);

            // Answers are queued in order: the range choice, a From of day 1 of this month, a To
            // one day earlier (rejected), an empty answer that goes back to From, then the real
            // From and To.
            phone.Answer("Custom Date Range", $"{Month:yyyy-MM-dd}", $"{Month.AddDays(-1):yyyy-MM-dd}", "", $"{from:yyyy-MM-dd}", $"{to:yyyy-MM-dd}");
            phone.Execute("tap 1");
            var asked = Terminal.Out.ToString();
            Assert.Contains($"The date may not be before {Month:yyyy-MM-dd}.", asked);
            // Splitting on the prompt gives one more piece than there are prompts, so two pieces
            // beyond one means From was asked twice.
            Assert.Equal(2, asked.Split("Select \"From\" Date").Length - 1);
            Assert.Contains($"Show | From {from:d} To {to:d}", phone.LastScreen.Text);
            AssertShows(phone, server, from, to);

            phone.Answer("Custom Date Range", "");
            Assert.Contains("Show | Latest 12 Months Payslips", phone.Execute("tap 1"));
        }

        [Fact]
        public async Task APayslipAndAConsolidatedPayslipWithTheSameServerIdAreKeptApart()
        {
            await using var server = await Server.StartAsync();
            var month = Month.AddDays(-1);
            lock (server.State.Sync)
            {
                var both = OnServer(server, month, month);
                // Gives the consolidated payslip the normal payslip's server id, so the phone has
                // to tell them apart by something other than that id.
                both.Single(p => p.Type == "Consolidated").Id = both.Single(p => p.Type == "Normal").Id;
            }
            using var phone = OpenPayslips(server);
            string normal = $"Payslip {month:MMMM yyyy}", consolidated = "Consolidated " + normal;

            Tap(phone, normal, 1);
            Tap(phone, consolidated, 1);
            phone.Execute("refresh");
            Tap(phone, normal, 1);
            Tap(phone, consolidated, 1);

            // Each viewer line ends with "is open: " and the file path; 9 is that marker's length,
            // so the substring is the path.
            var opened = Terminal.Out.ToString().Split('\n').Where(l => l.StartsWith("[viewer]"))
                .Select(l => File.ReadAllText(l.Substring(l.IndexOf("is open: ") + 9).Trim(), Encoding.Latin1)).ToList();
            // Only the two taps after the refresh open the viewer; the first two only download.
            Assert.Equal(2, opened.Count);
            Assert.Contains($"({normal.ToUpperInvariant()})", opened[0]);
            Assert.Contains($"({consolidated.ToUpperInvariant()})", opened[1]);
        }

        [Fact]
        public async Task ARefreshKeepsDownloadedPayslipsAndReplacesTheRestWithTheServersList()
        {
            await using var server = await Server.StartAsync();
            using var phone = OpenPayslips(server);
            var rows = Rows(phone);
            Tap(phone, rows[0].Description, 1);
            lock (server.State.Sync)
            {
                // Takes the two newest rows off the server (row 1's period up to row 0's) and
                // renames one payslip in row 2's period.
                var gone = OnServer(server, rows[1].Period, rows[0].Period).Where(p => p.Description == rows[0].Description || p.Description == rows[1].Description);
                server.State.Payslips.RemoveAll(gone.ToList().Contains);
                OnServer(server, rows[2].Period, rows[2].Period).First().Description = "Payslip corrected";
            }

            phone.Execute("refresh");

            var now = Rows(phone);
            Assert.Equal(PayslipLocalDocStatus.Downloaded, now.Single(r => r.Description == rows[0].Description).LocalDocStatus);
            Assert.DoesNotContain(now, r => r.Description == rows[1].Description);
            Assert.Contains(now, r => r.Description == "Payslip corrected");
            // One less row: row 1 is gone, the downloaded row 0 stays, and the renamed payslip
            // replaces its old entry.
            Assert.Equal(rows.Count - 1, now.Count);
        }

        static PhoneHost OpenPayslips(Server server, Cable cable = null)
        {
            var phone = server.StartPhone();
            server.Register(phone, "jane.doe", cable);
            // Registration lands the phone on another page, so the payslip page is opened from the
            // menu and checked by its title.
            Assert.Contains("== My Payslips (PayslipHistoryView) ==", phone.Execute("menu My Payslips"));
            return phone;
        }

        /// <summary>The rows on screen equal the server's payslips of both kinds in the range, newest first.</summary>
        static void AssertShows(PhoneHost phone, Server server, DateTime from, DateTime to)
        {
            var rows = Rows(phone);
            // Descriptions are sorted on both sides, so this compares which payslips are shown,
            // whatever their order.
            Assert.Equal(OnServer(server, from, to).Select(p => p.Description).OrderBy(d => d), rows.Select(r => r.Description).OrderBy(d => d));
            // Order is checked on its own: the periods on screen must already be in descending
            // order.
            Assert.Equal(rows.Select(r => r.Period).OrderByDescending(p => p), rows.Select(r => r.Period));
        }

        static List<VipServer.Payslip> OnServer(Server server, DateTime from, DateTime to)
        {
            // The lock keeps the server's payslip list from being read while the server changes
            // it.
            lock (server.State.Sync)
                return server.State.Payslips.Where(p => p.Employee.UserName == "jane.doe" && p.Period >= from && p.Period <= to).ToList();
        }

        /// <summary>
        /// Only targets whose item is a payslip row count; the filter and other controls are
        /// skipped.
        /// </summary>
        static List<Row> Rows(PhoneHost phone) => phone.LastScreen.Targets.Select(t => t.Item).OfType<Row>().ToList();

        /// <summary>
        /// Single fails the test when the description matches no row or more than one.
        /// </summary>
        static Row Row(PhoneHost phone, string description) => Rows(phone).Single(r => r.Description == description);

        static IEnumerable<string> Documents(Server server)
        {
            var folder = Path.Combine(server.DataFolder, "Documents");
            // A missing Documents folder means nothing was ever downloaded, so an empty list is
            // returned rather than an exception.
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(f => Encoding.Latin1.GetString(File.ReadAllBytes(f))).ToList() : new List<string>();
        }

        /// <summary>
        /// Taps are 1-based: if the row's label is target 3 (0-based), offset 1 sends "tap 5". Only
        /// text followed by " |" counts, so "Payslip X" does not match "Consolidated Payslip X".
        /// </summary>
        static string Tap(PhoneHost phone, string text, int offset)
        {
            var targets = phone.LastScreen.Targets;
            for (int i = 0; i < targets.Count; i++)
                if (targets[i].Text?.StartsWith(text + " |") == true)
                    return phone.Execute($"tap {i + 1 + offset}");
            throw new Xunit.Sdk.XunitException($"No '{text}' on screen:\n{phone.LastScreen.Text}");
        }
    }
}
