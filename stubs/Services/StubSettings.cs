// Settings shared by the stand-ins in stubs/: where they keep their data (the Firebase tree, the
// accounts, the phone's preferences) and what the stand-in phone is. Each is read from an
// environment variable at every use, so a test or a run can point it elsewhere.
using System;
using System.IO;

namespace Stubs
{
    public static class StubSettings
    {
        /// <summary>MUSIK_STUBS_DATA, by default a folder under the user's local data folder.</summary>
        public static string DataFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("MUSIK_STUBS_DATA");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BrisanoMusikStubs");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>The stand-in phone's own folder (preferences).</summary>
        public static string DeviceFolder
        {
            get
            {
                var folder = Path.Combine(DataFolder, "device");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>MUSIK_STUBS_ANDROID_VERSION: the stand-in phone's Android version, 10 by default.</summary>
        public static Version AndroidVersion
        {
            get
            {
                var v = Environment.GetEnvironmentVariable("MUSIK_STUBS_ANDROID_VERSION");
                if (!string.IsNullOrEmpty(v) && Version.TryParse(v.Contains(".") ? v : v + ".0", out var version))
                    return version;
                return new Version(10, 0);
            }
        }

        /// <summary>MUSIK_STUBS_NETWORK: "None" puts the stand-in phone offline; Internet otherwise.</summary>
        public static string NetworkAccess => Environment.GetEnvironmentVariable("MUSIK_STUBS_NETWORK") ?? "Internet";

        /// <summary>MUSIK_STUBS_PICK_FILE: the file the stand-in file picker returns; none means cancelled.</summary>
        public static string PickFile => Environment.GetEnvironmentVariable("MUSIK_STUBS_PICK_FILE");
    }
}
