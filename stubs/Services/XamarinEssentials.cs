// Stand-in for Xamarin.Essentials (its netstandard build throws NotImplementedInReferenceAssemblyException:
// the phone provides these). Only what the app calls: Preferences (string values, kept in a JSON file in
// the stand-in phone's folder), DeviceInfo.Version, Connectivity.NetworkAccess, Browser.OpenAsync and
// FilePicker.PickAsync. Platform.Init/OnRequestPermissionsResult live in the Android stand-in.
// Every setting is read from Stubs.StubSettings at each call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Stubs;

namespace Xamarin.Essentials
{
    /// <summary>The app's key/value settings, kept in preferences.json in the stand-in phone's folder.</summary>
    public static class Preferences
    {
        static readonly object _lock = new object();

        static string FilePath => Path.Combine(StubSettings.DeviceFolder, "preferences.json");

        public static string Get(string key, string defaultValue)
        {
            lock (_lock)
            {
                var values = Load();
                return values.TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        /// <summary>Stores the value; a null value removes the key.</summary>
        public static void Set(string key, string value)
        {
            lock (_lock)
            {
                var values = Load();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        static Dictionary<string, string> Load()
        {
            var path = FilePath;
            if (!File.Exists(path))
                return new Dictionary<string, string>();
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                ?? new Dictionary<string, string>();
        }
    }

    public static class DeviceInfo
    {
        /// <summary>The stand-in phone's Android version (StubSettings.AndroidVersion).</summary>
        public static Version Version => StubSettings.AndroidVersion;
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>StubSettings.NetworkAccess read as a NetworkAccess name; Unknown when it names none.</summary>
        public static NetworkAccess NetworkAccess
        {
            get
            {
                if (Enum.TryParse(StubSettings.NetworkAccess, true, out NetworkAccess access)
                    && Enum.IsDefined(typeof(NetworkAccess), access))
                    return access;
                return NetworkAccess.Unknown;
            }
        }
    }

    /// <summary>The phone's browser: the stand-in records each address it is asked to open and prints it.</summary>
    public static class Browser
    {
        /// <summary>The addresses opened so far, oldest first.</summary>
        public static readonly List<string> Opened = new List<string>();

        public static Task OpenAsync(string uri)
        {
            // Same check as a real browser launch: the address must be absolute.
            var address = new Uri(uri, UriKind.Absolute);
            lock (Opened)
                Opened.Add(uri);
            Console.WriteLine("[Browser] opened " + address.AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    /// <summary>A file chosen with FilePicker.</summary>
    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; }
    }

    public static class FilePicker
    {
        /// <summary>
        /// The file named by StubSettings.PickFile, as if the user chose it; null (the user cancelled)
        /// when none is set. A named file that does not exist is an error of the run's settings.
        /// </summary>
        public static Task<FileResult> PickAsync()
        {
            var file = StubSettings.PickFile;
            if (string.IsNullOrEmpty(file))
                return Task.FromResult<FileResult>(null);
            var fullPath = Path.GetFullPath(file);
            if (!File.Exists(fullPath))
                throw new FileNotFoundException("The file to pick does not exist (MUSIK_STUBS_PICK_FILE).", fullPath);
            return Task.FromResult(new FileResult(fullPath));
        }
    }
}
