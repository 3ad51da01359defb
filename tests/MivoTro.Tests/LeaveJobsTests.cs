/*
 * Tests the employee's own leave on a simulated phone against an in-process server. It covers the
 * history list with search and refresh, applying with units counted from holidays, half days and
 * leave type rules, attachments, drafts, submissions failed with errors or warnings, deletion,
 * cancellation, and queuing while the connection is down. Tests seed server state directly under
 * its Sync lock and drive the phone through Do and Fill, which find targets by text and run verbs
 * such as tap, pick, type and date on them. Assertions check both the screen text and the server's
 * leave records.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using MivoTro.Controls.ApolloStyle;
using MivoTro.Interfaces;
using MivoTro.Phone;
using MivoTro.ViewModels;
using SkiaSharp;
using VipServer;
using Xamarin.Forms;
using Xunit;

namespace MivoTro.Tests
{
    /// <summary>My leave: history, apply (with attachments), drafts, details, delete and cancel, on the phone against the server replacement.</summary>
    public class LeaveJobsTests
    {
        [Fact]
        public async Task HistoryListsTheServersLeaveAndTheDraftsSortedSearchableAndRefreshed()
        {
            await using var server = await Server.StartAsync();
            // QuietMonday keeps holidays out of the test dates, so unit counts depend only on
            // weekdays.
            var monday = QuietMonday(server);
            Seed(server, "REF-OLD", monday, monday.AddDays(1), VipState.Approved);
            Seed(server, "REF-NEW", monday.AddDays(7), monday.AddDays(8), VipState.Pending);
            using var phone = server.StartPhone();
            server.Register(phone, "jane.doe");
            // A draft for the third week is kept on the phone only.
            Fill(phone, "Annual Leave", monday.AddDays(14), monday.AddDays(14));
            Do(phone, "tap", "(Draft)");

            // The draft comes first, then the server's leave newest first: REF-NEW, covering days
            // 7 to 8 and shown as 2 Days, before REF-OLD.
            var rows = Rows(phone.Screen());
            Assert.Equal(3, rows.Count);
            Assert.Contains("Status:Draft", rows[0]);
            Assert.Contains($"Ref# REF-NEW | From {monday.AddDays(7):dd MMM yy} to {monday.AddDays(8):dd MMM yy} (2 Days) | Status:Pending Approval", rows[1]);
            Assert.Contains("Ref# REF-OLD", rows[2]);
            Assert.Contains("Status:Approved", rows[2]);

            // Searching for approved matches status text, which leaves only REF-OLD. The regex
            // pulls the reference out of each row.
            Assert.Equal(new[] { "REF-OLD" }, Rows(Do(phone, "type", "(search", "approved")).Select(r => Regex.Match(r, "REF-\\w+").Value));
            Do(phone, "type", "(search", "");
            // Leave added on the server after the list loaded appears only after a refresh.
            Seed(server, "REF-WEB", monday.AddDays(21), monday.AddDays(21), VipState.Pending);
            Assert.Contains("Ref# REF-WEB", phone.Execute("refresh"));
        }

        [Fact]
        public async Task APhoneWithAnotherCalendarAsksTheServerForTheLeaveOfTheRightYears()
        {
            await using var server = await Server.StartAsync();
            Seed(server, "REF-OLD", QuietMonday(server), QuietMonday(server), VipState.Approved);
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");     // Buddhist calendar: 2026 is 2569
            try
            {
                using var phone = server.StartPhone();
                // REF-OLD shows only if the years the phone asks the server for match the server's
                // calendar.
                Assert.Contains("Ref# REF-OLD", server.Register(phone, "jane.doe"));
            }
            finally
            {
                // The culture is restored in finally, so later tests run under the original
                // culture.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public async Task ApplyingSendsTheLeaveWithTheUnitsCountedOnThePhone()
        {
            await using var server = await Server.StartAsync();
            var monday = QuietMonday(server);
            using var phone = server.StartPhone();
            server.Register(phone, "jane.doe");

            Do(phone, "tap", "Apply New Leave");
            Do(phone, "tap", "< Select Leave Type >");
            // A refresh of the leave type list reloads it from the server, which returns 4 types.
            Assert.Contains("(list: 4 rows, pull to refresh)", phone.Execute("refresh"));
            phone.Execute("back");
            // Monday and Tuesday of an hours type at 8 work hours a day make 16. The form is
            // already open, so Fill does not tap Apply New Leave.
            Assert.Equal(16m, Units(Fill(phone, "Family Responsibility", monday, monday.AddDays(1), "Sick child", false)));
            Do(phone, "type", "(text box", "School closed");
            var history = Do(phone, "tap", "(Submit Leave Application)");

            Assert.Contains("Family Responsibility | Ref# D", history);
            Assert.Contains($"From {monday:dd MMM yy} to {monday.AddDays(1):dd MMM yy} (16 Hours) | Status:Pending Approval", history);
            var leave = LeavesOf(server, "jane.doe").Single();
            // The server's record holds the chosen type and reason ids, the 16 units counted on
            // the phone and the typed comment.
            Assert.Equal((3, 31, 16m, "School closed"), (leave.Type.LeaveTypeID, leave.Reason.LeaveReasonId, leave.Units, leave.Comment));
        }

        [Fact]
        public async Task AttachmentsAreResizedKeptUntilSubmittedThenUploadedAndRemovedFromThePhone()
        {
            await using var server = await Server.StartAsync();
            var monday = QuietMonday(server);
            var photo = Path.Combine(server.DataFolder, "photo.png");
            var note = Path.Combine(server.DataFolder, "note.pdf");
            Directory.CreateDirectory(server.DataFolder);
            // A 2400 by 1600 PNG has 3,840,000 pixels.
            using (var bitmap = new SKBitmap(2400, 1600))
            using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                File.WriteAllBytes(photo, data.ToArray());
            File.WriteAllText(note, "%PDF-1.4\n%%EOF\n");
            using var phone = server.StartPhone();
            server.Register(phone, "jane.doe");

            Fill(phone, "Family Responsibility", monday, monday, "Sick child");
            // The answer carries both the picker choice and the file path for the attachment
            // prompt raised by the next tap.
            phone.Answer("Camera", photo);
            Do(phone, "tap", "ic_action_new_attachment");
            phone.Answer("Files", note);
            Do(phone, "tap", "ic_action_new_attachment");
            // Tapping an attachment asks for Delete or View, and the answer given first removes
            // note.pdf.
            phone.Answer("Delete Attachment");
            Do(phone, "tap", "(note.pdf)");
            phone.Answer("View Attachment");
            // The photo is kept as photo.jpg, a JPEG, and viewing it writes to the terminal.
            var form = Do(phone, "tap", "(photo.jpg)");
            Assert.DoesNotContain("note.pdf", form);
            Assert.Contains("[viewer] photo.jpg (image/jpeg)", Terminal.Out.ToString());
            Do(phone, "tap", "(Submit Leave Application)");

            var attachment = LeavesOf(server, "jane.doe").Single().Attachments.Single();
            using var uploaded = SKBitmap.Decode(attachment.Content);
            Assert.Equal("photo.jpg", attachment.FileName);
            // The upload has between 2,000,000 and 2,073,600 pixels, so the 3,840,000-pixel photo
            // was scaled down before it was sent.
            Assert.InRange(uploaded.Width * uploaded.Height, 2000000, 2073600);
            // After the upload, the local copies in the Documents folder are gone.
            Assert.Empty(Directory.GetFiles(Path.Combine(server.DataFolder, "Documents")));
        }

        /// <summary>Attachments go to api/content/postContent (host before 17.2.3) or postContentCustom.</summary>
        [Theory]
        [InlineData("17.2.2.0")]
        [InlineData("17.2.3.0")]
        public async Task AnAttachmentIsUploadedWholeFromAStreamThatGivesItInPieces(string version)
        {
            await using var server = await Server.StartAsync("--version", version);
            var monday = QuietMonday(server);
            Seed(server, "REF-1", monday, monday, VipState.Pending);
            var leave = LeavesOf(server, "jane.doe").Single();
            // 5000 bytes cycling through 0 to 255. Trickle hands them out at most 1000 at a time,
            // so the upload has to read until the stream ends.
            var content = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();

            // The leave API is called directly from a built container, on the UI thread.
            await Server.OnUiThread(async () =>
            {
                using var container = server.BuildContainer();
                var session = await server.RegisterAsync(container.Resolve<ISessionService>(), "jane.doe");
                await container.Resolve<IApiService>().CreateLeaveApi(session).UploadAttachmentAsync(CancellationToken.None,
                    new Models.LeaveApplication { LeaveTransactionID = leave.LeaveTransactionID, LeaveProcessID = leave.Process.ProcessID, ReferenceNumber = "REF-1" },
                    new Trickle(content), "note.pdf", "application/pdf");
            });

            // The server has to hold all 5000 bytes in order.
            Assert.Equal(content, LeavesOf(server, "jane.doe").Single().Attachments.Single().Content);
        }

        [Fact]
        public async Task ADraftStaysOnThePhoneAndOpensWithItsValuesToBeSubmitted()
        {
            await using var server = await Server.StartAsync();
            var monday = QuietMonday(server);
            using var phone = server.StartPhone();
            server.Register(phone, "jane.doe");
            Fill(phone, "Annual Leave", monday, monday.AddDays(1), "Vacation");
            Assert.Contains("Status:Draft", Do(phone, "tap", "(Draft)"));
            Assert.Contains("Draft Saved.", Terminal.Out.ToString());
            // A draft reaches no server.
            Assert.Empty(LeavesOf(server, "jane.doe"));

            // Yes answers the prompt the edit icon raises.
            phone.Answer("Yes");
            var form = Do(phone, "tap", "edit_green");
            // The form reopens with the draft's type, shown with 13 Days, its reason and its to
            // date.
            Assert.Contains("Annual Leave (13 Days)", form);
            Assert.Contains("Vacation", form);
            Assert.Contains($"(date) {monday.AddDays(1):yyyy-MM-dd}", form);
            // nth 1 picks the second date field, the to date. Moving it to Wednesday gives three
            // working days.
            Assert.Equal(3m, Units(Do(phone, "date", "(date)", $"{monday.AddDays(2):yyyy-MM-dd}", 1)));
            Assert.Contains("Status:Pending Approval", Do(phone, "tap", "(Submit Leave Application)"));

            var leave = LeavesOf(server, "jane.doe").Single();
            // The server records the reason saved with the draft and the 3 units counted after the
            // edit.
            Assert.Equal((11, 3m), (leave.Reason.LeaveReasonId, leave.Units));
            // Submitting turns the draft row into the submitted leave rather than adding a row.
            Assert.Single(Rows(phone.Screen()));
        }

        [Fact]
        public async Task ALeaveFailedWithWarningsShowsThemAndIsSentAgainIgnoringThem()
        {
            await using var server = await Server.StartAsync();
            var monday = QuietMonday(server);
            using var phone = server.StartPhone();
            server.Register(phone, "jane.doe");
            // Leave from Monday to 25 days later exceeds the 13-day balance, so the server answers
            // with a warning and stores nothing.
            Fill(phone, "Annual Leave", monday, monday.AddDays(25));
            Assert.Contains("Status:Failed with warning(s).", Do(phone, "tap", "(Submit Leave Application)"));
            Assert.Empty(LeavesOf(server, "jane.doe"));

            // Opening the failed leave shows the warning text the server sent.
            Assert.Matches("Units: The \\d+ Days applied for exceed the 13 Days available.", Do(phone, "tap", "edit_green"));
            phone.Answer("Yes");
            Assert.Contains("Status:Pending Approval", Do(phone, "tap", "Ignore Warning(s) And Submit"));

            // The leave sent again keeps its original to date.
            Assert.Equal(monday.AddDays(25), LeavesOf(server, "jane.doe").Single().ToDate);
        }

        [Fact]
        public async Task DeletingALocalLeaveAsksThenRemovesItFromThePhoneOnly()
        {
            await using var server = await Server.StartAsync();
            var monday = QuietMonday(server);
            using var phone = server.StartPhone();
            server.Register(phone, "jane.doe");
            Fill(phone, "Annual Leave", monday, monday);
            Do(phone, "tap", "(Draft)");

            // No answer is queued for this first delete, and the row stays.
            Do(phone, "tap", "delete_green");
            Assert.Single(Rows(phone.Screen()));
            phone.Answer("Yes");
            // With Yes queued, the second delete removes the draft.
            Assert.Empty(Rows(Do(phone, "tap", "delete_green")));

            Assert.Contains("will be deleted from the history", Terminal.Out.ToString());
            // A refresh does not bring the draft back, because the server never had it.
            Assert.Empty(Rows(phone.Execute("refresh")));
            Assert.Empty(LeavesOf(server, "jane.doe"));
        }

        [Fact]
        public async Task CancellingASubmittedLeaveReachesTheServerAtOnceAndTheManagersInbox()
        {
            await using var server = await Server.StartAsync();
            var monday = QuietMonday(server);
            LeaveTransaction leave;
            using (var phone = server.StartPhone())
            {
                server.Register(phone, "jane.doe");
                Fill(phone, "Annual Leave", monday, monday);
                Do(phone, "tap", "(Submit Leave Application)");

                phone.Answer("Yes");
                // The cancellation is sent at once, and the server moves the leave to Cancellation
                // Pending.
                Assert.Contains("Status:Cancellation Pending", Do(phone, "tap", "cancel_green"));
                leave = LeavesOf(server, "jane.doe").Single();
                Assert.Equal(VipState.CancellationPending, leave.Process.Status);
            }

            // The manager's phone uses a data folder of its own.
            using (var manager = server.StartPhone(Path.Combine(server.DataFolder, "john")))
            {
                server.Register(manager, "john.smith");
                manager.Execute("menu Leave Cancellations");
                Assert.Contains("Annual Leave", Rows(manager.Execute("refresh")).Single());
            }
            // The cancellation is approved directly on the server as its step approver.
            lock (server.State.Sync)
                server.State.Action(server.State.FindUser("john.smith"), "approve", leave.Cancellation.ProcessID, leave.Cancellation.StepApproverID, "");

            // No folder is given, so this phone opens the employee's data folder, which is already
            // registered, and only refreshes.
            using var again = server.StartPhone();
            Assert.Contains("Status:Cancelled", Rows(again.Execute("refresh")).Single());
        }

        [Theory]
        [InlineData("Annual Leave", 0, 4, 3.5)]            // working days: the holiday counts 0, the half day 0.5
        [InlineData("Annual Leave", 4, 7, 2)]              // Friday to Monday: the weekend counts 0
        [InlineData("Family Responsibility", 0, 4, 28)]    // hours: days times the 8 work hours
        [InlineData("Study Leave", 0, 4, 32)]              // count full day: the half day counts 1
        [InlineData("Sick Leave", 0, 6, 6)]                // calendar days (set below): only the holiday counts 0
        public async Task TheUnitsAreCountedFromTheCalendarAndTheLeaveType(string type, int from, int to, double units)
        {
            await using var server = await Server.StartAsync();
            var monday = QuietMonday(server);
            // Wednesday is a holiday and Thursday a half day. Type 2, the sick type the API
            // helpers apply for, is switched to calendar days.
            server.State.Holidays[monday.AddDays(2)] = "Test Holiday";
            server.State.HalfDays.Add(monday.AddDays(3));
            server.State.FindLeaveType(2).CalendarDays = true;
            using var phone = server.StartPhone();
            server.Register(phone, "jane.doe");

            // Monday to Friday of working days counts 1+1+0+0.5+1 = 3.5. In hours that is 3.5 × 8
            // = 28. With full days it is 4 × 8 = 32. Monday to Sunday in calendar days is 7 − 1 =
            // 6.
            Assert.Equal((decimal)units, Units(Fill(phone, type, monday.AddDays(from), monday.AddDays(to), type == "Sick Leave" ? "Flu" : null)));
        }

        [Fact]
        public async Task TypedUnitsMoveTheToDateForDayTypesAndAreSentAsTypedForOverrideTypes()
        {
            await using var server = await Server.StartAsync();
            var monday = QuietMonday(server);
            server.State.Holidays[monday.AddDays(2)] = "Test Holiday";
            using var phone = server.StartPhone();
            server.Register(phone, "jane.doe");

            Fill(phone, "Annual Leave", monday, monday);
            // Three units from Monday skip the Wednesday holiday, which moves the to date to
            // Thursday.
            Assert.Contains($"(date) {monday.AddDays(3):yyyy-MM-dd}", Do(phone, "type", "uxUnitsTaken", "3"));
            Do(phone, "tap", "(Submit Leave Application)");
            Fill(phone, "Sick Leave", monday.AddDays(7), monday.AddDays(8), "Flu");
            // Sick leave takes override units: 1.5 is sent as typed while the dates stay Monday to
            // Tuesday.
            Assert.Contains("Days(Override)", phone.LastScreen.Text);
            Do(phone, "type", "uxUnitsTaken", "1.5");
            Do(phone, "tap", "(Submit Leave Application)");

            // The server's records, in from-date order, hold the moved to date with 3 units, then
            // the unchanged to date with the typed 1.5.
            Assert.Equal(new[] { (monday.AddDays(3), 3m), (monday.AddDays(8), 1.5m) }, LeavesOf(server, "jane.doe").Select(l => (l.ToDate, l.Units)));
        }

        [Theory]
        [InlineData("(Draft)", null, null, 0, "Please select Leave Type.")]
        [InlineData("(Submit Leave Application)", "Family Responsibility", null, 0, "Reason is mandatory for this leave type.")]
        [InlineData("(Draft)", "Family Responsibility", null, 0, "Reason is mandatory for this leave type.")]
        [InlineData("(Submit Leave Application)", "Annual Leave", "Vacation", -400, "To Date cannot be earlier than this date")]
        public async Task AnIncompleteLeaveSaysWhatIsMissingAndSendsNothing(string button, string type, string reason, int days, string message)
        {
            await using var server = await Server.StartAsync();
            using var phone = server.StartPhone();
            server.Register(phone, "jane.doe");
            Do(phone, "tap", "Apply New Leave");
            if (type != null)
                Fill(phone, type, QuietMonday(server).AddDays(days), QuietMonday(server).AddDays(days), reason, false);

            var form = Do(phone, "tap", button);

            // The validation message goes to the terminal, and the form stays open.
            Assert.Contains(message, Terminal.Out.ToString());
            Assert.Contains("(pull to refresh)", form);
            Assert.Empty(LeavesOf(server, "jane.doe"));
            // Going back shows an empty history, so nothing was kept locally either.
            Assert.Empty(Rows(phone.Execute("back")));
        }

        [Fact]
        public async Task EachStateShowsItsStatusAndColourAndAllowsItsActions()
        {
            await using var server = await Server.StartAsync();
            var monday = QuietMonday(server);
            var statuses = new[] { VipState.Pending, VipState.Approved, VipState.Declined, VipState.Cancelled, VipState.CancellationPending, VipState.ResubmitRequested };
            for (var i = 0; i < statuses.Length; i++)
                Seed(server, "S" + statuses[i], monday.AddDays(7 * i), monday.AddDays(7 * i), statuses[i]);
            using var phone = server.StartPhone();
            server.Register(phone, "jane.doe");
            Fill(phone, "Annual Leave", monday.AddDays(49), monday.AddDays(49));
            Do(phone, "tap", "(Draft)");
            Fill(phone, "Annual Leave", monday, monday);
            Do(phone, "tap", "(Submit Leave Application)");     // overlaps S1: the server answers an error
            Fill(phone, "Annual Leave", monday.AddDays(56), monday.AddDays(81));
            Do(phone, "tap", "(Submit Leave Application)");     // more than the balance: a warning

            // Rows are read from the page's view model, keyed by reference for seeded leave and by
            // status text for the three local ones.
            var shown = ((LeaveHistoryViewModel)phone.CurrentPage.BindingContext).WorkingHistory
                .ToDictionary(l => l.ReferenceNumber.StartsWith("S") ? l.ReferenceNumber : l.StatusDisplay);
            var orange = Color.FromRgb(255, 150, 0);
            // The numbers are the phone-side states each row must hold: the seeded server statuses
            // map to 2, 6 or 8, a draft to 5, an error to 3 and a warning to 4.
            var expected = new (string Key, int State, string Status, Color Colour, bool Cancel, bool Edit)[]
            {
                ("S1", 2, "Pending Approval", ApolloColors.PrimaryGreen, true, false),
                ("S4", 2, "Approved", ApolloColors.PrimaryGreen, true, false),
                ("S5", 8, "Declined", ApolloColors.MobileDrawerGray, false, false),
                ("S6", 6, "Cancelled", ApolloColors.MobileDrawerGray, false, false),
                ("S7", 2, "Cancellation Pending", ApolloColors.PrimaryGreen, false, false),
                ("S10", 8, "Resubmit Requested", ApolloColors.MobileDrawerGray, false, false),
                ("Draft", 5, "Draft", ApolloColors.PrimaryBlue, false, true),
                ("Failed with error(s).", 3, "Failed with error(s).", Color.Red, false, true),
                ("Failed with warning(s).", 4, "Failed with warning(s).", orange, false, true),
            };
            Assert.Equal(expected.Length, shown.Count);
            foreach (var e in expected)
            {
                var row = shown[e.Key];
                // CanDelete must equal CanEdit for every row.
                Assert.Equal((e.Key, e.State, e.Status, e.Colour, e.Cancel, e.Edit, e.Edit),
                    (e.Key, row.Leave.State, row.StatusDisplay, row.StatusColor, row.CanCancel, row.CanEdit, row.CanDelete));
            }
        }

        [Fact]
        public async Task ALeaveTheServerRejectsShowsItsErrorsWhenOpenedAndCanBeSentAgain()
        {
            await using var server = await Server.StartAsync();
            var monday = QuietMonday(server);
            Seed(server, "REF-1", monday, monday.AddDays(1), VipState.Approved);
            using var phone = server.StartPhone();
            server.Register(phone, "jane.doe");
            // The new leave covers REF-1's second day, so the server rejects it as overlapping.
            Fill(phone, "Annual Leave", monday.AddDays(1), monday.AddDays(1));
            Assert.Contains("Status:Failed with error(s).", Do(phone, "tap", "(Submit Leave Application)"));

            phone.Answer("Yes");
            Assert.Contains("From Date: The leave overlaps leave REF-1", Do(phone, "tap", "edit_green"));
            // The to date (nth 1) moves first, to Wednesday, and then the from date, which keeps
            // the range ordered at every step.
            Do(phone, "date", "(date)", $"{monday.AddDays(2):yyyy-MM-dd}", 1);
            Do(phone, "date", "(date)", $"{monday.AddDays(2):yyyy-MM-dd}");
            Assert.DoesNotContain("Failed", Do(phone, "tap", "(Submit Leave Application)"));

            // Both the seeded leave and the one resent are stored.
            Assert.Equal(2, LeavesOf(server, "jane.doe").Count);
        }

        [Fact]
        public async Task WithoutTheServerLeaveAndCancellationsAreQueuedAndTheNextRefreshSendsThem()
        {
            await using var server = await Server.StartAsync();
            var monday = QuietMonday(server);
            // The cable relays to the server's port, so unplugging cuts only this phone off.
            using var cable = new Cable(new Uri(server.App.Urls.First()).Port);
            using var phone = server.StartPhone();
            // Registering through the cable sends every later request from the phone through the
            // relay.
            server.Register(phone, "jane.doe", cable);
            Fill(phone, "Annual Leave", monday, monday);
            Do(phone, "tap", "(Submit Leave Application)");

            cable.Unplug();
            phone.Answer("Yes");
            Assert.Contains("Status:Cancelling...", Do(phone, "tap", "cancel_green"));
            Fill(phone, "Annual Leave", monday.AddDays(7), monday.AddDays(7));
            Assert.Contains("Status:Submitting...", Do(phone, "tap", "(Submit Leave Application)"));
            Assert.Contains("Leave application will be sent when the connection is back", Terminal.Out.ToString());
            // Only the first leave reached the server, and its cancellation did not.
            Assert.Equal(VipState.Pending, LeavesOf(server, "jane.doe").Single().Process.Status);

            cable.Plug();
            // The refresh sends the queued cancellation and application.
            var rows = Rows(phone.Execute("refresh"));

            // The leave a week later is Pending, and the first leave is now Cancellation Pending.
            Assert.Equal(new[] { VipState.Pending, VipState.CancellationPending }, LeavesOf(server, "jane.doe").OrderByDescending(l => l.FromDate).Select(l => l.Process.Status));
            // Each row's status is compared from its Status: label onward.
            Assert.Equal(new[] { "Status:Pending Approval", "Status:Cancellation Pending" }, rows.Select(r => r.Substring(r.LastIndexOf("Status:"))));
        }

        [Fact]
        public async Task ApplyNewLeaveIsOfferedOnlyWithTheServersCreateRight()
        {
            await using var server = await Server.StartAsync();
            // With leave access set to 0, the server gives the phone no right to create leave.
            server.State.FindUser("jane.doe").LeaveAccess = 0;
            using var phone = server.StartPhone();

            Assert.DoesNotContain("Apply New Leave", server.Register(phone, "jane.doe"));
        }

        #region Helpers

        /// <summary>Carries out VERB on the <paramref name="nth"/> thing on screen whose text contains <paramref name="text"/>.</summary>
        private static string Do(PhoneHost phone, string verb, string text, string argument = "", int nth = 0)
        {
            // Matching ignores case, nth skips earlier matches, and First throws when none is
            // found. Targets are numbered from 1.
            var number = phone.LastScreen.Targets.Select((t, i) => (t.Text, Number: i + 1))
                .Where(t => t.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).Skip(nth).First().Number;
            // The argument follows the target number, for example a leave type, a date or typed
            // text.
            return phone.Execute($"{verb} {number} {argument}");
        }

        /// <summary>From My Leave (or on the application page), fills the leave application page; returns the page.</summary>
        private static string Fill(PhoneHost phone, string type, DateTime from, DateTime to, string reason = null, bool open = true)
        {
            if (open)
                Do(phone, "tap", "Apply New Leave");
            // The type is picked before the reason, whose list follows the type.
            Do(phone, "pick", "< Select Leave Type >", type);
            if (reason != null)
                Do(phone, "pick", "< Select Leave Reason >", reason);
            // The to date, the second date field, is set before the from date, and the screen
            // after the last step is returned.
            Do(phone, "date", "(date)", $"{to:yyyy-MM-dd}", 1);
            return Do(phone, "date", "(date)", $"{from:yyyy-MM-dd}");
        }

        /// <summary>
        /// Reads the units entry's value with the invariant culture, so a dot stays the decimal
        /// point.
        /// </summary>
        private static decimal Units(string screen) =>
            decimal.Parse(Regex.Match(screen, @"\(entry uxUnitsTaken\) ([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);

        /// <summary>The rows of the list on screen (the leave history).</summary>
        private static List<string> Rows(string screen) =>
            Regex.Matches(screen, @"^  \[\d+\]\s+(.+)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value.Trim()).Where(r => !r.StartsWith("(image")).ToList();

        private static List<LeaveTransaction> LeavesOf(Server server, string userName)
        {
            // Returned sorted by from date, oldest first, as a copy taken under the lock.
            lock (server.State.Sync)
                return server.State.Leaves.Where(l => l.Employee.UserName == userName).OrderBy(l => l.FromDate).ToList();
        }

        /// <summary>A Monday at least a week ahead with no public holiday in the two weeks from it.</summary>
        private static DateTime QuietMonday(Server server)
        {
            // The search starts a week ahead and steps day by day until it reaches a Monday with
            // no holiday in the 14 days from it.
            var day = DateTime.Today.AddDays(7);
            while (day.DayOfWeek != DayOfWeek.Monday || Enumerable.Range(0, 14).Any(i => server.State.Holidays.ContainsKey(day.AddDays(i))))
                day = day.AddDays(1);
            return day;
        }

        /// <summary>Jane's annual leave applied for on the server (as through the web portal), then set to <paramref name="status"/>.</summary>
        private static void Seed(Server server, string reference, DateTime from, DateTime to, int status)
        {
            lock (server.State.Sync)
            {
                var jane = server.State.FindUser("jane.doe");
                // Annual leave, type 1 with reason 11, with dates written in the same invariant
                // format as the API helpers.
                server.State.ApplyLeave(jane, new ApplyLeaveInfo
                {
                    ReferenceNumber = reference, LeaveTypeId = 1, LeaveReasonId = 11,
                    FromDate = from.ToString("dd MMMM yyyy", CultureInfo.InvariantCulture), ToDate = to.ToString("dd MMMM yyyy", CultureInfo.InvariantCulture)
                }, true);
                // The status is overwritten after applying, so any state can be seeded without
                // going through the approval steps.
                server.State.Leaves.Single(l => l.ReferenceNumber == reference).Process.Status = status;
            }
        }

        /// <summary>A stream that gives at most 1000 bytes a read, as network and file streams may.</summary>
        private class Trickle : MemoryStream
        {
            public Trickle(byte[] content) : base(content) { }

            /// <summary>
            /// Each read is capped at 1000 bytes, which forces callers to loop until Read returns
            /// 0.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 1000));
        }

        #endregion
    }
}
