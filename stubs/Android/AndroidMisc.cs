// Stand-in for Android.Net.Uri, Android.Media.MediaScannerConnection and Android.Runtime
// (Mono.Android): a parsed address, the phone's media scanner, and the Resource designer's helpers.
using System;
using System.IO;

namespace Android.Net
{
    public sealed class Uri : global::Android.OS.IParcelable
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
            int colon = text.IndexOf(':');
            Scheme = colon > 0 ? text.Substring(0, colon) : null;
            if (System.Uri.TryCreate(text, UriKind.Absolute, out var parsed))
                Path = parsed.IsFile ? parsed.LocalPath : parsed.AbsolutePath;
        }

        public static Uri Parse(string uriString)
        {
            if (uriString == null)
                throw new ArgumentNullException(nameof(uriString));
            return new Uri(uriString);
        }

        public string Scheme { get; }
        public string Path { get; }

        public override string ToString() => text;
    }
}

namespace Android.Media
{
    public static class MediaScannerConnection
    {
        public interface IOnScanCompletedListener
        {
            void OnScanCompleted(string path, global::Android.Net.Uri uri);
        }

        /// <summary>Adds the files to the phone's media library (printed) and tells the listener.</summary>
        public static void ScanFile(global::Android.Content.Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
            foreach (var path in paths)
            {
                bool found = File.Exists(path);
                Stubs.Phone.Print("media scan: " + path + (found ? "" : " (missing)"));
                callback?.OnScanCompleted(path, found ? global::Android.Net.Uri.Parse("file://" + path) : null);
            }
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>Whether the resource ids were brought up to date (once per process).</summary>
        public static bool IdValuesUpdated { get; private set; }

        // On a phone this copies the app's final resource ids into its libraries' Resource classes.
        // The app's designer here holds its final ids and no library has one, so only the update
        // itself is recorded.
        public static void UpdateIdValues()
        {
            IdValuesUpdated = true;
        }
    }
}
