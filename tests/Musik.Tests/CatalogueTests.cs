/*
 * Drives the app through AppHarness to check the catalogue screens. Each UI test seeds the store,
 * starts the app and moves with Shell routes or app links. It then runs view-model commands or
 * taps cards, and asserts on the bound collections, the stored Coeur likes, the CrossMediaManager
 * queue and the Android share intents. The last tests skip the pages: LoadedStore seeds through
 * h.Store and reads everything back through a new MockDataStore, which sees the same stored data.
 * Seed must run before h.Start, and StartOnMusiques returns only once both Musiques rows are
 * filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxtaRo.Models;
using IxtaRo.Services;
using MediaManager;
using Musik.Helpers;
using Musik.Models;
using Musik.Services;
using Musik.ViewModels;
using Musik.Views;
using Stubs;
using Xamarin.Forms;
using Xunit;

namespace Musik.Tests
{
    /// <summary>Jobs 5-8 and 10-12 (Musiques, titre, playlist, artiste, radios, favoris, recherche) and the store's rules.</summary>
    public class CatalogueTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own harness,
        /// which Dispose releases.
        /// </summary>
        readonly AppHarness h = new AppHarness();
        TelrovoUser user;
        /// <summary>
        /// Seed fills these, and the assertions compare them by reference or by Id; tests that
        /// never call Seed leave them null.
        /// </summary>
        Artiste koffi, fally;
        Piste p1, p2, p3;
        Titre mwana, bolingo;
        WebRadio radio;

        public void Dispose() => h.Dispose();

        /// <summary>
        /// Builds a contribution of the given type bound to the artiste through Set, the form
        /// Titre.Add takes for Principal and Featuring credits.
        /// </summary>
        internal static Contribution Contrib(Artiste a, string type)
        {
            var c = new Contribution { TypeContribution = type };
            c.Set(a);
            return c;
        }

        /// <summary>
        /// Stored before the start: Mwana (1 piste, Koffi featuring Fally, not worldwide), Bolingo (2 pistes,
        /// Koffi, worldwide), Inédit (Koffi's newest, not yet released), genres Rumba (HasTitres) and
        /// Ndombolo, a radio, the ranking Bolingo then Mwana, and a signed-in Ana.
        /// </summary>
        void Seed()
        {
            var ds = h.Store;
            user = AppHarness.SignUp("ana@example.com");
            AppHarness.StoreToken("ana@example.com");
            koffi = new Artiste { Name = "Koffi" };
            fally = new Artiste { Name = "Fally" };
            ds.AddAsync(koffi).Wait();
            ds.AddAsync(fally).Wait();
            // p3 has no ImageUrl, so Bolingo's cover can only come from p2, the first piste it is
            // given.
            p1 = new Piste { Name = "Mwana", SongUrl = "http://127.0.0.1:9/mwana.mp3", ImageUrl = "http://127.0.0.1:9/mwana.jpg" };
            p2 = new Piste { Name = "Bolingo 1", SongUrl = "http://127.0.0.1:9/b1.mp3", ImageUrl = "http://127.0.0.1:9/b.jpg" };
            p3 = new Piste { Name = "Bolingo 2", SongUrl = "http://127.0.0.1:9/b2.mp3" };
            // Each piste is stored before a titre refers to it, so LoadEntites can resolve every
            // id in a titre's PistesId.
            foreach (var p in new[] { p1, p2, p3 })
                p.Add(ds).Wait();
            mwana = new Titre { Name = "Mwana", IsEnabled = true, GenreName = "Rumba", Owner = "Koffi", MaisonDeDisque = "Label",
                DateOfRelease = new DateTime(2020, 5, 1) };
            mwana.Add(p1);
            mwana.Add(Contrib(koffi, Contribution.Principal));
            mwana.Add(Contrib(fally, Contribution.Featuring));
            bolingo = new Titre { Name = "Bolingo", IsEnabled = true, GenreName = "Rumba", OnWorldPlaform = true,
                DateOfRelease = new DateTime(2021, 5, 1) };
            bolingo.Add(p2);
            bolingo.Add(p3);
            bolingo.Add(Contrib(koffi, Contribution.Principal));
            ds.AddAsync(mwana).Wait();
            ds.AddAsync(bolingo).Wait();
            // Inédit is stored without IsEnabled and dated 2030. The tests expect it in no
            // Musiques row, no artiste list and no same-artiste list, which is why those counts
            // stay at two titres.
            var p4 = new Piste { Name = "Inédit", SongUrl = "http://127.0.0.1:9/inedit.mp3" };
            p4.Add(ds).Wait();
            var inedit = new Titre { Name = "Inédit", GenreName = "Rumba", DateOfRelease = new DateTime(2030, 1, 1) };
            inedit.Add(p4);
            inedit.Add(Contrib(koffi, Contribution.Principal));
            ds.AddAsync(inedit).Wait();
            // Only Rumba has HasTitres; GetGenreCollection is expected to return null, not an
            // empty list, for Ndombolo.
            ds.AddAsync(new Genre { Name = "Rumba", HasTitres = true }).Wait();
            ds.AddAsync(new Genre { Name = "Ndombolo" }).Wait();
            ds.AddAsync(radio = new WebRadio { Name = "Top Congo", FluxUrl = "http://127.0.0.1:9/topcongo" }).Wait();
            // Rang 1 goes to Bolingo and Rang 2 to Mwana, so PlusEcouteesList reads Bolingo then
            // Mwana although Mwana's entry is stored first.
            ds.AddAsync(new TitrePlusEcoute { Rang = 2, TitreId = mwana.Id }).Wait();
            ds.AddAsync(new TitrePlusEcoute { Rang = 1, TitreId = bolingo.Id }).Wait();
        }

        /// <summary>Seeds, starts the app and waits until the Musiques page has its rows.</summary>
        MusiquesViewModel StartOnMusiques()
        {
            Seed();
            h.Start();
            var vm = (MusiquesViewModel)AppHarness.WaitForPage<MusiquesPage>().BindingContext;
            // Three titres are stored, but each row is expected to hold two, since Inédit is not
            // shown. Waiting on both counts keeps the tests from reading half-filled rows.
            AppHarness.WaitFor(() => vm.TitresRecents.Count == 2 && vm.PlusEcouteesList.Count == 2, "the Musiques rows");
            return vm;
        }

        /// <summary>
        /// Waits for the navigation task, then for the page of type T to become visible. An
        /// absolute route such as //FavorisPage switches tab, while a relative one such as
        /// TitrePage?TitreId= pushes a page.
        /// </summary>
        static T Open<T>(string route) where T : Page
        {
            Shell.Current.GoToAsync(route).Wait();
            return AppHarness.WaitForPage<T>();
        }

        /// <summary>
        /// Yields the element itself and then, depth first, every logical descendant, so a card is
        /// found however deeply the templates nest it.
        /// </summary>
        static IEnumerable<Element> All(Element e) =>
            new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(All));

        /// <summary>The user taps the card of item in the row that shows items.</summary>
        static void TapCard(Page page, System.Collections.IEnumerable items, TelrovoItem item)
        {
            // The row is matched by reference to the collection instance the view model exposes,
            // so passing a copy or a fresh Select makes First throw.
            var row = All(page).OfType<CollectionView>().First(c => c.ItemsSource == items);
            // Among the row's realised children, the card is the one whose BindingContext is the
            // item itself.
            var card = ((IElementController)row).LogicalChildren.OfType<View>().First(c => c.BindingContext == item);
            // Takes the first view in the card that has a gesture recognizer, and casts its first
            // recognizer to TapGestureRecognizer. SendTapped then runs the handlers a user's tap
            // would.
            var image = All(card).OfType<View>().First(v => v.GestureRecognizers.Count > 0);
            ((TapGestureRecognizer)image.GestureRecognizers[0]).SendTapped(image);
        }

        static string Shared(int index)
        {
            // index counts started intents from zero, so Shared(0) waits for the first share.
            AppHarness.WaitFor(() => Phone.StartedIntents.Count > index, "the share sheet");
            // The started intent is the chooser; its ExtraIntent parcel holds the wrapped send
            // intent, whose ExtraText is the shared message.
            var target = (Android.Content.Intent)Phone.StartedIntents[index].GetParcelableExtra(Android.Content.Intent.ExtraIntent);
            return target.GetStringExtra(Android.Content.Intent.ExtraText);
        }

        /// <summary>
        /// Reads every stored Coeur, whatever its user, straight from the store rather than through
        /// the view models.
        /// </summary>
        List<Coeur> StoredCoeurs() => h.Store.GetItemsAsync(false, typeof(Coeur)).Result.Cast<Coeur>().ToList();

        [Fact]
        public void MusiquesShowsTheRowsAndACardOpensItsPage()
        {
            var vm = StartOnMusiques();
            // The Musiques page is kept before any tap, because each TapCard below pushes a new
            // page while the cards are still looked up on this one.
            var page = Phone.VisiblePage;

            // The ranking orders PlusEcouteesList, while TitresRecents goes newest release first:
            // Bolingo, released in 2021, ahead of Mwana, released in 2020.
            Assert.Equal(new[] { "Bolingo", "Mwana" }, vm.PlusEcouteesList.Select(t => t.Name));
            Assert.Equal(new[] { "Bolingo", "Mwana" }, vm.TitresRecents.Select(t => t.Name));
            Assert.Equal(new[] { "Mwana" }, vm.TelrovoMusikOriginals.Select(t => t.Name));
            // The artistes and the genre row are compared after sorting, because the test does not
            // fix their order.
            Assert.Equal(new[] { "Fally", "Koffi" }, vm.ArtistesList.Select(a => a.Name).OrderBy(n => n));
            Assert.Equal(new[] { "Bolingo", "Mwana" }, vm.GetGenreCollection("Rumba").Select(t => t.Name).OrderBy(n => n));
            Assert.Null(vm.GetGenreCollection("Ndombolo"));

            // The page a card opens is checked row by row: a TitresRecents card gives TitrePage, a
            // genre card gives PlaylistPage and an artiste card gives ArtistePage.
            TapCard(page, vm.TitresRecents, vm.TitresRecents.First(t => t.Name == "Mwana"));
            Assert.Equal(mwana.Id, ((TitreViewModel)AppHarness.WaitForPage<TitrePage>().BindingContext).TitreId);
            TapCard(page, vm.GetGenreCollection("Rumba"), vm.GetGenreCollection("Rumba").First(t => t.Name == "Bolingo"));
            Assert.Equal(bolingo.Id, ((PlaylistViewModel)AppHarness.WaitForPage<PlaylistPage>().BindingContext).TitreId);
            TapCard(page, vm.ArtistesList, vm.ArtistesList.First(a => a.Name == "Fally"));
            Assert.Equal("Fally", ((ArtisteViewModel)AppHarness.WaitForPage<ArtistePage>().BindingContext).Name);
        }

        [Fact]
        public void ATitreShowsItsFieldsAndItsLikeAndShareWork()
        {
            StartOnMusiques();
            var vm = (TitreViewModel)Open<TitrePage>("TitrePage?TitreId=" + mwana.Id).BindingContext;
            AppHarness.WaitFor(() => vm.Name == "Mwana", "the titre");

            // The principal comes first, then each other contributor after the word of its
            // TypeContribution. One piste gives Single, and Owner with MaisonDeDisque gives the ℗©
            // line.
            Assert.Equal("Koffi Featuring Fally", vm.ArtistesNames);
            Assert.Equal("Single / Rumba", vm.FormatDuDisque);
            Assert.Equal(mwana.DateOfRelease.ToShortDateString(), vm.DateOfRelease);
            Assert.Equal("℗© Koffi / Label", vm.Copyrights);
            // Bolingo is the only other titre of the principal artiste listed; Inédit is left out.
            Assert.Equal(new[] { "Bolingo" }, vm.DuMemeArtiste.Select(t => t.Name));
            Assert.Equal("like.png", vm.Coeur);

            // Liking stores a Coeur keyed by the titre's Id, the type name Titre and the signed-in
            // user's Id. It also swaps the icon to unlike.png and puts the titre in Favoris.
            vm.DonneUnCoeurCommand.Execute(null);
            AppHarness.WaitFor(() => vm.IsCoeur, "the like");
            Assert.Equal("unlike.png", vm.Coeur);
            Assert.Contains(StoredCoeurs(), c => c.ObjectId == mwana.Id && c.Type == "Titre" && c.UserId == user.Id);
            var favoris = (FavorisViewModel)Open<FavorisPage>("//FavorisPage").BindingContext;
            Assert.Equal(new[] { "Mwana" }, favoris.TitresList.Select(t => t.Name));
            Shell.Current.GoToAsync("//MusiquesPage").Wait();

            // The reopened page's view model has to find the like again from what the store holds
            // before it can be taken back.
            vm = (TitreViewModel)Open<TitrePage>("TitrePage?TitreId=" + mwana.Id).BindingContext;
            AppHarness.WaitFor(() => vm.IsCoeur, "the like kept");
            vm.DonneUnCoeurCommand.Execute(null);
            AppHarness.WaitFor(() => !vm.IsCoeur, "the unlike");
            Assert.DoesNotContain(StoredCoeurs(), c => c.ObjectId == mwana.Id);

            // The share text names the titre between << and >>, followed by its artistes, and ends
            // with the titre link built from its Id.
            vm.PartageCommand.Execute(null);
            var text = Shared(0);
            Assert.Contains("<<Mwana>> de Koffi Featuring Fally", text);
            Assert.EndsWith("/titre/" + mwana.Id + ".link", text);
        }

        [Fact]
        public void APlaylistListsItsPistesThatPlayLikeAndShare()
        {
            StartOnMusiques();
            var vm = (PlaylistViewModel)Open<PlaylistPage>("PlaylistPage?TitreId=" + bolingo.Id).BindingContext;
            // Two pistes make the titre a Maxi-Single, and every piste starts unliked.
            AppHarness.WaitFor(() => vm.Pistes.Count == 2, "the pistes");
            Assert.Equal(new[] { "Bolingo 1", "Bolingo 2" }, vm.Pistes.Select(p => p.Name));
            Assert.All(vm.Pistes, p => Assert.Equal("like.png", p.Coeur));
            Assert.Equal("Maxi-Single / Rumba", vm.FormatDuDisque);

            var second = vm.Pistes[1];
            // A piste like is stored with Type Piste and the piste's own Id, p3; FavorisPistes
            // then holds only that piste.
            vm.DonneUnCoeurCommandAlapiste.Execute(second);
            AppHarness.WaitFor(() => second.IsCoeur, "the piste's like");
            Assert.Contains(StoredCoeurs(), c => c.ObjectId == p3.Id && c.Type == "Piste");
            Assert.Equal(new[] { "Bolingo 2" }, h.Store.FavorisPistes.Values.Select(p => p.Name));

            // Playing the second piste queues both pistes of the titre and makes p3 current, so
            // Queue.Count is 2 although one piste was chosen.
            vm.PlayPisteCmd.Execute(second);
            AppHarness.WaitFor(() => CrossMediaManager.Current.Queue.Current?.MediaUri == p3.SongUrl, "the piste playing");
            Assert.Equal(2, CrossMediaManager.Current.Queue.Count);

            // The titre's own like is kept apart from its pistes' likes and is stored with Type
            // Titre.
            vm.DonneUnCoeurCommand.Execute(null);
            AppHarness.WaitFor(() => vm.IsCoeur, "the titre's like");
            Assert.Contains(StoredCoeurs(), c => c.ObjectId == bolingo.Id && c.Type == "Titre");

            vm.PartageCommand.Execute(null);
            // A playlist shares a playlist link, not a titre link.
            Assert.EndsWith("/playlist/" + bolingo.Id + ".link", Shared(0));
        }

        [Fact]
        public void AnArtisteShowsItsTitresAndFansAndOpensATitre()
        {
            StartOnMusiques();
            var vm = (ArtisteViewModel)Open<ArtistePage>("ArtistePage?ArtisteId=" + koffi.Id).BindingContext;
            AppHarness.WaitFor(() => vm.Name == "Koffi", "the artiste");
            Assert.Equal(new[] { "Bolingo", "Mwana" }, vm.Titres.Select(t => t.Name).OrderBy(n => n));
            // FansCount is a string that counts every user's Coeur on the artiste; there is none
            // yet.
            Assert.Equal("0", vm.FansCount);

            // Liking raises the count to 1 and swaps the icon; liking again takes the like back,
            // and the count returns to 0.
            vm.DonneUnCoeurCommand.Execute(null);
            AppHarness.WaitFor(() => vm.FansCount == "1", "one fan");
            Assert.Equal("unlike.png", vm.Coeur);
            vm.DonneUnCoeurCommand.Execute(null);
            AppHarness.WaitFor(() => vm.FansCount == "0", "no fan");

            // 2 titre(s) counts the listed titres, Bolingo and Mwana.
            vm.PartageCommand.Execute(null);
            var text = Shared(0);
            Assert.Contains("Koffi", text);
            Assert.Contains("2 titre(s)", text);
            Assert.Contains("/artiste/" + koffi.Id + ".link", text);

            // PausePlay queues the pistes of all the artiste's titres: b1 and b2 from Bolingo and
            // mwana from Mwana. The three file names are compared after sorting.
            vm.PausePlayCommand.Execute(null);
            AppHarness.WaitFor(() => PlayerState.State == PlayerState.Machine.Playing, "the artiste's titres playing");
            Assert.Equal(new[] { "b1.mp3", "b2.mp3", "mwana.mp3" }, CrossMediaManager.Current.Queue.Select(m => m.FileName).OrderBy(n => n));

            // PlayCommand takes a titre and opens its PlaylistPage.
            vm.PlayCommand.Execute(vm.Titres.First(t => t.Name == "Bolingo"));
            Assert.Equal(bolingo.Id, ((PlaylistViewModel)AppHarness.WaitForPage<PlaylistPage>().BindingContext).TitreId);
        }

        [Fact]
        public void MusiquesSkipsTheUnreleasedTitreAndPutsANewReleaseFirst()
        {
            var vm = StartOnMusiques();
            // As SortiePage saves a release: kept in the catalogue, Musiques refreshed on its next appearance.
            h.Store.AddAsync(new Titre { Name = "Sorozo", IsEnabled = true, GenreName = "Rumba", DateOfRelease = new DateTime(2022, 1, 1) }).Wait();
            App.RefreshMusiquesPage = true;
            // Going to the Radio tab and back makes Musiques appear again. The same vm instance
            // then holds Sorozo, dated 2022, ahead of Bolingo and Mwana, while Inédit, dated 2030,
            // stays out.
            Open<RadioPage>("//RadioPage");
            Open<MusiquesPage>("//MusiquesPage");
            Assert.Equal(new[] { "Sorozo", "Bolingo", "Mwana" }, vm.TitresRecents.Select(t => t.Name));
        }

        [Fact]
        public void AfterAReloadAnArtisteAndATitreKeepOnlyTheLinksReadAgain()
        {
            StartOnMusiques();
            // Waits until the app's load has linked both titres to the artiste, so the edits below
            // are made on the loaded catalogue.
            AppHarness.WaitFor(() => h.Store.Artistes.TryGetValue(koffi.Id, out var k) && k.GetTitres().Count == 2, "the catalogue");
            var b = h.Store.Titres[bolingo.Id];
            // Bolingo is disabled and Mwana loses its piste ids; both changes are written through
            // UpdateAsync so that the reload reads them.
            b.IsEnabled = false;
            h.Store.UpdateAsync(b).Wait();
            var m = h.Store.Titres[mwana.Id];
            m.PistesId.Clear();
            h.Store.UpdateAsync(m).Wait();
            // The artiste's link reloads the catalogue before the page shows it.
            Application.Current.SendOnAppLinkRequestReceived(new Uri("https://musik.telrovo.example/artiste/" + koffi.Id + ".link"));
            var vm = (ArtisteViewModel)AppHarness.WaitForPage<ArtistePage>().BindingContext;
            AppHarness.WaitFor(() => vm.Name == "Koffi", "the artiste, after the catalogue's reload");
            // Only Mwana remains among the artiste's titres once Bolingo is disabled. The Mwana
            // object taken before the reload now has no pistes.
            Assert.Equal(new[] { "Mwana" }, vm.Titres.Select(t => t.Name));
            Assert.Empty(m.GetPistes());
        }

        [Fact]
        public void ASameArtisteCardOpensItsTitre()
        {
            StartOnMusiques();
            var page = Open<TitrePage>("TitrePage?TitreId=" + mwana.Id);
            var vm = (TitreViewModel)page.BindingContext;
            AppHarness.WaitFor(() => vm.DuMemeArtiste?.Count == 1, "the same artiste's titres");
            // The card of Bolingo, the artiste's only other listed titre, is tapped.
            TapCard(page, vm.DuMemeArtiste, vm.DuMemeArtiste[0]);
            // The pushed page must differ from page by reference. Its view model is a
            // TitreViewModel carrying Bolingo's Id, so a same-artiste card opens TitrePage even
            // for a two-piste titre.
            AppHarness.WaitFor(() => Phone.VisiblePage != page, "the card's page");
            Assert.Equal(bolingo.Id, ((TitreViewModel)Phone.VisiblePage.BindingContext).TitreId);
        }

        [Fact]
        public void AnUnknownTitreOrArtisteWithALapsedPlanStillOpensThePlanPage()
        {
            Seed();
            // The plan ran from eight days ago to yesterday, so it has lapsed by the time the app
            // starts.
            h.Store.AddAsync(new StreamingForfait { UserId = user.Id, Start = DateTime.Now.AddDays(-8), End = DateTime.Now.AddDays(-1) }).Wait();
            h.Start();
            AppHarness.WaitForPage<MusiquesPage>();
            // The lapsed plan must be loaded into myStreamingForfait before the pages are opened.
            AppHarness.WaitFor(() => h.Store.myStreamingForfait != null, "the lapsed plan");
            // Each route carries an Id that no stored item has.
            foreach (var route in new[] { "TitrePage?TitreId=inconnu", "PlaylistPage?TitreId=inconnu", "ArtistePage?ArtisteId=inconnu" })
            {
                Shell.Current.GoToAsync(route).Wait();
                // Each pushed page is recognised by its type name, which equals the part of the
                // route before the question mark.
                AppHarness.WaitFor(() => Phone.VisiblePage.GetType().Name == route.Split('?')[0], route);
                var vm = (MusikBaseViewModel)Phone.VisiblePage.BindingContext;
                // Even with no item found, the page shows the plan view, and the view's command
                // opens the plan page modally.
                Assert.True(vm.ShowForfaitView);
                vm.ActiverForfaitStreamingCommand.Execute(null);
                AppHarness.WaitForPage<ActiverForfaitStreamingPage>();
                // The modal is popped and the page left, so the next route starts again from
                // Musiques.
                Application.Current.MainPage.Navigation.PopModalAsync().Wait();
                Shell.Current.GoToAsync("..").Wait();
            }
        }

        [Fact]
        public void ALinkThenBackToMusiquesShowsEachTitreOnce()
        {
            var vm = StartOnMusiques();
            // Opening a titre link reloads the catalogue; the rows and the artiste's titre list
            // are then checked for duplicates.
            Application.Current.SendOnAppLinkRequestReceived(new Uri("https://musik.telrovo.example/titre/" + mwana.Id + ".link"));
            var titre = (TitreViewModel)AppHarness.WaitForPage<TitrePage>().BindingContext;
            AppHarness.WaitFor(() => titre.Name == "Mwana", "the titre, after the catalogue's reload");
            Open<MusiquesPage>("//MusiquesPage");
            // Counts and orders match the first load exactly, so the reload must replace the rows'
            // content rather than add to it.
            Assert.Equal(new[] { "Bolingo", "Mwana" }, vm.TitresRecents.Select(t => t.Name));
            Assert.Equal(new[] { "Bolingo", "Mwana" }, vm.PlusEcouteesList.Select(t => t.Name));
            Assert.Equal(new[] { "Mwana" }, vm.TelrovoMusikOriginals.Select(t => t.Name));
            Assert.Equal(2, vm.ArtistesList.Count);
            Assert.Equal(2, vm.GetGenreCollection("Rumba").Count);
            Assert.Equal(2, vm.ArtistesList.Single(a => a.Name == "Koffi").GetTitres().Count);
        }

        [Fact]
        public void ARadioTappedPlaysItsStream()
        {
            StartOnMusiques();
            var vm = (RadioViewModel)Open<RadioPage>("//RadioPage").BindingContext;
            // Assert.Single both checks that exactly one radio is listed and returns it.
            var topCongo = Assert.Single(vm.WebRadios);

            vm.PlayCommand.Execute(topCongo);

            // The radio's FluxUrl becomes the queue's current MediaUri.
            AppHarness.WaitFor(() => CrossMediaManager.Current.Queue.Current?.MediaUri == radio.FluxUrl, "the radio's stream");
        }

        [Fact]
        public void FavorisListsLikesAndDownloadsUnlikesAndPlaysTheLocalFile()
        {
            Seed();
            var ds = h.Store;
            // The likes and downloads are stored before the app starts, so Favoris has to get them
            // from the start-up load.
            ds.AddAsync(new Coeur { UserId = user.Id, Type = "Artiste", ObjectId = fally.Id }).Wait();
            ds.AddAsync(new Coeur { UserId = user.Id, Type = "Piste", ObjectId = p1.Id }).Wait();
            // The download paths lie under the harness folder. No file is written there, since
            // only the queued MediaUri is checked.
            var local = System.IO.Path.Combine(h.Folder, "home", "Music", "b1.mp3");
            ds.AddAsync(new Download { UserId = user.Id, TitreId = bolingo.Id, PisteId = p2.Id, Name = "Bolingo 1", SongUrl = local, IsComplete = true }).Wait();
            ds.AddAsync(new Download { UserId = user.Id, TitreId = bolingo.Id, PisteId = p3.Id, Name = "Bolingo 2", SongUrl = local + "2", IsComplete = true }).Wait();
            h.Start();
            AppHarness.WaitForPage<MusiquesPage>();
            // One artiste in FavorisArtistes shows that the user's likes have been loaded.
            AppHarness.WaitFor(() => h.Store.FavorisArtistes.Count == 1, "the catalogue");

            var vm = (FavorisViewModel)Open<FavorisPage>("//FavorisPage").BindingContext;
            Assert.Equal(new[] { "Fally" }, vm.ArtistesList.Select(a => a.Name));
            Assert.Equal(new[] { "Mwana" }, vm.PistesList.Select(p => p.Name));
            Assert.Equal(new[] { local, local + "2" }, vm.DownloadsList.Select(d => d.SongUrl).OrderBy(u => u));
            // No titre was liked, so TitresList is empty even though two downloads belong to
            // Bolingo.
            Assert.Empty(vm.TitresList);

            // Taking back the like removes both the row from ArtistesList and the stored Coeur.
            vm.ReprendreUnCoeurAlartisteCommand.Execute(vm.ArtistesList[0]);
            AppHarness.WaitFor(() => vm.ArtistesList.Count == 0, "the row removed");
            Assert.DoesNotContain(StoredCoeurs(), c => c.ObjectId == fally.Id);

            // The second piste's download, then the first's of the same titre: each plays its own file.
            vm.PlayDownloadCommand.Execute(vm.DownloadsList.Single(d => d.Name == "Bolingo 2"));
            // Both downloads share one TitreId, so the file played has to come from the chosen
            // download's own SongUrl: local plus 2 first, then local.
            AppHarness.WaitFor(() => CrossMediaManager.Current.Queue.Current?.MediaUri == local + "2", "the second file playing");
            vm.PlayDownloadCommand.Execute(vm.DownloadsList.Single(d => d.Name == "Bolingo 1"));
            AppHarness.WaitFor(() => CrossMediaManager.Current.Queue.Current?.MediaUri == local, "the first file playing");
        }

        [Fact]
        public void RechercherFindsByNameKeepsResultsOnEmptyTextAndOpensTheItem()
        {
            StartOnMusiques();
            var vm = (RechercherViewModel)Open<RechercherPage>("//ChercherPage").BindingContext;

            // Matching ignores case: KOF finds the artiste, and one result gives ResultatsHeight
            // 102.
            vm.SearchText = "KOF";
            vm.SearchCommand.Execute(vm.SearchText);
            Assert.Equal(new[] { "Koffi" }, vm.Resultats.Select(r => r.Name));
            Assert.Equal(102, vm.ResultatsHeight);
            // An empty search leaves the last results in place.
            vm.SearchText = "";
            vm.SearchCommand.Execute(vm.SearchText);
            Assert.Equal(new[] { "Koffi" }, vm.Resultats.Select(r => r.Name));

            // An artiste result opens ArtistePage with its Id; going back with .. returns to the
            // search.
            vm.SelectedCommand.Execute(vm.Resultats.First());
            Assert.Equal(koffi.Id, ((ArtisteViewModel)AppHarness.WaitForPage<ArtistePage>().BindingContext).ArtisteId);
            Shell.Current.GoToAsync("..").Wait();
            // bo matches the titre Bolingo but none of its pistes, which Assert.Single confirms; a
            // titre result opens PlaylistPage.
            vm.SearchCommand.Execute("bo");
            vm.SelectedCommand.Execute(Assert.Single(vm.Resultats));
            Assert.Equal(bolingo.Id, ((PlaylistViewModel)AppHarness.WaitForPage<PlaylistPage>().BindingContext).TitreId);
        }

        // The store's rules, without the app's pages.

        MockDataStore LoadedStore()
        {
            Seed();
            var ds = h.Store;
            // No app runs here, so CurrentUser is set by hand; the likes LoadEntites keeps are
            // this user's.
            TelrovoDataStore.CurrentUser = ds.GetUserAsync("ana@example.com").Result;
            // Sans pistes names fally through ArtistesId and lists a piste id that no stored piste
            // has.
            ds.AddAsync(new Titre { Name = "Sans pistes", IsEnabled = true, ArtistesId = new List<string> { fally.Id }, PistesId = new List<string> { "inconnue" } }).Wait();
            ds.AddAsync(new Coeur { UserId = user.Id, Type = "Titre", ObjectId = bolingo.Id }).Wait();
            // Another user's like and download must not reach this user's favourites or downloads.
            ds.AddAsync(new Coeur { UserId = "autre", Type = "Titre", ObjectId = mwana.Id }).Wait();
            ds.AddAsync(new Download { UserId = "autre", TitreId = mwana.Id }).Wait();
            // A new store rebuilds everything through LoadEntites, which must return true, so the
            // assertions see only what it reads back from storage.
            var fresh = new MockDataStore();
            Assert.True(fresh.LoadEntites(null).Result);
            return fresh;
        }

        [Fact]
        public void LoadEntitesLinksPistesArtistesAndTheUsersLikes()
        {
            var ds = LoadedStore();
            var b = ds.Titres[bolingo.Id];

            // Pistes come back in PistesId order, and the unknown id is dropped rather than left
            // as an entry.
            Assert.Equal(new[] { p2.Id, p3.Id }, b.GetPistes().Select(p => p.Id));
            Assert.Empty(ds.Titres.Values.Single(t => t.Name == "Sans pistes").GetPistes());
            // Artistes gain titres both from contributions and from ArtistesId. koffi has Bolingo
            // and Mwana, with Inédit not among them; fally has Mwana as featuring and Sans pistes.
            Assert.Equal(new[] { "Bolingo", "Mwana" }, ds.Artistes[koffi.Id].GetTitres().Select(t => t.Name).OrderBy(n => n));
            Assert.Equal(new[] { "Mwana", "Sans pistes" }, ds.Artistes[fally.Id].GetTitres().Select(t => t.Name).OrderBy(n => n));
            // GetCoeur reflects only the current user's like, so Mwana, liked by another user,
            // stays false.
            Assert.True(b.GetCoeur());
            Assert.False(ds.Titres[mwana.Id].GetCoeur());
            Assert.Equal(new[] { bolingo.Id }, ds.FavorisTitres.Keys);
            Assert.Empty(ds.Downloads);
            // Both genres load, Ndombolo included, although it has no titres.
            Assert.Equal(2, ds.Genres.Count);
        }

        [Theory]
        [InlineData("Featuring:B,Principal:A", "A Featuring B")]
        [InlineData("Principal:A,:B,vs:C", "A & B vs C")]
        [InlineData("avec:B,Principal:A,Featuring:C", "A avec B Featuring C")]
        [InlineData("", "")]
        public void BuildArtistesNamesPutsPrincipalsFirstThenTheConnectors(string contributions, string names)
        {
            // Each entry is Type:Name. An empty type joins with &, and any other non-principal
            // type becomes the joining word, in input order. Trace: avec:B,Principal:A,Featuring:C
            // gives A, then avec B, then Featuring C.
            var titre = new Titre();
            foreach (var c in contributions.Split(',', StringSplitOptions.RemoveEmptyEntries))
                titre.Add(new Contribution { TypeContribution = c.Split(':')[0], Name = c.Split(':')[1] });
            Assert.Equal(names, h.Store.BuildArtistesNames(titre));
        }

        [Fact]
        public void BuildArtistesNamesTakesTheArtistesNameAndThePistesOwnContributions()
        {
            var ds = LoadedStore();
            var m = ds.Titres[mwana.Id];
            // The name is taken from the linked Artiste object, so renaming fally after loading
            // changes the result.
            ds.Artistes[fally.Id].Name = "Fally Ipupa";

            Assert.Equal("Koffi Featuring Fally Ipupa", ds.BuildArtistesNames(ds.Pistes[p1.Id], m));
            // A piste with contributions of its own is named from them alone, DJ, and the titre's
            // contributions are not used.
            var remix = new Piste { Contributions = new List<Contribution> { new Contribution { Name = "DJ", TypeContribution = Contribution.Principal } } };
            Assert.Equal("DJ", ds.BuildArtistesNames(remix, m));
        }

        [Fact]
        public void UpdateAsyncWritesOnlyAnItemAddedBefore()
        {
            var ds = h.Store;
            var stream = new Musik.Models.Stream { Name = "court" };
            // An item that was never added is refused, and nothing is written.
            Assert.False(ds.UpdateAsync(stream).Result);
            Assert.Empty(ds.GetItemsAsync(false, typeof(Musik.Models.Stream)).Result);

            // Once the item is added, an update replaces it, leaving a single Stream named long.
            Assert.True(ds.AddAsync(stream).Result);
            stream.Name = "long";
            Assert.True(ds.UpdateAsync(stream).Result);
            Assert.Equal("long", ((Musik.Models.Stream)Assert.Single(ds.GetItemsAsync(false, typeof(Musik.Models.Stream)).Result)).Name);
        }

        [Fact]
        public void LikesNeedAUserAndTakingBackLeavesOtherUsersLikes()
        {
            var ds = LoadedStore();
            var k = ds.Artistes[koffi.Id];
            // Another user's Coeur on the artiste counts as a fan but not as this user's like.
            ds.AddAsync(new Coeur { UserId = "autre", Type = "Artiste", ObjectId = koffi.Id }).Wait();
            // A null item gives 0 fans.
            Assert.Equal("0", ds.GetFansCountAsync(null).Result);

            // Giving a like marks the artiste and puts the same instance in FavorisArtistes; fans
            // go from 1 to 2.
            Assert.True(ds.DonnerUnCoeurAsync(k).Result);
            Assert.True(k.GetCoeur());
            Assert.Same(k, ds.FavorisArtistes[koffi.Id]);
            Assert.Equal("2", ds.GetFansCountAsync(k).Result);

            // Taking the like back removes only this user's Coeur: fans fall to 1 and the other
            // user's like is kept.
            Assert.True(ds.ReprendreUnCoeurAsync(k).Result);
            Assert.False(k.GetCoeur());
            Assert.Empty(ds.FavorisArtistes);
            Assert.Equal("1", ds.GetFansCountAsync(k).Result);

            // With no signed-in user a like is refused and nothing is stored, so fans stay at 1.
            TelrovoDataStore.CurrentUser = null;
            Assert.False(ds.DonnerUnCoeurAsync(k).Result);
            Assert.Equal("1", ds.GetFansCountAsync(k).Result);
        }
    }
}
