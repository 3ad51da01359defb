using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Microsoft.AspNetCore.Builder;
using MivoTro.ApiProviders.Vip;
using MivoTro.Interfaces;
using MivoTro.Ioc;
using MivoTro.Phone;
using MivoTro.Services;
using VipServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MivoTro.Tests
{
    /// <summary>The server replacement, started in-process on a free loopback port, and a fresh data folder for the phone.</summary>
    public sealed class Server : IAsyncDisposable
    {
        public WebApplication App { get; private set; }
        public string DataFolder { get; private set; }

        public static async Task<Server> StartAsync(params string[] args)
        {
            var server = new Server { DataFolder = Path.Combine(Path.GetTempPath(), "mivotro-tests", Guid.NewGuid().ToString("N")) };
            // LocalFolder.Path and Terminal are static. That is why the assembly turns off
            // parallel tests.
            LocalFolder.Path = server.DataFolder;
            // Port 0 lets the OS pick a free port, and App.Urls reports the real one after start.
            server.App = VipServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" }.Concat(args).ToArray());
            await server.App.StartAsync();
            return server;
        }

        public VipState State => (VipState)App.Services.GetService(typeof(VipState));

        public string QrText(string userName) => VipServerApp.QrTextFor(App, userName);

        /// <summary>Runs the app's code on one UI thread, as the phone does (the app's data store is not used from two threads at once).</summary>
        public static async Task OnUiThread(Func<Task> body)
        {
            using var ui = new UiThread();
            var done = new TaskCompletionSource();
            // The posted callback returns void, so the catch is the only way a failure reaches the
            // awaiting test.
            ui.Post(async _ =>
            {
                try
                {
                    await body();
                    done.SetResult();
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            }, null);
            // Awaited before the UI thread is disposed at the end of this method.
            await done.Task;
        }

        /// <summary>The app's services as the container joins them, without the pages.</summary>
        public IContainer BuildContainer()
        {
            var builder = new ContainerBuilder();
            Bootstrapper.RegisterPlatform(builder);
            builder.RegisterModule<IocModule>();
            var container = builder.Build();
            // The provider can only be registered once the container is built.
            container.Resolve<IApiService>().RegisterProvider<VipApiProvider>();
            return container;
        }

        /// <summary>Registers a session for the user through the app's session service, with the QR text this server gives.</summary>
        public Task<ISession> RegisterAsync(ISessionService sessions, string userName)
            => sessions.RegisterSessionAsync(CancellationToken.None, sessions.RetrieveRegistrationInfo(QrText(userName)));

        /// <summary>A phone on this server's data folder (or another one: a second phone), its dialogs answered only by <see cref="PhoneHost.Answer"/>.</summary>
        public PhoneHost StartPhone(string folder = null)
        {
            // With empty input, an unanswered dialog gets nothing. Fresh output means each phone's
            // text starts blank.
            Terminal.In = new StringReader(string.Empty);
            Terminal.Out = new StringWriter();
            var phone = new PhoneHost();
            phone.Start(folder ?? DataFolder);
            return phone;
        }

        /// <summary>Registers the phone for a user as a person does: Get Started, Skip, scan, tick the T&amp;C box, Accept.
        /// With a <paramref name="cable"/>, the phone reaches the server through it.</summary>
        public string Register(PhoneHost phone, string userName, Cable cable = null)
        {
            string qrText;
            lock (State.Sync)
                qrText = cable == null ? QrText(userName) : State.QrText(State.FindUser(userName), $"http://127.0.0.1:{cable.Port}/");
            phone.Execute("tap 1");
            phone.Execute("tap 2");
            phone.Execute("scan " + qrText);
            phone.Execute("toggle 4");
            return phone.Execute("tap 5");
        }

        public async ValueTask DisposeAsync()
        {
            await App.StopAsync();
            await App.DisposeAsync();
            // A file still held open must not fail the test, so delete errors are ignored.
            try { Directory.Delete(DataFolder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
