// Stand-in for Android.App (Mono.Android): the Activity and IntentFilter attributes read by the
// launcher, the Activity base class (StartActivity shows the share sheet by printing the intent)
// and Application.Context, the app's context on the stand-in phone.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public global::Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPathPrefix { get; set; }
        public bool AutoVerify { get; set; }
    }

    public class Activity : Context
    {
        // The phone keeps each created activity alive, as the system does for a running app:
        // MessagingCenter only holds its subscribers weakly.
        internal static readonly List<Activity> Alive = new List<Activity>();

        public Activity()
        {
            lock (Alive)
                Alive.Add(this);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        // What the system does when it creates the activity.
        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
            for (int i = 0; i < permissions.Length && i < grantResults.Length; i++)
                Stubs.Phone.Print("permission: " + permissions[i] + " " + grantResults[i]);
        }

        public void StartActivity(Intent intent)
        {
            StrictMode.CheckIntent(intent);
            Stubs.Phone.RecordIntent(intent);
        }
    }

    public class Application : Context
    {
        static Context context;

        /// <summary>The application's context on the stand-in phone.</summary>
        public static Context Context
        {
            get
            {
                if (context == null)
                    context = new Application();
                return context;
            }
        }
    }
}
