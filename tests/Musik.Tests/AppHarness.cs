using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxtaRo.Models;
using IxtaRo.Services;
using MediaManager;
using Musik.Helpers;
using Musik.Services;
using Stubs;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Musik.Tests
{
    /// <summary>
    /// A fresh stand-in phone for each test: its own data folder and home folder, the app's statics
    /// reset, the Airtel Money stand-in (unpaid) running. Start() launches the app as the launcher does.
    /// </summary>
    public class AppHarness : IDisposable
    {
        public string Folder { get; }
        public AirtelMoneyServer Airtel { get; }

        public AppHarness()
        {
            Phone.Reset();
            Phone.Echo = false;
            Folder = Path.Combine(Path.GetTempPath(), "musik-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Folder, "home", "Documents"));
            Directory.CreateDirectory(Path.Combine(Folder, "home", "Music"));
            Environment.SetEnvironmentVariable("MUSIK_STUBS_DATA", Path.Combine(Folder, "data"));
            Environment.SetEnvironmentVariable("HOME", Path.Combine(Folder, "home"));
            Environment.SetEnvironmentVariable("MUSIK_STUBS_PICK_FILE", null);
            Airtel = AirtelMoneyServer.StartAndUse();

            TelrovoDataStore.CurrentUser = null;
            App.OutOfConnexion = false;
            App.ForceLoadingEntities = false;
            App.IsEntitiesLoaded = false;
            App.RefreshMusiquesPage = true;
            PlayerState.State = PlayerState.Machine.Stop;
            PlayerState.CurrentPlaying = PlayerState.LastPlaying = PlayerState.CurrentSelected = null;
            PlayerState.CurrentStream = null;
            PlayerState.CurrentPiste = null;
            PlayerState.LastMediaItem = null;
            PlayerState.PlaylistItems.Clear();
            CrossMediaManager.Current = new MediaManagerImplementation();
            Browser.Opened.Clear();
            InitStore();
        }

        /// <summary>The phone launches the app (MainActivity.OnCreate → App).</summary>
        public App Start()
        {
            Phone.Start(typeof(Musik.Droid.MainActivity).Assembly);
            return (App)Application.Current;
        }

        // Before the start, the store InitStore made; then the app's.
        public MockDataStore Store => Application.Current == null ? _store : (MockDataStore)DependencyService.Get<ITelrovoDataStore<TelrovoItem>>();
        MockDataStore _store;

        /// <summary>An account with its Users row, as a sign-up makes it; returns the user.</summary>
        public static TelrovoUser SignUp(string email, string password = "secret123", string profil = null)
        {
            var ds = new TelrovoDataStore();
            Assert(ds.RegisterUser("Ana", email, password, "Féminin", new DateTime(1990, 1, 1)).Result == null, "sign-up failed");
            var user = ds.GetUserAsync(email).Result;
            if (profil != null)
            {
                var row = TelrovoDataStore._client.Child(TelrovoDataStore.UsersTable).OnceAsync<TelrovoUser>().Result.First(u => u.Object.Email == email);
                row.Object.Profil = profil;
                row.Object.Id = row.Key;
                TelrovoDataStore._client.Child(TelrovoDataStore.UsersTable).Child(row.Key).PutAsync(row.Object).Wait();
                user = row.Object;
            }
            return user;
        }

        /// <summary>A stored token of a signed-in user, as the login page leaves it; the next start opens the shell.</summary>
        public static void StoreToken(string email, string password = "secret123")
        {
            var token = new TelrovoDataStore().LoginUser(email, password).Result;
            Preferences.Set("Email", email);
            Preferences.Set("Token", token);
            TelrovoDataStore.CurrentUser = null;
        }

        /// <summary>The app's Firebase settings, so a test can store data before the app starts.</summary>
        public void InitStore()
        {
            var ds = new MockDataStore();
            ds.InitConstantes(App.FirebaseApplicationName, App.FirebaseWebApiKey, App.FirebaseDatabaseUrl, App.FirebaseStorageUrl, App.FirebaseDatabaseSecret);
            ds.Init();
            _store = ds;
        }

        /// <summary>The database's file corrupt, as the stand-in models a database error: each read and write then fails.</summary>
        public static void BreakDatabase() =>
            File.WriteAllText(Path.Combine(StubSettings.DataFolder, "firebase-database-" + new Uri(App.FirebaseDatabaseUrl).Host.ToLowerInvariant() + ".json"), "{");

        public static void WaitFor(Func<bool> condition, string what, int seconds = 10)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("waited for " + what + "\n" + string.Join("\n", Phone.Log));
                Thread.Sleep(20);
            }
        }

        public static T WaitForPage<T>(int seconds = 10) where T : Page
        {
            WaitFor(() => Phone.VisiblePage is T, typeof(T).Name);
            return (T)Phone.VisiblePage;
        }

        static void Assert(bool ok, string message)
        {
            if (!ok) throw new InvalidOperationException(message);
        }

        public void Dispose()
        {
            // The player's clock would go on ticking into the next test.
            CrossMediaManager.Current.Stop().Wait();
            Airtel.Dispose();
            Phone.Reset();
        }
    }

    /// <summary>Files served over HTTP from this machine (songs, covers), path -> bytes.</summary>
    public class LocalFiles : IDisposable
    {
        readonly System.Net.HttpListener _listener = new System.Net.HttpListener();
        public System.Collections.Generic.Dictionary<string, byte[]> Files { get; } = new System.Collections.Generic.Dictionary<string, byte[]>();
        public string BaseAddress { get; }

        public LocalFiles()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            BaseAddress = "http://127.0.0.1:" + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _listener.Prefixes.Add(BaseAddress);
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    System.Net.HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); } catch (Exception) { return; }
                    if (Files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out var bytes))
                    {
                        context.Response.ContentLength64 = bytes.Length;
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                    else
                        context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            });
        }

        public string Serve(string path, byte[] bytes)
        {
            Files[path] = bytes;
            return BaseAddress + path;
        }

        public void Dispose() => _listener.Close();
    }
}
