// Stand-in for Xamarin.Essentials.Platform (the Android part of Xamarin.Essentials) and for
// Xamarin.Forms.PancakeView's Android renderer: their start-up calls.
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>The activity Essentials works with (dialogs, permissions).</summary>
        public static global::Android.App.Activity CurrentActivity { get; private set; }

        /// <summary>The permissions the user answered, by name: true when granted.</summary>
        public static readonly Dictionary<string, bool> PermissionResults = new Dictionary<string, bool>();

        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
            CurrentActivity = activity;
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
            lock (PermissionResults)
            {
                for (int i = 0; i < permissions.Length && i < grantResults.Length; i++)
                    PermissionResults[permissions[i]] = grantResults[i] == global::Android.Content.PM.Permission.Granted;
            }
        }
    }
}

namespace Xamarin.Forms.PancakeView.Droid
{
    public static class PancakeViewRenderer
    {
        public static bool IsInitialized { get; private set; }

        public static void Init()
        {
            IsInitialized = true;
        }
    }
}
