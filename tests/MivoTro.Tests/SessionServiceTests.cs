/*
 * Integration tests drive the session service against a test server started for each test. Each
 * body runs inside Server.OnUiThread and resolves services from a container the server builds. A
 * session is registered first, and then the tests check forced syncs, re-authentication and an
 * invalid-session failure.
 */
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using MivoTro.Exceptions;
using MivoTro.Interfaces;
using Xunit;

namespace MivoTro.Tests
{
    public class SessionServiceTests
    {
        [Fact]
        public async Task RegisteringWithTheServersQrCodeGivesASessionWhosePersonalDetailsSync()
        {
            await using var server = await Server.StartAsync();
            await Server.OnUiThread(async () =>
            {
                using var container = server.BuildContainer();
                var sessions = container.Resolve<ISessionService>();
                var employees = container.Resolve<IEmployeeService>();

                // The QR text for jane.doe is parsed into registration info, which
                // RegisterSessionAsync consumes. The returned session must become ActiveSession.
                var info = sessions.RetrieveRegistrationInfo(server.QrText("jane.doe"));
                var session = await sessions.RegisterSessionAsync(CancellationToken.None, info);
                // forceSync: true requests a sync. The test then checks both the returned result
                // and what GetPersonalDetails reads afterwards.
                var details = await employees.PersonalDetailsSyncOp.GetResultAsync(forceSync: true);

                Assert.Equal(session.Id, sessions.ActiveSession.Id);
                Assert.Equal("Jane", details.FirstName);
                Assert.Equal("Jane", employees.GetPersonalDetails().FirstName);
            });
        }

        [Fact]
        public async Task AWrongWebPasswordFailsReAuthentication()
        {
            await using var server = await Server.StartAsync();
            await Server.OnUiThread(async () =>
            {
                using var container = server.BuildContainer();
                var sessions = container.Resolve<ISessionService>();
                await server.RegisterAsync(sessions, "jane.doe");

                // The correct password must succeed first. That way, the later
                // AuthenticationException can only come from the wrong password.
                await sessions.ReAuthenticateActiveSession(CancellationToken.None, "jane-pass");
                await Assert.ThrowsAsync<AuthenticationException>(() => sessions.ReAuthenticateActiveSession(CancellationToken.None, "wrong"));
            });
        }

        [Fact]
        public async Task ATokenTheServerDoesNotKnowIsAnInvalidSession()
        {
            await using var server = await Server.StartAsync();
            await Server.OnUiThread(async () =>
            {
                using var container = server.BuildContainer();
                var sessions = container.Resolve<ISessionService>();
                await server.RegisterAsync(sessions, "jane.doe");
                // The server's session table is cleared under its Sync lock, so the registered
                // token is no longer known to the server. A forced contact sync must then throw
                // InvalidSessionException.
                lock (server.State.Sync)
                    server.State.Sessions.Clear();

                await Assert.ThrowsAsync<InvalidSessionException>(
                    () => container.Resolve<IEmployeeService>().ContactDetailsSyncOp.GetResultAsync(forceSync: true));
            });
        }
    }
}
