// Stand-in for the Android phone itself: what it does at launch (Start: the MainLauncher activity's
// OnCreate), what it shows (Log: pages, dialogs, intents, all printed), what the user answers
// (Answers), and Reset for a fresh phone between tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Xamarin.Forms;

namespace Stubs
{
    public static class Phone
    {
        static readonly object gate = new object();
        static readonly List<string> log = new List<string>();
        static readonly List<Intent> intents = new List<Intent>();

        /// <summary>
        /// What the user answers, in order: for an alert the text of the button chosen (default: the accept
        /// button, else the only one), for a prompt the text typed (null or default: cancel), for an action
        /// sheet the button chosen (default: cancel).
        /// </summary>
        public static readonly Queue<string> Answers = new Queue<string>();

        /// <summary>Whether Print also writes to the console (the launcher); the log is kept either way.</summary>
        public static bool Echo { get; set; } = true;

        /// <summary>The activity started last.</summary>
        public static Activity CurrentActivity { get; private set; }

        /// <summary>The page on screen.</summary>
        public static Page VisiblePage => Screen.VisiblePage;

        /// <summary>The app's package name (its external media folder is named after it).</summary>
        public static string PackageName { get; private set; } = "musik.droid";

        /// <summary>Every line printed: pages shown, dialogs and their answers, intents.</summary>
        public static IReadOnlyList<string> Log
        {
            get
            {
                lock (gate)
                    return log.ToList();
            }
        }

        /// <summary>The intents the app started (StartActivity), in order.</summary>
        public static IReadOnlyList<Intent> StartedIntents
        {
            get
            {
                lock (gate)
                    return intents.ToList();
            }
        }

        public static void Print(string line)
        {
            lock (gate)
                log.Add(line);
            if (Echo)
                Console.WriteLine(line);
        }

        internal static bool TryTakeAnswer(out string answer)
        {
            lock (Answers)
            {
                if (Answers.Count > 0)
                {
                    answer = Answers.Dequeue();
                    return true;
                }
            }
            answer = null;
            return false;
        }

        internal static void RecordIntent(Intent intent)
        {
            lock (gate)
                intents.Add(intent);
            Print("intent: " + intent);
        }

        /// <summary>Launches the app: creates the activity marked [Activity(MainLauncher = true)] and calls its OnCreate.</summary>
        public static Activity Start(Assembly assembly)
        {
            var type = assembly.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                && !t.IsAbstract && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (type == null)
                throw new InvalidOperationException("No activity with MainLauncher = true in " + assembly.GetName().Name);
            PackageName = assembly.GetName().Name.ToLowerInvariant();
            Print("start: " + type.FullName + " (" + type.GetCustomAttribute<ActivityAttribute>().Label + ")");
            var activity = (Activity)Activator.CreateInstance(type);
            CurrentActivity = activity;
            activity.PerformCreate(null);
            return activity;
        }

        /// <summary>A fresh phone: no answers, log, intents, activities, application, subscribers or routes.</summary>
        public static void Reset()
        {
            lock (Answers)
                Answers.Clear();
            lock (gate)
            {
                log.Clear();
                intents.Clear();
            }
            Screen.Detach();
            lock (Activity.Alive)
                Activity.Alive.Clear();
            CurrentActivity = null;
            Xamarin.Forms.Application.Current = null;
            // A new process has no MessagingCenter subscribers and no Shell routes.
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, null);
            typeof(Routing).GetMethod("Clear", BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, null);
            Screen.ForgetDialogs();
            Android.OS.StrictMode.Reset();
        }
    }
}
