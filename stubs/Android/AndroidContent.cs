// Stand-in for Android.Content and Android.Content.PM (Mono.Android): Context (the external media
// folders of the stand-in phone), Intent with its extras, ActivityFlags, ConfigChanges, Permission.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Android.OS;

namespace Android.Content
{
    public class Context
    {
        /// <summary>The app's folders on the phone's shared storage: one, under StubSettings.DeviceFolder.</summary>
        public Java.IO.File[] GetExternalMediaDirs()
        {
            // Always one folder, created on the host disk if absent; a real phone lists one folder
            // for each shared storage volume.
            var folder = Path.Combine(Stubs.StubSettings.DeviceFolder, "storage", "emulated", "0", "Android", "media", Stubs.Phone.PackageName);
            Directory.CreateDirectory(folder);
            return new[] { new Java.IO.File(folder) };
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        NewTask = 0x10000000,
    }

    public class Intent : IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent(string action)
        {
            Action = action;
            Extras = new Bundle();
        }

        public string Action { get; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Bundle Extras { get; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Extras.PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, IParcelable value)
        {
            Extras.PutParcelable(name, value);
            return this;
        }

        public string GetStringExtra(string name) => Extras.GetString(name);

        public IParcelable GetParcelableExtra(string name) => Extras.GetParcelable(name);

        /// <summary>The share sheet: a chooser intent carrying the target intent and the sheet's title.</summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.PutExtra(ExtraIntent, target);
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }

        /// <summary>
        /// Prints the action, type, flags and the value of each extra, unlike Android's
        /// Intent.toString, which wraps its fields in braces and only notes that extras exist.
        /// </summary>
        public override string ToString()
        {
            var text = new StringBuilder(Action);
            if (Type != null)
                text.Append(" type=").Append(Type);
            if (Flags != 0)
                text.Append(" flags=").Append(Flags);
            foreach (var key in Extras.KeySet())
                text.Append(' ').Append(key).Append("=[").Append(Extras.Get(key)).Append(']');
            return text.ToString();
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}
