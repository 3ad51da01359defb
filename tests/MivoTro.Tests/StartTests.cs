/*
 * Start-up tests check which page and menu a phone shows against the test server, depending on
 * whether a session was registered beforehand.
 */
using System.Threading.Tasks;
using MivoTro.Views;
using Xunit;

namespace MivoTro.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task WithNoSessionThePhoneShowsTheIntro()
        {
            await using var server = await Server.StartAsync();
            using var phone = server.StartPhone();

            Assert.IsType<IntroView>(phone.CurrentPage);
            Assert.Contains("Register Device", phone.Execute("menu"));
        }

        [Fact]
        public async Task AStoredSessionIsLoggedInAtTheNextStart()
        {
            await using var server = await Server.StartAsync();
            // Registering on a first phone that is disposed right away means the second phone
            // starts without the first one running.
            using (var first = server.StartPhone())
                server.Register(first, "jane.doe");

            using var phone = server.StartPhone();

            Assert.IsType<LeaveHistoryView>(phone.CurrentPage);
            Assert.Contains("My Details", phone.Execute("menu"));
        }
    }
}
