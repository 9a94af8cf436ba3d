using System;
using System.IO;
using System.Linq;
using BraroTor.Stubs;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Xunit;

// The program reads its settings from the current directory and writes to the console: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraroTor.Tests
{
    /// <summary>
    /// Starts the stand-in API server on a loopback port, and runs the program's entry point from a folder
    /// that holds properties/appsettings.json, as a user runs it.
    /// </summary>
    public class StubServerFixture : IDisposable
    {
        /// <summary>
        /// A fresh folder for each fixture keeps its settings and output files apart from other
        /// runs.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "brarotor-" + Guid.NewGuid().ToString("n"));
        public readonly string Url;
        private readonly WebApplication server;

        public StubServerFixture()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "properties"));
            server = StartServer("portuguese");
            Url = server.Urls.First();
        }

        public static WebApplication StartServer(string language)
        {
            // Port 0 lets the OS pick a free port. After the start, Urls holds the address
            // actually bound.
            var app = ApiServer.Create(new[] { "--urls", "http://127.0.0.1:0", "--Language", language, "--Logging:LogLevel:Default", "Warning" });
            // The start must finish before Urls is read.
            app.StartAsync().Wait();
            return app;
        }

        public ClientOptions Options(string apiVersion = "v21")
        {
            // ServerLanguage matches the fixture's Portuguese server. English output lets the
            // tests read English member names.
            return new ClientOptions { ApiUrl = Url, UserId = "tester", ServerLanguage = "portuguese", OutputLanguage = "english", ApiVersion = apiVersion };
        }

        public string Run(ClientOptions options, params string[] args)
        {
            // Every run needs this, since the program reads properties/appsettings.json relative
            // to the current directory.
            Directory.SetCurrentDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "properties", "appsettings.json"), JsonConvert.SerializeObject(options));
            // The args array is wrapped in object[] so Main receives it as its single parameter
            // instead of one string per parameter.
            return Capture(() => typeof(ApiService).Assembly.EntryPoint.Invoke(null, new object[] { args }));
        }

        public static string Capture(Action action)
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally so a run that throws does not leave the console redirected.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        public void Dispose()
        {
            server.StopAsync().Wait();
            // The test folder is left before deleting it, because Windows cannot delete a
            // process's current directory.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(Folder, true);
        }
    }
}
