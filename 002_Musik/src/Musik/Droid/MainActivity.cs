/*
 * Starts the Android app: OnCreate initialises the Xamarin libraries, records whether the device
 * has internet access, sets up image loading and media playback, then hands control to the shared
 * App. Sharing is wired through MessagingCenter: a "Share" message carries a URL and a text to
 * Share, which downloads the picture with the local GetBytes and opens the system share chooser.
 * Certificate callbacks for the image loader and for process-wide requests are installed before
 * the App is loaded.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using Android.App;
using FFImageLoading;
using FFImageLoading.Config;
using FFImageLoading.Forms;
using FFImageLoading.Forms.Platform;
using Java.Net;
using Musik.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView.Droid;

namespace Musik.Droid
{
    [Activity(Label = "Brisano Musik", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.UiMode | global::Android.Content.PM.ConfigChanges.ScreenLayout | global::Android.Content.PM.ConfigChanges.SmallestScreenSize)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, DataScheme = "http", DataHost = "musik.telrovo.example", DataPathPrefix = "/", AutoVerify = true, Categories = new string[]{ Android.Content.Intent.ActionView, Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable })]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, DataScheme = "https", DataHost = "musik.telrovo.example", DataPathPrefix ="/", AutoVerify = true, Categories = new string[]{ Android.Content.Intent.ActionView, Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable })]

    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        private const int ShareImageId = 1000;
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Essentials must be initialised before Connectivity is read below and before
            // permission results are forwarded in OnRequestPermissionsResult.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Xamarin.Forms.FormsMaterial.Init(this, savedInstanceState);
            Acr.UserDialogs.UserDialogs.Init(this);

            var current = Connectivity.NetworkAccess;

            // The flag is sampled once at startup; only full Internet access counts as connected,
            // so local or constrained access also sets OutOfConnexion to true.
            if (current != NetworkAccess.Internet)
            {
                App.OutOfConnexion = true;
            }
            else
            {
                App.OutOfConnexion = false;
            }

            PancakeViewRenderer.Init();
            CachedImageRenderer.Init(true);
            Android.OS.StrictMode.VmPolicy.Builder builder = new Android.OS.StrictMode.VmPolicy.Builder();
            Android.OS.StrictMode.SetVmPolicy(builder.Build());

            try
            {
                // A failure to start the media manager is ignored so the app still launches
                // without it.
                MediaManager.MediaManagerExtensions.Init(MediaManager.CrossMediaManager.Current, this);
            }
            catch (Exception e)
            {

            }

            MakeTrustCertificatForAndroid21and22();

            // The sender is the URL and the argument the text, so a publisher calls Send<string,
            // string>(url, "Share", text); this activity is the subscriber key.
            Xamarin.Forms.MessagingCenter.Subscribe<string, string>(this, "Share", (url, text) => Share(url,text));
            // Set before LoadApplication, so it is already in place when the App is constructed.
            App.TelrovoPlateform = new AndroidTelrovoPlateform();

            LoadApplication(new App());
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [global::Android.Runtime.GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            // Forwarding lets Essentials complete the permission requests it started.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        // Downloads the image to ExternalMediaDirs[0]/Brisano/share.jpg and opens a share chooser.
        // When the download fails, only plain text with a subject is shared. Every exception is
        // swallowed.
        void Share(string url, string text)
        {
            var externalMediaDirs = Android.App.Application.Context.GetExternalMediaDirs();
            var folderAppPath = new Java.IO.File(externalMediaDirs[0], "Brisano");
            if (!System.IO.File.Exists(folderAppPath.Path))
            {
                System.IO.Directory.CreateDirectory(folderAppPath.Path);
            }

            // The same share.jpg is reused, so each share overwrites the previous picture.
            var file = new Java.IO.File(folderAppPath, "share.jpg");
            try
            {
                if (!file.Exists())
                {
                    file.CreateNewFile();
                }
                else
                {
                    file.Delete();
                    file.CreateNewFile();
                }
                var intent = new Android.Content.Intent(Android.Content.Intent.ActionSend);
                // These flags let the app picked in the chooser read and write the attached
                // content.
                intent.AddFlags(Android.Content.ActivityFlags.GrantReadUriPermission);
                intent.AddFlags(Android.Content.ActivityFlags.GrantWriteUriPermission);

                // Same host rewrite as AndroidTelrovoPlateform.GetBytes.
                var byteOfFile = GetBytes(url.Replace("brisano", "torlalio"));
                // The text is added before the download result is known, so it is sent whether or
                // not an image is attached.
                intent.PutExtra(Android.Content.Intent.ExtraText, text);
                if (byteOfFile != null)
                {
                   
                    var fileWriter = new Java.IO.FileOutputStream(file);
                    try
                    {
                        fileWriter.Write(byteOfFile);
                    }
                    finally
                    {
                        fileWriter.Close();
                    }

                    Android.Media.MediaScannerConnection.ScanFile(Android.App.Application.Context, new string[] { file.ToString() }, null, null);

                    intent.SetType("image/jpeg");
                    intent.PutExtra(Android.Content.Intent.ExtraStream, global::Android.Net.Uri.Parse("file://" + file.AbsolutePath));
                }
                else
                {
                    intent.SetType("text/plain");
                }
                intent.PutExtra(Android.Content.Intent.ExtraSubject, "Brisano Musik");

                StartActivity(Android.Content.Intent.CreateChooser(intent,"Partage"));
            }
            catch (Java.IO.IOException ex)
            {
            }
            catch (Exception ex)
            {

            }

        }
        byte[] GetBytes(string url)
        {
            try
            {
                byte[] bytes;
                using (WebClient clientMain = new WebClient())
                {
                    // Unlike the platform service's GetBytes, no host rewrite happens here; Share
                    // rewrites the URL before calling. Any failure returns null, which switches
                    // Share to plain text.
                    bytes = clientMain.DownloadData(url);
                }
                return bytes;
            }
            catch (Exception e)
            {

            }
            return null;
        }

        void MakeTrustCertificatForAndroid21and22()
        {
            var httpClientHandler = new HttpClientHandler();
            httpClientHandler.ClientCertificateOptions = System.Net.Http.ClientCertificateOption.Manual;
            // The callback accepts a server certificate only when no SSL policy errors were
            // reported.
            httpClientHandler.ServerCertificateCustomValidationCallback = (httpRequestMessage, cert, certChain, policyErrors) =>
            {
                return policyErrors == SslPolicyErrors.None;
            };

            var client = new System.Net.Http.HttpClient(httpClientHandler);

            // FFImageLoading is given this client, so images it downloads go through the handler
            // above.
            ImageService.Instance.Initialize(new Configuration

            {
                HttpClient = client
            });


            // Added with += to the process-wide ServicePointManager callback, which applies to
            // requests that consult it rather than the image loader's client.
            ServicePointManager.ServerCertificateValidationCallback += (o, cert, chain, errors) =>
            {
                return errors == SslPolicyErrors.None;
            };
        }
    }
}
