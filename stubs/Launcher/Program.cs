// Stand-in for the Android launcher: does what the phone does when the user taps the app's icon
// (starts the MainLauncher activity of Musik.Droid) or opens a shared link (hands it to the app as
// an app link), and prints what the app shows: pages, alerts, shared intents.
//
//   dotnet run --project stubs/Launcher -- [link] [--wait SECONDS]
using System;
using System.Globalization;
using System.Threading;
using Stubs;

namespace Launcher
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string link = null;
            double wait = 5;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--wait" && i + 1 < args.Length)
                    wait = double.Parse(args[++i], CultureInfo.InvariantCulture);
                else if (args[i] == "--help" || args[i] == "-h")
                {
                    Console.WriteLine("usage: dotnet run --project stubs/Launcher -- [link] [--wait SECONDS]");
                    return 0;
                }
                else
                    link = args[i];
            }

            // The phone's own storage (Documents, Music) lives in the stand-ins' device folder.
            var home = System.IO.Path.Combine(StubSettings.DeviceFolder, "home");
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(home, "Documents"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(home, "Music"));
            Environment.SetEnvironmentVariable("HOME", home);

            // Airtel Money is answered by its stand-in on this machine (unpaid).
            using var airtel = AirtelMoneyServer.StartAndUse();
            Phone.Start(typeof(Musik.Droid.MainActivity).Assembly);
            if (link != null)
            {
                Phone.Print("app link: " + link);
                Xamarin.Forms.Application.Current.SendOnAppLinkRequestReceived(new Uri(link));
            }

            // Background work (loading, timers) goes on meanwhile; page changes are printed as they come.
            Thread.Sleep(TimeSpan.FromSeconds(wait));
            var page = Phone.VisiblePage;
            Phone.Print("on screen: " + (page == null ? "nothing" : page.GetType().Name + " \"" + page.Title + "\""));
            return 0;
        }
    }
}
