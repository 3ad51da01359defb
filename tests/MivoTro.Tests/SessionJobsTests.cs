/*
 * Tests registration by QR code, terms consent, the local PIN with fingerprint, and switching and
 * removing sessions on a phone host. Most tests drive screens with tap, type, toggle and scan
 * commands, queuing dialog answers before the command that opens the dialog and reading messages
 * from Terminal.Out. Others resolve the app's services from a container and call them directly on
 * one UI thread. Results are checked by reading the phone's SQLite database and the server's
 * session state under its lock. Several tests register on a first phone, dispose it, then start a
 * second phone on the same data folder to check what a restart does with the stored session.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using MivoTro.Exceptions;
using MivoTro.ExtensionMethods;
using MivoTro.Interfaces;
using MivoTro.Models;
using MivoTro.Phone;
using MivoTro.Services;
using MivoTro.Views;
using Xunit;

namespace MivoTro.Tests
{
    /// <summary>Register by QR, resume and unlock sessions, manage sessions, local PIN (issue 5).</summary>
    public class SessionJobsTests
    {
        /// <summary>
        /// Session labels as the session picker lists them; they are queued as answers to pick a
        /// session.
        /// </summary>
        const string JaneRow = "Mivo Demo (Pty) Ltd (as Jane Doe)", JohnRow = "Mivo Demo (Pty) Ltd (as John Smith)";

        /// <summary>
        /// StartPhone puts a new writer on Terminal.Out, so this holds only what was written since
        /// the latest phone started.
        /// </summary>
        static string Said => Terminal.Out.ToString();

        /// <summary>The phone's stored sessions, read from its database.</summary>
        static SessionInfo[] StoredSessions()
        {
            // Opens a new database connection on each call and disposes it on return, so each read
            // sees the phone's current rows.
            using var db = new SqLite().GetConnection();
            return db.Table<SessionInfo>().ToArray();
        }

        /// <summary>The stored form of a session's PIN: SHA-256 of session id, PIN and PIN length, as LocalPinService stores it.</summary>
        static string PinHash(object sessionId, string pin) => new CryptographyService().ComputeSHA256($"{sessionId}{pin}{pin.Length}").BytesToString();

        /// <summary>
        /// Single requires exactly one stored session; the changed row is written back with Update
        /// on the same connection.
        /// </summary>
        static void UpdateStoredSession(System.Action<SessionInfo> change)
        {
            using var db = new SqLite().GetConnection();
            var info = db.Table<SessionInfo>().Single();
            change(info);
            db.Update(info);
        }

        /// <summary>Preferences → Local PIN → types the PIN and taps Change (answering the success alert and "No" to the fingerprint).</summary>
        static string SetPin(PhoneHost phone, string pin)
        {
            // The answers are queued before the tap: an empty one closes the success alert, "No"
            // declines the fingerprint offer.
            phone.Execute("menu Preferences");
            phone.Execute("tap 2");
            phone.Execute("type 1 " + pin);
            phone.Answer("", "No");
            return phone.Execute("tap 2");
        }

        [Fact]
        public async Task GetStartedShowsTheHelpSlidesAndSkipOpensTheScanner()
        {
            await using var server = await Server.StartAsync();
            using var phone = server.StartPhone();

            // Get Started shows the help slides; picking the third item of control 1 reaches the
            // slide with Register Device.
            Assert.Contains("Pre-requisite", phone.Execute("tap 1"));
            Assert.Contains("Register Device", phone.Execute("pick 1 3"));
            phone.Execute("tap 2");
            Assert.IsType<QRCodeScannerView>(phone.CurrentPage);

            // From the scanner, tap 1 goes back to the help page and tap 2 (Skip) opens the
            // scanner again.
            phone.Execute("tap 1");
            Assert.IsType<HelpIntroView>(phone.CurrentPage);
            phone.Execute("tap 2");
            Assert.IsType<QRCodeScannerView>(phone.CurrentPage);
        }

        [Fact]
        public async Task ScanningTheServersQrCodeRegistersThePhoneOnceTheTermsAreAccepted()
        {
            await using var server = await Server.StartAsync();
            using var phone = server.StartPhone();
            phone.Execute("menu 1");

            // An empty scan and an unreadable scan each give their own message and leave the phone
            // on the scanner.
            phone.Execute("scan \"\"");
            phone.Execute("scan not-a-qr-code");
            Assert.Contains("QR Code has empty information.", Said);
            Assert.Contains("Invalid QR Code.", Said);

            var page = phone.Execute("scan " + server.QrText("jane.doe"));
            Assert.Contains("Mivo Demo (Pty) Ltd", page);
            // Accept stays disabled until the terms box at target 4 is ticked.
            Assert.Contains("(Accept and Continue) [disabled]", page);
            phone.Execute("tap 1");
            Assert.IsType<GeneralWebView>(phone.CurrentPage);
            phone.Execute("back");
            // Tapping the disabled Accept does nothing: the server still has no session.
            phone.Execute("tap 5");
            lock (server.State.Sync)
                Assert.Empty(server.State.Sessions);

            phone.Execute("toggle 4");
            phone.Execute("tap 5");

            Assert.IsType<LeaveHistoryView>(phone.CurrentPage);
            lock (server.State.Sync)
                Assert.Equal("jane.doe", server.State.Sessions.Values.Single(s => s.DeviceType == "P").Employee.UserName);
            var stored = StoredSessions().Single();
            Assert.True(stored.TncAgreed);
            // The stored session is also the active one in the phone's preferences.
            Assert.Equal(stored.Id, new ConfigurationStore { DataStore = new PreferenceDataStore(new PreferenceDatabase()) }.ActiveSessionId);
        }

        [Fact]
        public async Task AtStartASavedSessionWithoutConsentAsksForTheTermsThenOpensTheLandingPage()
        {
            await using var server = await Server.StartAsync();
            using (var first = server.StartPhone())
                server.Register(first, "jane.doe");
            // Clearing the consent flag in the database stands for a saved session whose terms are
            // not accepted.
            UpdateStoredSession(s => s.TncAgreed = false);

            using var phone = server.StartPhone();

            Assert.Contains("(Accept and Continue) [disabled]", phone.Execute("screen"));
            Assert.IsType<LegalUpdatesView>(phone.CurrentPage);
            // Until the terms are accepted the menu offers none of the session's pages.
            Assert.DoesNotContain("My Details", phone.Execute("menu"));
            phone.Execute("toggle 4");
            phone.Execute("tap 5");
            Assert.IsType<LeaveHistoryView>(phone.CurrentPage);
            Assert.True(StoredSessions().Single().TncAgreed);
        }

        [Fact]
        public async Task APinLockedSessionOpensWithTheRightPinOrAnEnrolledFingerprint()
        {
            await using var server = await Server.StartAsync();
            using (var first = server.StartPhone())
            {
                server.Register(first, "jane.doe");
                SetPin(first, "123456");
            }

            using (var phone = server.StartPhone())
            {
                // A PIN-locked session starts on the validation page, which greets the user by
                // name.
                Assert.Contains("Hi Jane Doe!", phone.Execute("screen"));
                phone.Execute("type 1 654321");
                phone.Execute("tap 2");
                Assert.Contains("Local PIN is invalid.", Said);
                Assert.IsType<SessionValidationView>(phone.CurrentPage);
                phone.Execute("type 1 123456");
                phone.Execute("tap 2");
                Assert.IsType<LeaveHistoryView>(phone.CurrentPage);

                phone.Execute("menu Preferences");
                phone.Execute("tap 2");
                // "y" answers the fingerprint prompt when tap 3 turns the switch on; the empty
                // answer closes the alert that follows.
                phone.Answer("y", "");
                Assert.Contains("| On", phone.Execute("tap 3"));
            }

            // The "y" is queued before the phone starts, so the fingerprint prompt at startup
            // accepts and the landing page opens without a PIN.
            Terminal.Answer("y");
            using (var phone = server.StartPhone())
            {
                phone.Execute("screen");
                Assert.IsType<LeaveHistoryView>(phone.CurrentPage);
            }
        }

        [Fact]
        public async Task ForgotPinNeedsTheWebPasswordThenOpensThePinSettings()
        {
            await using var server = await Server.StartAsync();
            using (var first = server.StartPhone())
            {
                server.Register(first, "jane.doe");
                SetPin(first, "123456");
            }
            using var phone = server.StartPhone();
            phone.Execute("screen");

            // Forgot PIN asks for the web password; the empty answer closes the failure alert.
            phone.Answer("wrong-pass", "");
            phone.Execute("tap 3");
            Assert.Contains("Re-Authentication failed.", Said);
            Assert.IsType<SessionValidationView>(phone.CurrentPage);
            // A failed re-authentication keeps the stored session.
            Assert.Single(StoredSessions());

            phone.Answer("jane-pass");
            phone.Execute("tap 3");
            Assert.IsType<LocalPinSettingView>(phone.CurrentPage);
        }

        [Fact]
        public async Task UserSessionRegistersAnotherUserSwitchesAndRemovesSessionsWithTheirData()
        {
            await using var server = await Server.StartAsync();
            using var phone = server.StartPhone();
            server.Register(phone, "jane.doe");
            var jane = StoredSessions().Single().Id;

            phone.Execute("menu User Session");
            // Tap 2 on User Session starts another registration on the same phone, which then
            // becomes the active session.
            phone.Execute("tap 2");
            phone.Execute("scan " + server.QrText("john.smith"));
            phone.Execute("toggle 4");
            phone.Execute("tap 5");
            Assert.Contains("User Name: John Smith", phone.Execute("menu User Session"));
            var john = StoredSessions().Single(s => s.Id != jane).Id;

            phone.Answer(JaneRow);
            // Tap 1 switches to the session picked by the queued answer.
            phone.Execute("tap 1");
            Assert.Contains("User Name: Jane Doe", phone.Execute("menu User Session"));

            phone.Answer(JohnRow, "Yes");
            // Tap 2 removes the picked session after the "Yes" confirmation, with every row that
            // carries its id.
            phone.Execute("tap 2");
            Assert.Equal(new[] { jane }, StoredSessions().Select(s => s.Id));
            Assert.Equal(0, RowsOf(john));

            phone.Answer(JaneRow, "Yes");
            phone.Execute("tap 1");
            // Removing the last session sends the phone back to the intro page.
            Assert.IsType<IntroView>(phone.CurrentPage);
            Assert.Equal(0, RowsOf(jane));
        }

        [Fact]
        public async Task LocalPinSettingsSetChangeAndRemoveThePinAndEnrolTheFingerprint()
        {
            await using var server = await Server.StartAsync();
            using var phone = server.StartPhone();
            server.Register(phone, "jane.doe");

            phone.Execute("menu Preferences");
            phone.Execute("tap 2");
            // Five digits are refused, and no PIN is stored.
            phone.Execute("type 1 12345");
            phone.Answer("");
            phone.Execute("tap 2");
            Assert.Contains("Local PIN must be 6 digits.", Said);
            Assert.Null(StoredSessions().Single().LocalPin);

            Assert.Contains("Your session is protected by PIN. | On", SetPin(phone, "123456"));
            var first = StoredSessions().Single().LocalPin;
            phone.Execute("tap 2");
            // Seven digits are typed, but the stored hash is that of the first six, so the entry
            // keeps at most six digits.
            phone.Execute("type 1 6543217");
            phone.Answer("");
            phone.Execute("tap 2");
            var stored = StoredSessions().Single();
            Assert.NotEqual(first, stored.LocalPin);
            Assert.Equal(PinHash(stored.Id, "654321"), stored.LocalPin);

            phone.Execute("tap 2");
            // Tap 2 reopens the PIN page; "y" accepts the fingerprint prompt of tap 3.
            phone.Answer("y", "");
            phone.Execute("tap 3");
            Assert.True(StoredSessions().Single().FingerprintEnrolled);
            phone.Answer("");
            // Turning the switch off needs one answer, for the alert, and clears the enrolment.
            Assert.Contains("| Off", phone.Execute("tap 3"));
            Assert.False(StoredSessions().Single().FingerprintEnrolled);

            phone.Answer("");
            // Tap 4 removes the PIN; the empty answer closes its alert.
            phone.Execute("tap 4");
            Assert.Null(StoredSessions().Single().LocalPin);
        }

        [Fact]
        public async Task ThePinIsStoredHashedPerSessionAndOnlyThatPinValidates()
        {
            await using var server = await Server.StartAsync();
            // Services are called directly on one UI thread, since the app's data store is not
            // used from two threads at once.
            await Server.OnUiThread(async () =>
            {
                using var container = server.BuildContainer();
                var sessions = container.Resolve<ISessionService>();
                var pins = container.Resolve<ILocalPinService>();
                var jane = await server.RegisterAsync(sessions, "jane.doe");
                // The PIN goes to the active session, which is the one registered last.
                await pins.SetActiveSessionLocalPin("123456");
                var john = await server.RegisterAsync(sessions, "john.smith");
                await pins.SetActiveSessionLocalPin("123456");

                var stored = StoredSessions().ToDictionary(s => s.Id, s => s.LocalPin);
                Assert.Equal(PinHash(jane.Id, "123456"), stored[jane.Id]);
                // The same PIN gives different hashes for two sessions, because the session id is
                // part of the hashed text.
                Assert.NotEqual(stored[jane.Id], stored[john.Id]);
                await pins.ValidatePin(jane.Id, "123456");
                // A PIN that differs in one digit fails with the message the lock screen shows.
                var wrong = await Assert.ThrowsAsync<ServiceException>(() => pins.ValidatePin(jane.Id, "123457"));
                Assert.Equal("Local PIN is invalid.", wrong.Message);
            });
        }

        [Fact]
        public async Task RemovingThePinUnenrolsTheFingerprintSoANewPinStartsWithoutIt()
        {
            await using var server = await Server.StartAsync();
            await Server.OnUiThread(async () =>
            {
                using var container = server.BuildContainer();
                var sessions = container.Resolve<ISessionService>();
                var pins = container.Resolve<ILocalPinService>();
                var jane = await server.RegisterAsync(sessions, "jane.doe");
                await pins.SetActiveSessionLocalPin("123456");
                await pins.SetActiveSessionFingerprintEnrollment(true);
                Assert.True(pins.IsFingerprintEnrolled(jane.Id));

                // Removing the PIN clears the enrolment too, so the fingerprint stays off after a
                // new PIN is set.
                pins.RemoveActiveSessionLocalPin();
                await pins.SetActiveSessionLocalPin("222222");

                Assert.False(pins.IsFingerprintEnrolled(jane.Id));
                Assert.False(pins.IsActiveSessionFingerprintEnrolled);
            });
        }

        [Fact]
        public async Task TheSessionIdNamesServerCompanyUserAndEmployeeSoRegisteringAgainKeepsOneRow()
        {
            await using var server = await Server.StartAsync();
            await Server.OnUiThread(async () =>
            {
                using var container = server.BuildContainer();
                var sessions = container.Resolve<ISessionService>();
                var first = await server.RegisterAsync(sessions, "jane.doe");
                sessions.MarkSessionAgreedOnTnc(first.Id);
                await container.Resolve<ILocalPinService>().SetActiveSessionLocalPin("123456");
                var data = StoredSessions().Single().Data;

                var again = await server.RegisterAsync(sessions, "jane.doe");

                // The id joins the provider prefix, the server URL with a trailing slash, and
                // three numeric parts, so registering the same user on the same server gives the
                // same id.
                Assert.Equal($"Vip:{server.App.Urls.First()}/:1:501:1001", again.Id);
                var stored = StoredSessions().Single();
                // The second registration replaces the session's data but keeps its consent and
                // PIN on the one row.
                Assert.NotEqual(data, stored.Data);
                Assert.True(stored.TncAgreed);
                Assert.NotNull(stored.LocalPin);
            });
        }

        [Fact]
        public async Task RemovingASessionDeletesEveryRowOfItAndKeepsTheOtherSessions()
        {
            await using var server = await Server.StartAsync();
            await Server.OnUiThread(async () =>
            {
                using var container = server.BuildContainer();
                var sessions = container.Resolve<ISessionService>();
                var store = container.Resolve<IDataStore>();
                // Registering John last makes his session the active one, which the final two
                // checks depend on.
                var ids = new[]
                {
                    (await server.RegisterAsync(sessions, "jane.doe")).Id,
                    (await server.RegisterAsync(sessions, "john.smith")).Id
                };
                foreach (var id in ids)
                {
                    // Seeds three tables with a row for each session, so removal can be checked
                    // per table.
                    store.SaveEmployeePhoto(new EmployeePhoto { SessionId = id, Image = new byte[] { 1 } });
                    store.SaveInboxLeave(new InboxLeave { SessionId = id });
                    store.SaveInboxCancelledLeave(new InboxCancelledLeave { SessionId = id });
                }

                sessions.RemoveSession(ids[1]);

                Assert.Equal(0, RowsOf(ids[1]));
                Assert.NotNull(store.GetEmployeePhoto(ids[0]));
                Assert.Single(store.GetInboxLeaveEnteries(ids[0]));
                Assert.Single(store.GetInboxCancelledLeaveEnteries(ids[0]));
                // The removed session was the active one, so neither an active session nor a last
                // active id remains.
                Assert.Null(sessions.ActiveSession);
                Assert.Null(sessions.GetLastActiveSessionId());
            });
        }

        /// <summary>How many rows of the phone's database belong to the session (in every table with a SessionId, plus its SessionInfo).</summary>
        static int RowsOf(string sessionId)
        {
            // Every table with a SessionId column is counted, not a fixed list, so a new
            // per-session table is covered too.
            using var db = new SqLite().GetConnection();
            var tables = db.QueryScalars<string>("select name from sqlite_master where type = 'table'");
            // The table name is quoted in the SQL and the id is passed as a parameter; SessionInfo
            // is added separately because it keys rows by Id rather than SessionId.
            return tables.Where(t => db.GetTableInfo(t).Any(c => c.Name == "SessionId"))
                .Sum(t => db.ExecuteScalar<int>($"select count(*) from \"{t}\" where SessionId = ?", sessionId))
                + db.Table<SessionInfo>().Count(s => s.Id == sessionId);
        }
    }
}
