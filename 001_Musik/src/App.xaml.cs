/*
 * Sets up the shared data store at startup and chooses the first page. A MockDataStore is
 * registered as the app-wide ITelrovoDataStore and given the Firebase constants. If a saved token
 * can be refreshed, the shell is shown; otherwise the login page is shown with its onboarding
 * slides. A shared link is turned into a route held in _linkRoute. That route is opened only once
 * MainPage is a Shell, and every later MainPage change tries again, so a link that arrives before
 * login waits until the shell appears.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxtaRo;
using IxtaRo.Models;
using IxtaRo.Services;
using IxtaRo.ViewModels;
using Musik.Services;
using Musik.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Musik
{
    public partial class App : TelrovoApp
    {
        public static bool OutOfConnexion;
        public static ITelrovoPlateform TelrovoPlateform;
        /// <summary>
        /// Set to true by OnAppLinkRequestReceived before it routes to a shared link.
        /// </summary>
        public static bool ForceLoadingEntities;
        public static bool IsEntitiesLoaded;
        /// <summary>
        /// True at start, so the first appearance of Musiques fills its rows.
        /// </summary>
        public static bool RefreshMusiquesPage = true;

        public const string FirebaseApplicationName = "BrisanoMusik";
        public const string FirebaseWebApiKey = "YOUR_FIREBASE_WEB_API_KEY";
        public const string FirebaseDatabaseUrl = "https://YOUR_FIREBASE_PROJECT.firebaseio.com/";
        public const string FirebaseStorageUrl = "YOUR_FIREBASE_PROJECT.appspot.com";
        public const string FirebaseDatabaseSecret = "YOUR_FIREBASE_DATABASE_SECRET";

        const string VideoPubUrl = "https://musik.telrovo.example/media/pub.mp4";
        const string ImagePubUrl = "https://musik.telrovo.example/media/pub.jpg";

        /// <summary>
        /// Route of a pending shared link. It stays set until a Shell is the main page and is
        /// cleared as soon as navigation starts.
        /// </summary>
        string _linkRoute;

        public App()
        {
            InitializeComponent();
            // The toolkit asks the main application to initialise it.
            Xamarin.CommunityToolkit.Helpers.XCT.Init();

            // The same instance is registered as the service and kept in the inherited _datastore
            // field, so both reach one in-memory catalogue.
            var datastore = new MockDataStore();
            DependencyService.RegisterSingleton<ITelrovoDataStore<TelrovoItem>>(datastore);
            _datastore = datastore;
            datastore.InitConstantes(FirebaseApplicationName, FirebaseWebApiKey, FirebaseDatabaseUrl, FirebaseStorageUrl, FirebaseDatabaseSecret);
            datastore.Init();

            // A missing preference reads as the string "False", which here means no saved token.
            var token = Preferences.Get("Token", "False");
            if (token != "False")
            {
                // A constructor cannot be async, so the refresh is waited on with Result. A null
                // token sends the user to the login page below.
                var freshToken = Task.Run(async () => await datastore.GetUserToken(token)).Result;
                if (freshToken != null)
                {
                    // The refreshed token replaces the stored one so the next start uses it.
                    Preferences.Set("Token", freshToken);
                    SetAppShellMainPage();
                    return;
                }
            }
            SetLoginMainPage();
        }

        public override void SetAppShellMainPage()
        {
            MainPage = new AppShell();
        }

        public override void SetLoginMainPage()
        {
            var onboardings = new List<Onboarding>
            {
                new Onboarding { Heading = "Wilkaï Musik", Caption = "Toute la musique du Congo, partout avec vous" },
                new Onboarding { Heading = "Vos favoris", Caption = "Donnez un coeur à vos titres et artistes préférés" },
                new Onboarding { Heading = "Hors connexion", Caption = "Téléchargez vos titres et écoutez-les sans réseau" },
            };
            // The login page gets the slides, the two promotional media URLs and the last saved
            // email, or an empty string when none was saved.
            MainPage = new NavigationPage(new LoginPageMusik(onboardings, VideoPubUrl, ImagePubUrl, Preferences.Get("Email", "")));
        }

        /// <summary>
        /// Opens the page of a shared link (/titre/{id}.link, /playlist/{id}.link, /artiste/{id}.link)
        /// once the shell is shown; the page loads the catalogue first.
        /// </summary>
        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            // Example: "/titre/abc.link" trims to "titre/abc.link", splits into "titre" and
            // "abc.link", gives id "abc" and route "TitrePage?TitreId=abc". Any other segment
            // count, a missing .link suffix or an unknown first segment returns without touching
            // _linkRoute.
            var segments = uri.AbsolutePath.Trim('/').Split('/');
            if (segments.Length != 2 || !segments[1].EndsWith(".link"))
                return;
            var id = segments[1].Substring(0, segments[1].Length - ".link".Length);
            switch (segments[0])
            {
                case "titre": _linkRoute = "TitrePage?TitreId=" + id; break;
                case "playlist": _linkRoute = "PlaylistPage?TitreId=" + id; break;
                case "artiste": _linkRoute = "ArtistePage?ArtisteId=" + id; break;
                default: return;
            }
            // If the shell is already shown, navigation starts now. Otherwise OpenLinkRoute runs
            // again from OnPropertyChanged when MainPage changes.
            ForceLoadingEntities = true;
            OpenLinkRoute();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(MainPage))
                OpenLinkRoute();
        }

        async void OpenLinkRoute()
        {
            // Does nothing without a pending route, or while the main page is not a Shell, for
            // example the login NavigationPage.
            if (_linkRoute == null || !(MainPage is Shell shell))
                return;
            // The route is cleared before the await, so a second trigger during navigation cannot
            // open it twice.
            var route = _linkRoute;
            _linkRoute = null;
            await shell.GoToAsync(route);
        }
    }
}
