// Stand-in for Acr.UserDialogs: UserDialogs.Init(activity) and UserDialogs.Instance.Alert(message),
// the alert being shown as an alert of the app's current page (Xamarin.Forms DisplayAlert).
using System;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void Alert(string message);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();

        /// <summary>The activity given to Init (the Android activity; the dialogs' owner).</summary>
        public static object Activity { get; private set; }

        public static void Init(object activity)
        {
            Activity = activity ?? throw new ArgumentNullException(nameof(activity));
        }

        /// <summary>
        /// Shows the message with one "OK" button over the current page, on the main thread, without
        /// waiting for it to be dismissed. With no page shown yet, the message is only printed.
        /// </summary>
        public void Alert(string message)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var page = Application.Current?.MainPage;
                    if (page == null)
                    {
                        Console.WriteLine("[UserDialogs] no page to show the alert: " + message);
                        return;
                    }
                    await page.DisplayAlert(null, message, "OK");
                }
                catch (Exception e)
                {
                    Console.WriteLine("[UserDialogs] alert failed: " + e.Message);
                }
            });
        }
    }
}
