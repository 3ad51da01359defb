/*
 * End-to-end tests that drive a simulated phone app against an in-process test server through text
 * commands, plus two direct tests of the navigation coordinators. Each end-to-end test starts a
 * server, starts a phone against it and registers a user. It then steers the phone with commands
 * such as menu, tap, refresh and wait, and checks the rendered screen text, the terminal output,
 * the current page and the server state. Server state is shared with the running server, so it is
 * read and changed only under its Sync lock. The Tap and MenuRows helpers turn screen text into
 * numbered targets and menu rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Autofac;
using MivoTro.Enums;
using MivoTro.Interfaces;
using MivoTro.Phone;
using MivoTro.ViewFactory;
using MivoTro.ViewModels;
using MivoTro.Views;
using Xamarin.Forms;
using Xunit;

namespace MivoTro.Tests
{
    /// <summary>Menu and landing page, my details, preferences, PDF password, connection status, background sync (issue 6).</summary>
    public class MenuJobsTests
    {
        [Fact]
        public async Task TheMenuOpensEachPageAndLoginLandsOnMyLeave()
        {
            // The server is disposed asynchronously at the end of the test, after the phone is
            // disposed.
            await using var server = await Server.StartAsync();
            using var phone = server.StartPhone();
            server.Register(phone, "jane.doe");

            // After registration the phone starts on the leave history page, the default landing
            // page.
            Assert.IsType<LeaveHistoryView>(phone.CurrentPage);
            var pages = new (string Text, Type Page)[]
            {
                ("My Details", typeof(MyDetailsView)), ("My Leave", typeof(LeaveHistoryView)), ("My Payslips", typeof(PayslipHistoryView)),
                ("Leave Requests", typeof(InboxLeaveView)), ("Leave Cancellations", typeof(InboxCancelledLeaveView)),
                ("User Session", typeof(SessionView)), ("Preferences", typeof(PreferencesView)),
            };
            // Menu rows are numbered from one with two spaces before the text, so index 0 is
            // expected as "[1]  My Details".
            Assert.Equal(pages.Select((p, i) => $"[{i + 1}]  {p.Text}"), MenuRows(phone.Execute("menu")));
            for (var i = 0; i < pages.Length; i++)
            {
                // Pages are opened by their one-based row number, matching the row order checked
                // above.
                phone.Execute($"menu {i + 1}");
                Assert.IsType(pages[i].Page, phone.CurrentPage);
            }
        }

        [Fact]
        public async Task MyDetailsShowTheEmployeeFromTheServerAndPullToRefreshFetchesThemAgain()
        {
            await using var server = await Server.StartAsync();
            using var phone = server.StartPhone();
            server.Register(phone, "jane.doe");

            var details = phone.Execute("menu My Details");
            Assert.Contains("(photo)", details);
            Assert.Contains("Jane Doe", details);
            Assert.Contains("E1002 - John Smith", details);
            Assert.Contains("Birth Date: 12 Apr 1990", details);
            Assert.Contains("Email: jane.doe@mivo.example", details);
            // The contact record belongs to the running server, so it is changed under the state
            // lock. The following refresh must then fetch the new address, not a stored copy.
            lock (server.State.Sync)
                server.State.FindUser("jane.doe").Contact.EmailAddress = "jane@new.example";
            Assert.Contains("Email: jane@new.example", phone.Execute("refresh"));
        }

        [Fact]
        public async Task PreferencesShowVersionsAndLinksAndTheChosenLandingPageOpensAtTheNextLogin()
        {
            await using var server = await Server.StartAsync();
            // The first phone is disposed before the second starts, so the landing choice made
            // here has to survive into a new phone session.
            using (var phone = server.StartPhone())
            {
                server.Register(phone, "jane.doe");
                var preferences = phone.Execute("menu Preferences");
                Assert.Contains($"App Version : {GlobalInfo.Version}", preferences);
                Assert.Contains("Host Version : 17.2.3.0", preferences);
                Assert.Contains("[1]  Leave", preferences);
                // Choosing My Details for the first landing slot should show it as the first
                // entry.
                Assert.Contains("[1]  My Details", phone.Execute("pick 1 My Details"));
                Assert.Contains("global-app-terms-and-conditions.pdf", Tap(phone, "T&C's"));
                // Each link opens a separate page, so back returns to preferences before the next
                // link is tapped.
                phone.Execute("back");
                Assert.Contains("privacy-policy-and-cookies", Tap(phone, "Privacy Policy"));
                phone.Execute("back");
                Tap(phone, "Enable Local PIN");
                Assert.IsType<LocalPinSettingView>(phone.CurrentPage);
            }

            // The new phone opens on the My Details page picked earlier, not the default leave
            // page.
            using var again = server.StartPhone();
            Assert.IsType<MyDetailsView>(again.CurrentPage);
        }

        [Fact]
        public async Task ThePdfPasswordIsSetAndRemovedAtTheServerAfterTheWebPasswordIsChecked()
        {
            await using var server = await Server.StartAsync();
            using var phone = server.StartPhone();
            server.Register(phone, "jane.doe");
            phone.Execute("menu Preferences");

            // The password answer is queued before the tap that prompts for it. A wrong answer
            // must keep the user on preferences.
            phone.Answer("wrong-pass");
            Tap(phone, "Enable PDF Password");
            Assert.Contains("Re-Authentication failed.", Terminal.Out.ToString());
            Assert.IsType<PreferencesView>(phone.CurrentPage);

            phone.Answer("jane-pass");
            Tap(phone, "Enable PDF Password");
            phone.Execute("type 1 secret1");
            // The change button is taken straight from the screen's targets so that it can be
            // clicked outside the command loop.
            var change = (Button)phone.LastScreen.Targets.First(t => t.Text?.Contains("(Change PDF Password)") == true).Element;
            // Both clicks run inside a single main-thread dispatch, so the second one arrives
            // while the first is still being handled.
            Device.BeginInvokeOnMainThread(() => { change.SendClicked(); change.SendClicked(); }); // tapped twice quickly
            // Rendering the screen lets the queued main-thread work run before the terminal is
            // checked.
            phone.Screen();
            // Splitting on the message and skipping the first piece leaves one piece per
            // occurrence. For text "a MSG b" the split gives two pieces, one after the skip, so
            // the double tap must have saved the password only once.
            Assert.Single(Terminal.Out.ToString().Split("PDF password successfully changed.").Skip(1));
            Assert.IsType<PreferencesView>(phone.CurrentPage);
            lock (server.State.Sync)
                Assert.Equal("secret1", server.State.Decrypt(server.State.FindUser("jane.doe").PdfPasswordEncrypted));

            phone.Answer("jane-pass");
            Tap(phone, "Enable PDF Password");
            Tap(phone, "(Remove PDF Password)");
            Assert.Contains("PDF password successfully removed.", Terminal.Out.ToString());
            lock (server.State.Sync)
                Assert.Null(server.State.FindUser("jane.doe").PdfPasswordEncrypted);
        }

        [Fact]
        public async Task OfflineTheIndicatorIsRedAndStoredDetailsShowAndTheProbeBringsItBackOnline()
        {
            await using var server = await Server.StartAsync();
            // The cable sits between the phone and the server port, so the connection can be cut
            // and restored without stopping the server.
            using var cable = new Cable(new Uri(server.App.Urls.First()).Port);
            using (var first = server.StartPhone())
            {
                // Registering through the cable routes this session's traffic over the link that
                // is later unplugged.
                server.Register(first, "jane.doe", cable);
                Assert.Contains("LimeGreen", first.Execute("toolbar"));
            }

            cable.Unplug();
            using var phone = server.StartPhone();
            // While offline, details already stored on the phone still show. A refresh keeps the
            // stored values and reports a connection problem.
            Assert.Contains("First Name: Jane", phone.Execute("menu My Details"));
            Assert.Contains("Email: jane.doe@mivo.example", phone.Execute("refresh"));
            Assert.Contains("Connection Problem", Terminal.Out.ToString());
            Assert.Contains("Red", phone.Execute("toolbar"));
            var preferences = phone.Execute("menu Preferences");
            // With no reachable host, preferences hide the host version and the PDF password
            // option.
            Assert.DoesNotContain("Host Version", preferences);
            Assert.DoesNotContain("PDF Password", preferences);

            cable.Plug();
            // After the cable is plugged back in, the test waits so that the background probe can
            // find the server again. The same preferences screen then shows the host-dependent
            // items without being reopened.
            phone.Execute("wait 31");
            Assert.Contains("LimeGreen", phone.Execute("toolbar"));
            preferences = phone.Execute("screen");
            Assert.Contains("Host Version : 17.2.3.0", preferences);
            Assert.Contains("Enable PDF Password", preferences);
        }

        [Fact]
        public async Task EverySessionLoggedInIsSyncedByEachServiceInTheBackground()
        {
            await using var server = await Server.StartAsync();
            using (var phone = server.StartPhone())
            {
                server.Register(phone, "jane.doe");
                phone.Execute("menu User Session");
                Tap(phone, "Register Device");
                // A second user is registered from the same phone by scanning that user's QR text,
                // so two sessions exist.
                phone.Execute("scan " + server.QrText("john.smith"));
                phone.Execute("toggle 4");
                Assert.Contains("My Leave", phone.Execute("tap 5"));
            }

            // A fresh container reads the data store that the phone wrote to, so what was synced
            // is checked after the phone is gone.
            using var container = server.BuildContainer();
            var store = container.Resolve<IDataStore>();
            var sessions = store.GetAllSessionBasicInfo();
            Assert.Equal(2, sessions.Count);
            // Every stored session must hold the data of each background sync service, not just
            // the session that was active.
            foreach (var id in sessions.Select(s => s.Id))
            {
                Assert.NotNull(store.GetEmployeeBasicInfo(id));
                Assert.NotNull(store.GetEmployeeContactDetails(id));
                Assert.NotNull(store.GetEmployeePhoto(id));
                Assert.NotEmpty(store.GetCalendarByUser(id));
                Assert.NotEmpty(store.GetEmployeeLeaveTypesWithBalances(id));
                Assert.NotNull(store.GetEmployeeWorkHours(id));
                Assert.Equal(AccessRightFlags.Full, store.GetAccessRights(id, "Payslip"));
            }
        }

        [Theory]
        [InlineData(0, false)]
        [InlineData(2, true)]
        public async Task PayslipsAreInTheMenuAndTheLandingChoicesOnlyWithThePayslipReadRight(int payslipAccess, bool offered)
        {
            await using var server = await Server.StartAsync();
            // Payslip access is set on the server before the phone starts. The theory pairs 0 with
            // payslips not offered and 2 with payslips offered.
            lock (server.State.Sync)
                server.State.FindUser("jane.doe").PayslipAccess = payslipAccess;
            using var phone = server.StartPhone();
            server.Register(phone, "jane.doe");

            Assert.Equal(offered, phone.Execute("menu").Contains("My Payslips"));
            phone.Execute("menu Preferences");
            phone.Execute("pick 1 Leave");
            // Picking the first landing slot prints the numbered choices to the terminal. My
            // Details is always second, and Payslips is third only when offered.
            Assert.Contains("2) My Details", Terminal.Out.ToString());
            Assert.Equal(offered, Terminal.Out.ToString().Contains("3) Payslips"));
        }

        [Theory]
        [InlineData("17.2.1.9", false)]
        [InlineData("17.2.2", true)]
        public async Task ThePdfPasswordIsOfferedFromHostVersion17_2_2(string version, bool offered)
        {
            await using var server = await Server.StartAsync("--version", version);
            using var phone = server.StartPhone();
            server.Register(phone, "jane.doe");

            var preferences = phone.Execute("menu Preferences");
            Assert.Contains("Host Version : " + version, preferences);
            Assert.Equal(offered, preferences.Contains("Enable PDF Password"));
        }

        [Fact]
        public async Task AHostOlderThan17_1_3LogsTheUserOutWithTheNotSupportedMessage()
        {
            await using var server = await Server.StartAsync("--version", "17.1.2.9");
            using var phone = server.StartPhone();
            server.Register(phone, "jane.doe");

            phone.Execute("menu My Details");
            phone.Execute("refresh");
            Assert.Contains("Connected host version 17.1.2.9 is not supported", Terminal.Out.ToString());
            Assert.IsType<SessionView>(phone.CurrentPage);
            // After logout only device registration is left in the menu.
            Assert.Equal(new[] { "[1]  Register Device" }, MenuRows(phone.Execute("menu")));
        }

        [Fact]
        public async Task AnUnauthorizedAnswerRemovesTheSessionAndReturnsToTheLandingPage()
        {
            await using var server = await Server.StartAsync();
            using var phone = server.StartPhone();
            server.Register(phone, "jane.doe");
            // Clearing the sessions on the server makes the phone's next request unauthorized.
            lock (server.State.Sync)
                server.State.Sessions.Clear();

            phone.Execute("menu My Details");
            phone.Execute("refresh");
            Assert.Contains("Un-authorized access.", Terminal.Out.ToString());
            Assert.IsType<IntroView>(phone.CurrentPage);
            Assert.Equal(new[] { "[1]  Register Device" }, MenuRows(phone.Execute("menu")));
        }

        [Fact]
        public async Task TheMenusCoordinatorClearsOnlyThePagesBehindTheCurrentOneAndFreesItsLockWithoutANavigationPage()
        {
            // The detail page starts as a navigation page with a root page, so the coordinator has
            // a back stack to clear.
            var masterDetail = new MasterDetailView { Detail = new NavigationPage(new ContentPage()) };
            var coordinator = new MasterDetailNavigationCoordinator(masterDetail, null, null, null);
            var current = new ContentPage();
            await masterDetail.Detail.Navigation.PushAsync(current);
            coordinator.ClearBackStack();
            // Clearing removes the root page and keeps only the page on top.
            Assert.Equal(new Page[] { current }, masterDetail.Detail.Navigation.NavigationStack);

            // With a plain page as detail there is no navigation stack. Both pops must return null
            // and still release the navigation lock so that later navigation is not blocked.
            masterDetail.Detail = new ContentPage();
            Assert.Null(await coordinator.PopAsync());
            Assert.False(NavigationLock.Locked);
            Assert.Null(await coordinator.PopModalAsync());
            Assert.False(NavigationLock.Locked);
        }

        [Fact]
        public async Task ThePlainCoordinatorClearsTheBackStackAndSwapsTheOnlyPageForTheNewOne()
        {
            var navigation = new NavigationPage(new ContentPage());
            // The stack now holds two pages, so clearing has one page behind the current one to
            // remove.
            await navigation.PushAsync(new ContentPage(), false);
            var builder = new ContainerBuilder();
            builder.RegisterType<GeneralWebView>();
            // The view factory resolves views from the container and maps each view model type to
            // a page type, so the web view model can be shown.
            var views = new SimpleViewFactory(builder.Build());
            views.RegisterPage<GeneralWebViewModel, GeneralWebView>();
            var coordinator = new NavigationCoordinator(new Lazy<NavigationPage>(() => navigation), views);

            coordinator.ClearBackStack();
            Assert.Single(navigation.Navigation.NavigationStack);
            var viewModel = await coordinator.SwapAsync(new GeneralWebViewModel(null, coordinator));
            // The swap replaces the single remaining page with a new view whose binding context is
            // the same view model the swap returned.
            Assert.Same(viewModel, Assert.Single(navigation.Navigation.NavigationStack).BindingContext);
        }

        /// <summary>
        /// Only lines starting with "[" are menu rows. TrimEnd drops trailing spaces and any
        /// carriage return before comparison.
        /// </summary>
        static IEnumerable<string> MenuRows(string menu) => menu.Split('\n').Select(l => l.TrimEnd()).Where(l => l.StartsWith("["));

        /// <summary>Taps the first thing on screen whose text contains <paramref name="text"/>.</summary>
        static string Tap(PhoneHost phone, string text)
        {
            // FindIndex gives -1 when no target matches, so the number becomes 0 and the assertion
            // below fails with the screen text. Otherwise the number is the one-based target index
            // that the tap command expects.
            var number = phone.LastScreen.Targets.ToList().FindIndex(t => t.Text?.Contains(text) == true) + 1;
            Assert.True(number > 0, $"'{text}' is not on screen:\n{phone.LastScreen.Text}");
            return phone.Execute($"tap {number}");
        }
    }
}
