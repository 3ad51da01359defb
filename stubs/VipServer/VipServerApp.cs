// Stands in for the Sage 300 People self-service API: start-up, session cookie check, error answers.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace VipServer
{
    public static class VipServerApp
    {
        public static void Main(string[] args) => Build(args).Run();

        /// <summary>
        /// Builds the server. Arguments: --urls (default http://127.0.0.1:5080), --data (default data.json beside the program),
        /// --version (the People version to report, default from the data file).
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
            builder.Services.ConfigureHttpJsonOptions(o =>
            {
                o.SerializerOptions.PropertyNamingPolicy = null;
                o.SerializerOptions.DictionaryKeyPolicy = null;
            });
            var state = VipState.Load(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json"), builder.Configuration["version"]);
            builder.Services.AddSingleton(state);

            var app = builder.Build();
            app.Use(async (context, next) =>
            {
                try
                {
                    await next();
                }
                catch (ApiError error)
                {
                    context.Response.StatusCode = error.Status;
                    await context.Response.WriteAsJsonAsync(new { error.Message });
                }
            });

            SessionEndpoints.MapPublic(app, state);
            var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
            {
                var token = context.HttpContext.Request.Cookies["PeopleEssUser"];
                DeviceSession session = null;
                lock (state.Sync)
                    if (token != null)
                        state.Sessions.TryGetValue(token, out session);
                if (session == null)
                    return Results.StatusCode(401);
                context.HttpContext.Items[typeof(Employee)] = session.Employee;
                return await next(context);
            });
            SessionEndpoints.Map(api, state);
            LeaveEndpoints.Map(api, state);
            InboxEndpoints.Map(api, state);
            PayslipEndpoints.Map(api, state);

            app.Lifetime.ApplicationStarted.Register(() =>
            {
                foreach (var employee in state.Data.Employees)
                {
                    var role = state.Data.Employees.Any(e => e.ManagerEmployeeID == employee.EmployeeID) ? "manager" : "employee";
                    Console.WriteLine($"User {employee.UserName} / password {employee.Password} ({role}, employee {employee.EmployeeCode})");
                    Console.WriteLine("  QR: " + QrTextFor(app, employee.UserName));
                }
            });
            return app;
        }

        /// <summary>The QR text (encrypted VipQRCode JSON) of a seeded user, with the server's bound address. Call after start.</summary>
        public static string QrTextFor(WebApplication app, string userName)
        {
            var state = app.Services.GetRequiredService<VipState>();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses
                .OrderBy(a => a.StartsWith("https", StringComparison.OrdinalIgnoreCase)).First();
            var uri = new UriBuilder(address.Replace("://+", "://localhost").Replace("://*", "://localhost"));
            if (uri.Host == "0.0.0.0" || uri.Host == "[::]")
                uri.Host = "localhost";
            lock (state.Sync)
                return state.QrText(state.FindUser(userName) ?? throw new ArgumentException("Unknown user " + userName), uri.Uri.GetLeftPart(UriPartial.Authority) + "/");
        }

        /// <summary>The server's base address as the request reached it, ending in '/'.</summary>
        public static string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}/";

        /// <summary>The employee of the PeopleEssUser session cookie (set by the /api filter).</summary>
        public static Employee Me(HttpContext context) => (Employee)context.Items[typeof(Employee)];
    }
}
