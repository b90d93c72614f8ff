/*
 * Tests the app's start-up paths and the Android platform's download of a piste's files. Each test
 * starts the app through a harness and checks the visible page, the offline flag and the stored
 * token, or calls the platform's download directly against files served by LocalFiles. xUnit
 * builds a new instance for every test, so each gets its own harness, and Dispose clears the
 * network variable and disposes the harness after each one.
 */
using System;
using System.IO;
using IxtaRo.Services;
using Musik.Droid;
using Musik.Models;
using Musik.Views;
using Stubs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Musik.Tests
{
    public class StartTests : IDisposable
    {
        /// <summary>
        /// Created per test instance, so no test sees another's harness state.
        /// </summary>
        readonly AppHarness h = new AppHarness();

        public void Dispose()
        {
            // Cleared so the "None" network setting from the offline test does not carry into
            // tests that expect a connection.
            Environment.SetEnvironmentVariable("MUSIK_STUBS_NETWORK", null);
            h.Dispose();
        }

        [Fact]
        public void WithoutTokenTheLoginPageShows()
        {
            // Set before Start so start-up runs without network; the test then expects the login
            // page inside a NavigationPage and the offline flag set.
            Environment.SetEnvironmentVariable("MUSIK_STUBS_NETWORK", "None");
            var app = h.Start();

            Assert.IsType<NavigationPage>(app.MainPage);
            Assert.IsType<LoginPageMusik>(Phone.VisiblePage);
            Assert.True(App.OutOfConnexion);
            // The cast returns the same object when the platform chosen at start-up is the Android
            // one.
            Assert.Same(App.TelrovoPlateform, App.TelrovoPlateform as AndroidTelrovoPlateform);
        }

        [Fact]
        public void AStoredTokenOpensTheShellAndRefreshesIt()
        {
            AppHarness.SignUp("ana@example.com");
            AppHarness.StoreToken("ana@example.com");
            // Read before start-up so the token afterwards can be compared with it.
            var stored = Preferences.Get("Token", "");

            var app = h.Start();

            Assert.IsType<AppShell>(app.MainPage);
            AppHarness.WaitForPage<MusiquesPage>();
            Assert.Equal("ana@example.com", TelrovoDataStore.CurrentUser.Email);
            Assert.False(App.OutOfConnexion);
            // A different token shows start-up refreshed the stored one instead of reusing it.
            Assert.NotEqual(stored, Preferences.Get("Token", ""));
        }

        [Fact]
        public void AnUnknownTokenShowsTheLoginPage()
        {
            AppHarness.SignUp("ana@example.com");
            AppHarness.StoreToken("ana@example.com");
            // Another phone's data: the stored token names no account there.
            File.Delete(Path.Combine(Stubs.StubSettings.DataFolder, "firebase-auth-accounts.json"));

            h.Start();

            Assert.IsType<LoginPageMusik>(Phone.VisiblePage);
        }

        [Fact]
        public void ASharedLinkOpensItsPageAfterTheCatalogueLoads()
        {
            AppHarness.SignUp("ana@example.com");
            AppHarness.StoreToken("ana@example.com");
            var piste = new Piste { Name = "Mwana", SongUrl = "http://127.0.0.1/mwana.mp3" };
            // Each Wait makes the write finish before Start, so the catalogue the app loads
            // already holds the piste, titre and artiste.
            piste.Add(h.Store).Wait();
            var titre = new Titre { Name = "Mwana", IsEnabled = true, GenreName = "Rumba" };
            titre.Add(piste);
            h.Store.AddAsync(titre).Wait();
            var artiste = new Artiste { Name = "Koffi" };
            h.Store.AddAsync(artiste).Wait();

            var app = h.Start();
            // The link carries the titre's Id; its page is expected only after the catalogue has
            // loaded, when ForceLoadingEntities is false again.
            app.SendOnAppLinkRequestReceived(new Uri("https://musik.telrovo.example/titre/" + titre.Id + ".link"));

            var page = AppHarness.WaitForPage<TitrePage>();
            // Polled rather than asserted at once, since the view model may set its name after the
            // page appears.
            AppHarness.WaitFor(() => ((ViewModels.TitreViewModel)page.BindingContext).Name == "Mwana", "the titre's name");
            Assert.False(App.ForceLoadingEntities);

            // A second link while the app is running shows links are handled after the first load
            // too.
            app.SendOnAppLinkRequestReceived(new Uri("https://musik.telrovo.example/artiste/" + artiste.Id + ".link"));
            var artistePage = AppHarness.WaitForPage<ArtistePage>();
            AppHarness.WaitFor(() => ((ViewModels.ArtisteViewModel)artistePage.BindingContext).Name == "Koffi", "the artiste's name");
        }

        [Fact]
        public void APisteDownloadWritesTheSongAndCoverOnThePhone()
        {
            using var files = new LocalFiles();
            var piste = new Piste
            {
                SongUrl = files.Serve("song.mp3", new byte[] { 1, 2, 3 }),
                ImageUrl = files.Serve("cover.jpg", new byte[] { 4, 5 }),
            };
            var download = new Download();

            // The download is passed by ref and gets its song and cover paths filled in; both
            // files are expected under home/Music/Brisano in the harness folder.
            Assert.True(new AndroidTelrovoPlateform().WriteBytesInLocalMusikFolder(ref download, piste));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(download.SongUrl));
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(download.ImageUrl));
            Assert.StartsWith(Path.Combine(h.Folder, "home", "Music", "Brisano"), download.SongUrl);

            // Nothing is served at this address, so the fetch fails, the method returns false and
            // SongUrl stays null.
            var missing = new Piste { SongUrl = files.BaseAddress + "absent.mp3" };
            var failed = new Download();
            Assert.False(new AndroidTelrovoPlateform().WriteBytesInLocalMusikFolder(ref failed, missing));
            Assert.Null(failed.SongUrl);
        }

        [Fact]
        public void ACoverThatCannotBeWrittenFailsTheDownload()
        {
            using var files = new LocalFiles();
            var piste = new Piste { SongUrl = files.Serve("song.mp3", new byte[] { 1 }), ImageUrl = files.Serve("cover.jpg", new byte[] { 2 }) };
            // A folder holding a file stands where the cover goes, so the phone cannot write it.
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Brisano", piste.Id + ".jpg", "x"));
            var download = new Download();

            // The song downloads but the cover cannot be written, so the whole download reports
            // false and ImageUrl stays null.
            Assert.False(new AndroidTelrovoPlateform().WriteBytesInLocalMusikFolder(ref download, piste));
            Assert.Null(download.ImageUrl);
        }
    }
}
