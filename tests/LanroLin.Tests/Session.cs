using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LanroLin.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanroLin.Tests
{
    /// <summary>
    /// The stand-in shop server, started on a free loopback port for one test.
    /// </summary>
    public sealed class ShopServer : IDisposable
    {
        readonly Process process;
        readonly List<string> output = new List<string>();

        public ShopServer()
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "LanroLin.sln")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            var configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/')));
            var dll = Path.Combine(root, "stubs", "ShopServer", "bin", configuration, "net10.0", "ShopServer.dll");
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, WorkingDirectory = Path.GetDirectoryName(dll) };
            // Each request the server finishes is logged, so a test can tell that the app asked again.
            start.Environment["Logging__LogLevel__Microsoft.AspNetCore.Hosting.Diagnostics"] = "Information";
            foreach (var arg in new[] { dll, "--urls", "http://127.0.0.1:0" })
                start.ArgumentList.Add(arg);
            process = Process.Start(start);
            var listening = new ManualResetEventSlim();
            process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null)
                    return;
                lock (output)
                    output.Add(e.Data);
                if (e.Data.StartsWith("ShopServer listening on "))
                {
                    Address = e.Data.Split(' ').Last();
                    listening.Set();
                }
            };
            process.BeginOutputReadLine();
            if (!listening.Wait(TimeSpan.FromSeconds(60)))
                throw new TimeoutException("The shop server did not start.");
        }

        public string Address { get; private set; }

        /// <summary>Host and port, as FIREBASE_DATABASE_EMULATOR_HOST takes them.</summary>
        public string Host => new Uri(Address).Authority;

        public string Output
        {
            get
            {
                lock (output)
                    return string.Join("\n", output);
            }
        }

        /// <summary>How many requests for a path the server has answered.</summary>
        public int Answered(string path) => Output.Split('\n').Count(line => line.Contains("Request finished") && line.Contains(path));

        public void Dispose()
        {
            process.Kill(true);
            process.WaitForExit();
        }
    }

    /// <summary>
    /// A fresh app on the stand-in phone, with its own data folder, talking to a fresh shop server.
    /// The app keeps its state in statics, which a new process would start empty; they are set back
    /// before each launch.
    /// </summary>
    public sealed class Session : IDisposable
    {
        public const string SavedLogin = "{\"ID\":\"1\",\"Username\":\"ali\",\"Password\":\"1234\",\"Phone\":\"0911111111\"}";

        public Session(string savedLogin = null)
        {
            Server = new ShopServer();
            var data = Path.Combine(Path.GetTempPath(), "lanrolin-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(data, "Documents"));
            if (savedLogin != null)
                File.WriteAllText(Path.Combine(data, "Documents", "User.txt"), savedLogin + "\n");
            Environment.SetEnvironmentVariable("FIREBASE_DATABASE_EMULATOR_HOST", Server.Host);
            Launch(data);
        }

        public ShopServer Server { get; }

        public global::Phone.Phone Phone { get; private set; }

        public string Documents => Phone.Documents;

        void Launch(string data)
        {
            App.user = new User();
            MainPage.Cart = null;
            NotificationsPage.Notifications = new ObservableCollection<Notification>();
            WebServices.SERVER_ADDRESS = "https://shop-server.*.example";
            Phone = global::Phone.Phone.Launch(data);
        }

        /// <summary>Closes the app and starts it again on the same phone, as a person would.</summary>
        public void Restart()
        {
            Phone.Dispose();
            Launch(Phone.DataFolder);
        }

        /// <summary>Carries out a command that the phone must take.</summary>
        public void Do(string command)
        {
            var said = Phone.Do(command);
            Assert.True(said == "", command + ": " + said + "\n" + Phone.Screen(false));
        }

        public string WaitFor(params string[] texts) => Phone.WaitFor(texts);

        /// <summary>Fills in the login page that the screen shows and taps its button.</summary>
        public void LogIn(string username, string password, bool stay)
        {
            WaitFor("(LoginPage)");
            Do("type Username " + username);
            Do("type Password " + password);
            if (stay)
                Do("check KeepLoginSwitch");
            Do("tap تسجيل الدخول");
        }

        /// <summary>Waits for the home tab with its groups and products loaded.</summary>
        public string WaitForHome(bool loggedIn) => WaitFor(loggedIn ? "[LogImage: logout.png]" : "[LogImage: user.png]",
            "GroupCollectionView:\n  1. مواد غذائية", "ProductsCollection:\n  1. أرز بسمتي", "tabs: 1 *الرئيسية*");

        public void Dispose()
        {
            Phone.Dispose();
            Server.Dispose();
            try
            {
                Directory.Delete(Phone.DataFolder, true);
            }
            catch (IOException)
            {
                // A late write of the closed app; the folder is in the temp folder anyway.
            }
        }
    }
}
