/*
 * Exercises the manager's leave-request and leave-cancellation inboxes end to end. Leave is
 * applied for, given attachments or cancelled over the server's HTTP API while signed in as the
 * employee. The manager account then works the inboxes on a simulated phone driven by text
 * commands, and assertions read the server state under its Sync lock. Helpers find on-screen
 * targets by their text and tap them by number. Two tests skip the phone and resolve the inbox
 * services from a built container on the UI thread. Each test starts its own server with await
 * using.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using MivoTro.Interfaces;
using MivoTro.Phone;
using VipServer;
using Xunit;

namespace MivoTro.Tests
{
    /// <summary>The manager's inboxes (J15-J17): Jane applies or cancels over HTTP, John acts on his phone.</summary>
    public class InboxJobsTests
    {
        [Fact]
        public async Task LeaveRequestsAreListedByEmployeeSearchedRefreshedAndApprovedTogether()
        {
            await using var server = await Server.StartAsync();
            // Two requests from one employee, REF-7 for 2 sick days and REF-14 for 1 annual day,
            // so the list shows a single employee header with the count 2.
            await ApplyAsync(server, 7, 2, "Sick");
            await ApplyAsync(server, 14, 1, "Annual");
            using var phone = server.StartPhone();
            server.Register(phone, "john.smith");

            var list = phone.Execute("menu Leave Requests");
            Assert.Contains("-- Jane Doe - E1001 | 2 --", list);
            Assert.Contains("Sick Leave", list);
            Assert.Contains("(2 Days)", list);
            // Target 1 is the search box, and searching for Annual leaves only the REF-14 row.
            var found = phone.Execute("type 1 Annual");
            Assert.Contains("1 rows", found);
            Assert.DoesNotContain("Sick Leave", found);
            // The search is cleared so that the refresh below counts every row.
            phone.Execute("type 1 ");
            // A request made after the list loaded appears only once the list is refreshed,
            // bringing the count to 3.
            await ApplyAsync(server, 21, 1, "Annual");
            Assert.Contains("3 rows", phone.Execute("refresh"));

            // A long press starts selection mode, and toggling the check box then selects all
            // three rows.
            phone.Execute($"longpress {Find(phone, "Sick Leave")}");
            Assert.Contains("All (3)", phone.Execute($"toggle {Find(phone, "check box")}"));
            // The reply to the confirmation prompt is given before the tap that raises it.
            phone.Answer("APPROVE");
            Assert.Contains("0 rows", Tap(phone, "Approve"));
            Assert.Contains("0 rows", phone.Execute("type 1 Annual"));
            // Every leave on the server must now be Approved, read under the server's Sync lock.
            lock (server.State.Sync)
                Assert.All(server.State.Leaves, l => Assert.Equal(VipState.Approved, l.Process.Status));
        }

        [Fact]
        public async Task ALeaveRequestIsReadApprovedWithACommentAndTheEmployeeSeesTheOutcome()
        {
            await using var server = await Server.StartAsync();
            var (transaction, _) = await ApplyAsync(server, 7, 2, "Sick");
            await AttachAsync(server, transaction);
            await AttachAsync(server, transaction); // a second document of the same name
            using (var phone = server.StartPhone())
            {
                server.Register(phone, "john.smith");
                phone.Execute("menu Leave Requests");
                // Offset 1 taps the target just after the row's text, the row's view button, which
                // opens the details.
                var details = Tap(phone, "Sick Leave", 1);
                Assert.Contains("Reason: Flu", details);
                Assert.Contains("Comment: Sick", details);
                // Splitting on the name gives one more piece than there are matches, so both
                // attachments of the same name must be listed.
                Assert.Equal(2, details.Split("(DoctorNote.pdf)").Length - 1);
                Tap(phone, "ic_info");
                // The info icon writes the extra information to the terminal output, not to the
                // screen.
                Assert.Contains("Reference No.: REF-7", Terminal.Out.ToString());
                Tap(phone, "DoctorNote.pdf");
                Tap(phone, "DoctorNote.pdf");
                Assert.Contains("[viewer] DoctorNote.pdf (application/pdf) is open", Terminal.Out.ToString());

                // The comment is typed into the details' text box, and Approve sends it with the
                // action.
                phone.Execute($"type {Find(phone, "(text box")} Get well soon");
                Assert.Contains("0 rows", Tap(phone, "(Approve)"));
            }
            lock (server.State.Sync)
            {
                Assert.Equal(VipState.Approved, server.State.Leaves[0].Process.Status);
                Assert.Equal("Get well soon", server.State.Leaves[0].Process.ApproverComment);
            }
            // The employee's phone is started only after the manager's phone has been disposed, as
            // StartPhoneOf requires.
            using var jane = StartPhoneOf(server, "jane.doe");
            // The refresh reloads the employee's history, which must now show REF-7 with its
            // outcome.
            Assert.Contains("Ref# REF-7 | From", jane.Execute("refresh"));
            Assert.Contains("Status:Approved", jane.LastScreen.Text);
        }

        [Fact]
        public async Task LeaveCancellationsAreRejectedTogetherOrApprovedWithACommentAndTheLeaveShowsCancelled()
        {
            await using var server = await Server.StartAsync();
            // Both leaves are cancelled, so the cancellations inbox holds two rows, each showing
            // its units negated, for example -2 Days for the sick leave.
            var sick = await ApplyAsync(server, 7, 2, "Sick");
            var annual = await ApplyAsync(server, 14, 1, "Annual");
            await CancelAsync(server, sick);
            await CancelAsync(server, annual);
            using (var phone = server.StartPhone())
            {
                server.Register(phone, "john.smith");
                var list = phone.Execute("menu Leave Cancellations");
                Assert.Contains("-- Jane Doe - E1001 | 2 --", list);
                Assert.Contains("(-2 Days)", list);

                // The annual cancellation is rejected through a long press, which leaves one row.
                phone.Execute($"longpress {Find(phone, "Annual Leave")}");
                phone.Answer("REJECT");
                Assert.Contains("1 rows", Tap(phone, "Reject"));
                // The search confirms that the row left is not the annual one.
                Assert.Contains("0 rows", phone.Execute("type 1 Annual"));
                phone.Execute("type 1 ");
                Assert.Contains("Comment: Sick", Tap(phone, "Sick Leave", 1));
                phone.Execute($"type {Find(phone, "(text box")} Cancelled as asked");
                Assert.Contains("0 rows", Tap(phone, "(Approve)"));
            }
            lock (server.State.Sync)
            {
                var leaves = server.State.Leaves;
                // The first leave's cancellation was approved, so the leave is Cancelled and the
                // comment is stored on its cancellation. The rejected cancellation returns the
                // second leave to Pending.
                Assert.Equal(VipState.Cancelled, leaves[0].Process.Status);
                Assert.Equal("Cancelled as asked", leaves[0].Cancellation.ApproverComment);
                Assert.Equal(VipState.Pending, leaves[1].Process.Status);
            }
            using var jane = StartPhoneOf(server, "jane.doe");
            Assert.Contains("Ref# REF-7 | From", jane.Execute("refresh"));
            Assert.Contains("Status:Cancelled", jane.LastScreen.Text);
        }

        /// <summary>The typed comment goes with every action, not only Approve, and the server records the action.</summary>
        [Theory]
        [InlineData("Leave Requests", "(Reject)", VipState.Declined)]
        [InlineData("Leave Requests", "(Resubmit)", VipState.ResubmitRequested)]
        [InlineData("Leave Cancellations", "(Reject)", VipState.Declined)]
        public async Task TheTypedCommentGoesWithEachAction(string inbox, string action, int recorded)
        {
            await using var server = await Server.StartAsync();
            var leave = await ApplyAsync(server, 7, 2, "Sick");
            // The cancellations inbox lists the leave only once it has been cancelled.
            if (inbox == "Leave Cancellations")
                await CancelAsync(server, leave);
            using (var phone = server.StartPhone())
            {
                server.Register(phone, "john.smith");
                phone.Execute("menu " + inbox);
                Tap(phone, "Sick Leave", 1);
                phone.Execute($"type {Find(phone, "(text box")} See me first");
                // Acting on the only item empties the inbox.
                Assert.Contains("0 rows", Tap(phone, action));
            }
            lock (server.State.Sync)
            {
                // The test takes the last process in the server's table as the one that was acted
                // on.
                var process = server.State.Processes.Values.Last();
                Assert.Equal(recorded, process.Status);
                Assert.Equal("See me first", process.ApproverComment);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task ResubmitIsOfferedOnlyWithTheServersRight(bool canResubmit)
        {
            await using var server = await Server.StartAsync();
            // The right is set on the server's user before the phone registers, so the phone
            // receives it when it signs in.
            lock (server.State.Sync)
                server.State.FindUser("john.smith").CanReSubmit = canResubmit;
            await ApplyAsync(server, 7, 2, "Sick");
            using (var phone = server.StartPhone())
            {
                server.Register(phone, "john.smith");
                phone.Execute("menu Leave Requests");
                // Resubmit is the button shown in the details only when the right is granted.
                Assert.Equal(canResubmit, Tap(phone, "Sick Leave", 1).Contains("(Resubmit)"));
            }
            // The cancellations inbox alone, on fresh data: it must read the right it saved itself.
            Services.LocalFolder.Path = Path.Combine(server.DataFolder, "services");
            await Server.OnUiThread(async () =>
            {
                using var container = server.BuildContainer();
                var cancellations = await SignInAsync(container, server);
                // The cancellations service has to report the right it saved during its own sync.
                Assert.Equal(canResubmit, cancellations.GetResubmitPermission());
            });
        }

        /// <summary>A sync keeps the local rows of items the server still lists (same row, the typed comment kept, no duplicates)
        /// and removes those it no longer lists (actioned elsewhere, e.g. on the web portal).</summary>
        [Fact]
        public async Task SyncMergesServerItemsWithLocalOnesAndRemovesStaleOnes()
        {
            await using var server = await Server.StartAsync();
            // Four requests. REF-7 stays. REF-14 is approved elsewhere. REF-21 and REF-28 are
            // cancelled, and the cancellation of REF-28 is approved elsewhere.
            var kept = await ApplyAsync(server, 7, 2, "Sick");
            var stale = await ApplyAsync(server, 14, 1, "Annual");
            var keptCancel = await ApplyAsync(server, 21, 1, "Annual");
            var staleCancel = await ApplyAsync(server, 28, 1, "Annual");
            await CancelAsync(server, keptCancel);
            await CancelAsync(server, staleCancel);
            await Server.OnUiThread(async () =>
            {
                using var container = server.BuildContainer();
                var cancellations = await SignInAsync(container, server);
                var requests = container.Resolve<IInboxLeaveService>();
                // The first forced sync fills the local request rows, so the REF-7 row exists
                // before its comment is typed.
                await requests.InboxSyncOp.GetResultAsync(forceSync: true);
                var typed = requests.GetInboxEntries().Single(l => l.LeaveTransactionID == kept.Transaction);
                // The comment is put only into the local row and saved through the data store, so
                // the next sync has to keep it.
                typed.ApproverComment = "Typed here";
                container.Resolve<IDataStore>().SaveInboxLeave(typed);
                var cancellationIds = cancellations.GetInboxEntries().Select(l => l.Id).ToList();
                // These Ids are compared after the second sync to show that the remaining
                // cancellation row was not recreated.
                Assert.Equal(2, cancellationIds.Count);

                lock (server.State.Sync)
                {
                    var state = server.State;
                    var stale1 = state.Processes[stale.Process];
                    var stale2 = state.Leaves.Single(l => l.LeaveTransactionID == staleCancel.Transaction).Cancellation;
                    // The approvals are made directly on the server state with a null comment, so
                    // the server stops listing these two items.
                    state.Action(state.FindUser("john.smith"), "approve", stale1.ProcessID, stale1.StepApproverID, null);
                    state.Action(state.FindUser("john.smith"), "approve", stale2.ProcessID, stale2.StepApproverID, null);
                }
                await requests.InboxSyncOp.GetResultAsync(forceSync: true);
                await cancellations.InboxSyncOp.GetResultAsync(forceSync: true);

                // The row left has the same Id and keeps the typed comment, so the sync updated
                // the existing row instead of adding a new one.
                var left = Assert.Single(requests.GetInboxEntries());
                Assert.Equal(typed.Id, left.Id);
                Assert.Equal("Typed here", left.ApproverComment);
                var leftCancellation = Assert.Single(cancellations.GetInboxEntries());
                Assert.Contains(leftCancellation.Id, cancellationIds);
                // The cancellation left is the one for REF-21.
                Assert.StartsWith("Reference No.: REF-21", leftCancellation.ExtraInformation);
            });
        }

        /// <summary>The attachments are listed by process (host before 17.2.3) or by leave transaction; a failed download is marked [*].</summary>
        [Theory]
        [InlineData("17.2.2.0")]
        [InlineData("17.2.3.0")]
        public async Task AttachmentsAreListedForEitherHostAndAFailedDownloadIsMarked(string version)
        {
            await using var server = await Server.StartAsync("--version", version);
            var (transaction, _) = await ApplyAsync(server, 7, 2, "Sick");
            await AttachAsync(server, transaction);
            using var phone = server.StartPhone();
            server.Register(phone, "john.smith");
            phone.Execute("menu Leave Requests");
            Assert.Contains("(DoctorNote.pdf)", Tap(phone, "Sick Leave", 1));

            // Once the server is stopped, the next download fails, and the list marks the file
            // with [*] before its name.
            await server.App.StopAsync();
            Assert.Contains("([*]DoctorNote.pdf)", Tap(phone, "DoctorNote.pdf"));
        }

        /// <summary>Number of the first target on screen whose text contains <paramref name="text"/>.</summary>
        static int Find(PhoneHost phone, string text)
        {
            // Screen targets are numbered from 1, so the index is shifted by one. When the text is
            // missing, the test fails and the screen text is printed.
            var targets = phone.LastScreen.Targets;
            for (int i = 0; i < targets.Count; i++)
                if (targets[i].Text?.Contains(text) == true)
                    return i + 1;
            throw new Xunit.Sdk.XunitException($"No '{text}' on screen:\n{phone.LastScreen.Text}");
        }

        /// <summary>Taps the target containing <paramref name="text"/>, or the one <paramref name="offset"/> after it (a row's view button).</summary>
        static string Tap(PhoneHost phone, string text, int offset = 0) => phone.Execute($"tap {Find(phone, text) + offset}");

        /// <summary>A second phone, in its own data folder, registered for <paramref name="userName"/> (the first phone must be off).</summary>
        static PhoneHost StartPhoneOf(Server server, string userName)
        {
            // Each user gets a data folder of their own, so this phone does not reuse the first
            // phone's registration.
            var phone = server.StartPhone(Path.Combine(server.DataFolder, userName));
            server.Register(phone, userName);
            return phone;
        }

        /// <summary>Registers John in the container (its inboxes sync) and returns his cancellations inbox after its sync.</summary>
        static async Task<IInboxCancelledLeaveService> SignInAsync(IContainer container, Server server)
        {
            var sessions = container.Resolve<ISessionService>();
            // Registering through the session service lets the inbox services sync as the manager.
            await server.RegisterAsync(sessions, "john.smith");
            var cancellations = container.Resolve<IInboxCancelledLeaveService>();
            await cancellations.InboxSyncOp.GetResultAsync(forceSync: true);
            return cancellations;
        }

        /// <summary>Jane applies over HTTP for <paramref name="units"/> days of "Sick" (reason Flu) or "Annual" leave from
        /// <paramref name="daysAhead"/> days on, commented with the type's name, reference REF-{daysAhead}; returns its IDs.</summary>
        static async Task<(int Transaction, int Process)> ApplyAsync(Server server, int daysAhead, int units, string type)
        {
            // Sick leave is sent with type 2 and reason 21, and any other type with type 1 and
            // reason 11.
            var sick = type == "Sick";
            // The to date falls units minus one days after the from date, so 2 units from day 7
            // end on day 8. Both dates are written with the invariant culture.
            var from = DateTime.Today.AddDays(daysAhead);
            var body = JsonSerializer.Serialize(new
            {
                ReferenceNumber = "REF-" + daysAhead, LeaveTypeId = sick ? 2 : 1, FromDate = from.ToString("dd MMMM yyyy", CultureInfo.InvariantCulture),
                ToDate = from.AddDays(units - 1).ToString("dd MMMM yyyy", CultureInfo.InvariantCulture), UnitsCapture = units, Comment = type,
                LeaveReasonId = sick ? 21 : 11
            });
            using var jane = await JaneAsync(server);
            var reply = await jane.PostAsync("api/public/ApplyLeave/False", new StringContent(body, Encoding.UTF8, "application/json"));
            // The reply's Data object carries both IDs, and cancelling needs both of them.
            var data = JsonDocument.Parse(await reply.Content.ReadAsStringAsync()).RootElement.GetProperty("Data");
            return (data.GetProperty("transactionID").GetInt32(), data.GetProperty("processID").GetInt32());
        }

        static async Task CancelAsync(Server server, (int Transaction, int Process) leave)
        {
            using var jane = await JaneAsync(server);
            (await jane.PutAsync($"api/public/cancelLeaveTransaction/{leave.Process}/{leave.Transaction}/1", null)).EnsureSuccessStatusCode();
        }

        static async Task AttachAsync(Server server, int transaction)
        {
            using var jane = await JaneAsync(server);
            // The bytes begin with a PDF header and are sent with the application/pdf type.
            var file = new ByteArrayContent(Encoding.ASCII.GetBytes("%PDF-1.4 doctor's note"));
            file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/pdf");
            // The model part links the upload to the leave transaction, and the file part carries
            // the file name the inbox lists.
            var form = new MultipartFormDataContent
            {
                { new StringContent($"{{\"relatedTable\":\"LeaveTransaction\",\"relatedKey\":{transaction}}}"), "model" },
                { file, "DoctorNote", "DoctorNote.pdf" }
            };
            (await jane.PostAsync("api/content/postContentCustom", form)).EnsureSuccessStatusCode();
        }

        /// <summary>An HTTP client signed in as Jane (the token cookie is kept by the client).</summary>
        static async Task<HttpClient> JaneAsync(Server server)
        {
            // The client talks to the first address the server listens on.
            var client = new HttpClient { BaseAddress = new Uri(server.App.Urls.First()) };
            (await client.PostAsync("token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "password", ["username"] = "jane.doe", ["password"] = "jane-pass"
            }))).EnsureSuccessStatusCode();
            // The caller disposes the client, which makes every helper sign in again.
            return client;
        }
    }
}
