// Stand-in for Android.OS (Mono.Android): Bundle (a key-value store, used as the intent's extras),
// IParcelable, and StrictMode's VM policy: the phone's default policy refuses to hand a file://
// address to another app (FileUriExposedException); a policy built without detections allows it.
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public class Bundle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutString(string key, string value) => values[key] = value;

        public void PutParcelable(string key, IParcelable value) => values[key] = value;

        public string GetString(string key) => Get(key) as string;

        public IParcelable GetParcelable(string key) => Get(key) as IParcelable;

        public object Get(string key) => values.TryGetValue(key, out var value) ? value : null;

        public bool ContainsKey(string key) => values.ContainsKey(key);

        public ICollection<string> KeySet() => values.Keys;
    }

    public class FileUriExposedException : Exception
    {
        public FileUriExposedException(string message) : base(message)
        {
        }
    }

    public static class StrictMode
    {
        // The phone's policy at start: file:// exposure is detected and refused.
        static VmPolicy vmPolicy = new VmPolicy(true);

        public static void SetVmPolicy(VmPolicy policy)
        {
            vmPolicy = policy;
        }

        public static VmPolicy GetVmPolicy() => vmPolicy;

        // Called before an intent leaves the app.
        internal static void CheckIntent(global::Android.Content.Intent intent)
        {
            if (!vmPolicy.DetectsFileUriExposure)
                return;
            foreach (var key in intent.Extras.KeySet())
            {
                var value = intent.Extras.Get(key);
                if (value is global::Android.Net.Uri uri && uri.Scheme == "file")
                    throw new FileUriExposedException(uri + " exposed beyond app through Intent.getExtras()");
                if (value is global::Android.Content.Intent inner)
                    CheckIntent(inner);
            }
        }

        internal static void Reset()
        {
            vmPolicy = new VmPolicy(true);
        }

        public sealed class VmPolicy
        {
            internal VmPolicy(bool detectsFileUriExposure)
            {
                DetectsFileUriExposure = detectsFileUriExposure;
            }

            public bool DetectsFileUriExposure { get; }

            public sealed class Builder
            {
                bool detectFileUriExposure;

                public Builder DetectFileUriExposure()
                {
                    detectFileUriExposure = true;
                    return this;
                }

                public VmPolicy Build() => new VmPolicy(detectFileUriExposure);
            }
        }
    }
}
