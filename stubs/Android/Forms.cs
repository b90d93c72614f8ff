// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android.dll): Forms.Init and
// FormsMaterial.Init, which do the platform's part for Xamarin.Forms on the headless stand-in phone:
// Device.PlatformServices, the device info and idiom, the system styles and the phone's culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            // The stand-in phone is set to French (France): the app parses "12,5".
            var culture = CultureInfo.GetCultureInfo("fr-FR");
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;

            Device.PlatformServices = new Stubs.PhonePlatformServices();
            Device.Info = new Stubs.PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            DependencyService.Register<ISystemResourcesProvider, Stubs.PhoneSystemResources>();
            if (!IsInitialized)
                Log.Listeners.Add(new DelegateLogListener((category, message) => System.Diagnostics.Debug.WriteLine(category + ": " + message)));
            // Effects, [assembly: Dependency] services and the style sheet properties of the loaded assemblies.
            Registrar.RegisterAll(new Type[0]);
            IsInitialized = true;
        }
    }

    public static class FormsMaterial
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>Makes Visual="Material" available (Xamarin.Forms warns about it otherwise).</summary>
        public static void Init(global::Android.Content.Context context, global::Android.OS.Bundle bundle)
        {
            typeof(VisualMarker).GetMethod("RegisterMaterial", BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, null);
            IsInitialized = true;
        }
    }
}

namespace Stubs
{
    /// <summary>
    /// Device.PlatformServices of the stand-in phone. There is no UI thread: a main-thread call runs at
    /// once on the calling thread, but never while the screen is showing pages, and timers run on the
    /// thread pool.
    /// </summary>
    public class PhonePlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        /// <summary>
        /// Always false, so callers never marshal; on a real phone this is true on any thread other
        /// than the main looper's.
        /// </summary>
        public bool IsInvokeRequired => false;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Fixed at Light, whereas the real platform reads the phone's night mode and can report
        /// Dark.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            try
            {
                lock (Screen.gate)
                    action();
            }
            catch (Exception e)
            {
                // The exception is printed and dropped; on a real phone the action is posted to
                // the main looper, and an unhandled throw there ends the app.
                Phone.Print("main thread: unhandled " + e.GetType().Name + ": " + e.Message);
            }
        }

        public Ticker CreateTicker() => new PhoneTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Hex(SHA256.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => Hex(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        static string Hex(byte[] bytes) => Convert.ToHexString(bytes).ToLowerInvariant();

        // Android's text sizes, in scaled pixels.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default:
                    return targetElementType == typeof(Button) ? 14 : targetElementType == typeof(Label) ? 14 : 18;
            }
        }

        public Color GetNamedColor(string name)
        {
            var field = typeof(Color).GetField(name ?? "", BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            return field != null && field.FieldType == typeof(Color) ? (Color)field.GetValue(null) : Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new PhoneStorage();

        public void OpenUriAction(Uri uri)
        {
            // Only printed; the real platform starts a view intent so another app opens the
            // address.
            Phone.Print("open: " + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            // The callback runs on a thread-pool thread and is re-armed each time it returns true,
            // whereas the real platform runs it on the main thread; a throw is printed and stops
            // the timer.
            timer = new Timer(_ =>
            {
                bool again;
                try
                {
                    again = callback();
                }
                catch (Exception e)
                {
                    Phone.Print("timer: unhandled " + e.GetType().Name + ": " + e.Message);
                    again = false;
                }
                if (again)
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            });
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication()
        {
            Phone.Print("quit");
        }

        // No native view measures the text: an estimate from the text and its font size.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = null;
            double fontSize = 14;
            if (view is Label label) { text = label.Text; fontSize = label.FontSize; }
            else if (view is Button button) { text = button.Text; fontSize = button.FontSize; }
            else if (view is Entry entry) { text = entry.Text ?? entry.Placeholder; fontSize = entry.FontSize; }
            else if (view is Editor editor) { text = editor.Text; fontSize = editor.FontSize; }
            if (text == null)
                return new SizeRequest(new Size(0, 0));
            double width = text.Length * fontSize * 0.55;
            double lines = 1;
            if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && width > widthConstraint)
            {
                lines = Math.Ceiling(width / widthConstraint);
                width = widthConstraint;
            }
            return new SizeRequest(new Size(width, lines * fontSize * 1.2));
        }
    }

    /// <summary>The stand-in phone's screen: 1080 x 2340 pixels at 2.75 pixels a unit, portrait.</summary>
    public class PhoneDeviceInfo : DeviceInfo
    {
        public PhoneDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(1080, 2340);

        public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);

        public override double ScalingFactor => 2.75;
    }

    /// <summary>Animation frames every 16 ms on the thread pool while an animation runs.</summary>
    public class PhoneTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer()
        {
            timer = new Timer(_ => SendSignals(-1), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>The system styles (Device.Styles) the app's pages may name.</summary>
    public class PhoneSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            resources[Device.Styles.TitleStyleKey] = LabelStyle(NamedSize.Title);
            resources[Device.Styles.SubtitleStyleKey] = LabelStyle(NamedSize.Subtitle);
            resources[Device.Styles.BodyStyleKey] = LabelStyle(NamedSize.Body);
            resources[Device.Styles.CaptionStyleKey] = LabelStyle(NamedSize.Caption);
            resources[Device.Styles.ListItemTextStyleKey] = LabelStyle(NamedSize.Medium);
            resources[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(NamedSize.Small);
            return resources;
        }

        static Style LabelStyle(NamedSize size)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) });
            return style;
        }
    }

    /// <summary>The app's private storage (Xamarin.Forms' image cache): a folder of the stand-in phone.</summary>
    public class PhoneStorage : IIsolatedStorageFile
    {
        static string Root
        {
            get
            {
                var folder = Path.Combine(StubSettings.DeviceFolder, "isolated");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        static string Full(string path) => Path.Combine(Root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
