// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity (Xamarin.Forms' Android
// platform): the activity that hosts a Xamarin.Forms application. LoadApplication makes the app
// current, starts it and lets the stand-in screen play the renderers' part (Stubs.Screen).
using global::Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            Xamarin.Forms.Application.Current = application;
            Stubs.Screen.Show(application);
            application.SendStart();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
