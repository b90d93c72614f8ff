/*
 * Drives an administrator through the shell's management pages: genres, pistes with their royalty
 * shares, releases, artistes, prices, sales figures and royalties, and the weekly ranking. Each
 * test seeds rows with h.Store before Admin(), so the app loads them when it starts. Admin() then
 * registers and signs in an administrator, stores the price list and waits for the catalogue.
 * Pages are reached by shell route through Go and driven through their view models or the views
 * found by walking the logical tree. Confirmation dialogs take the answers queued in
 * Phone.Answers. Results are read back through a new MockDataStore (Table) or straight from the
 * Firebase journal (Journal).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxtaRo.Models;
using IxtaRo.Services;
using Musik.Models;
using Musik.Services;
using Musik.ViewModels;
using Musik.Views;
using Stubs;
using Xamarin.Forms;
using Xunit;
using Stream = Musik.Models.Stream;

namespace Musik.Tests
{
    /// <summary>Jobs 17-23: an administrator's libraries and administration pages.</summary>
    public class AdminTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test has its own harness.
        /// </summary>
        readonly AppHarness h = new AppHarness();

        /// <summary>
        /// The environment variable is process-wide and read at every pick, so leaving the CSV path
        /// set would make a later test's picker return that file instead of cancelling.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MUSIK_STUBS_PICK_FILE", null);
            h.Dispose();
        }

        // An administrator signed in; the app started and its catalogue loaded (the seeded Tarif marks it).
        MockDataStore Admin()
        {
            // Email, password and profil; the Administrateur profil is what makes the shell show
            // the administration items.
            AppHarness.SignUp("admin@example.com", "secret123", "Administrateur");
            AppHarness.StoreToken("admin@example.com");
            // Job21 reads 500, 1000, 1500 and 30 from these as TarifSingle, MaxiSingle,
            // TarifStreamingTrente and TarifTelrovo.
            h.Store.PutTarifs(100, 500, 1000, 2000, 3000, 100, 500, 1500, 30, 70).Wait();
            h.Start();
            AppHarness.WaitForPage<MusiquesPage>();
            // Tarifs becomes non-null once the app's catalogue load has finished, so no test reads
            // or writes while it is still running.
            AppHarness.WaitFor(() => h.Store.Tarifs != null, "the catalogue");
            return h.Store;
        }

        static T Go<T>(string route) where T : Page
        {
            // GoToAsync is waited on synchronously, then the page is awaited as the visible one,
            // since the navigation can end before the page is shown.
            Shell.Current.GoToAsync(route).Wait();
            return AppHarness.WaitForPage<T>();
        }

        static V Vm<V>(Page page) => (V)page.BindingContext;

        /// <summary>
        /// Depth-first walk of the element and all its logical descendants, itself first; used to
        /// find views such as an Entry, a SearchBar or a Button that no view model exposes.
        /// </summary>
        static IEnumerable<Element> Views(Element e) =>
            new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Views));

        /// <summary>
        /// Reads a property of the page's view model by name through reflection; a name the view
        /// model lacks gives a NullReferenceException.
        /// </summary>
        static object Prop(Page page, string name) => page.BindingContext.GetType().GetProperty(name).GetValue(page.BindingContext);

        /// <summary>
        /// A new MockDataStore, so the rows come from what was saved rather than from the app's own
        /// store instance.
        /// </summary>
        static List<T> Table<T>() where T : TelrovoItem =>
            ((IEnumerable<TelrovoItem>)new MockDataStore().GetItemsAsync(true, typeof(T)).Result).Cast<T>().ToList();

        /// <summary>
        /// The journal rows read directly from the Firebase client under the TelrovoMoney node,
        /// unaffected by any store's cached copy.
        /// </summary>
        static List<Journal> Journal() =>
            TelrovoDataStore._client.Child(TelrovoDataStore.TelrovoMoney).Child(TelrovoDataStore.JournalTable).OnceAsync<Journal>().Result.Select(j => j.Object).ToList();

        Piste SeedPiste(string name, string isrc = null, params Partage[] partages)
        {
            // With no partages given, Partages is null rather than an empty list, as a piste saved
            // without shares would be.
            var piste = new Piste { Name = name, ISRC = isrc, Partages = partages.Length > 0 ? partages.ToList() : null };
            Assert.True(piste.Add(h.Store).Result);
            return piste;
        }

        Titre SeedTitre(string name, params Piste[] pistes)
        {
            // Enabled, in genre Rumba and released now, so the app counts it as a current release.
            var titre = new Titre { Name = name, IsEnabled = true, GenreName = "Rumba", DateOfRelease = DateTime.Now };
            foreach (var p in pistes) titre.Add(p);
            Assert.True(h.Store.AddAsync(titre).Result);
            return titre;
        }

        void SeedStreams(Piste piste, int count, DateTime date)
        {
            // One Stream row per play, all on the same date.
            for (int i = 0; i < count; i++)
                Assert.True(h.Store.AddAsync(new Stream { PisteId = piste.Id, Date = date }).Result);
        }

        [Fact]
        public void Job17_AGenreWithItsSousGenresIsSavedAndEdited()
        {
            Admin();
            // Items 1 and 2 of the shell are shown only to this administrator.
            Assert.True(Shell.Current.Items[1].IsVisible && Shell.Current.Items[2].IsVisible);
            var entites = Vm<EntitesViewModel>(Go<EntitesPage>("//EntitesPage"));
            entites.AddGenreCommand.Execute(null);
            var vm = Vm<GenreViewModel>(AppHarness.WaitForPage<GenrePage>());
            vm.Name = "Rumba";
            // The empty text is not added and the second "Soukous" is not added again; "Ndombolo"
            // is then deleted, so one sous-genre remains.
            foreach (var text in new[] { "", "Soukous", "Soukous", "Ndombolo" })
            {
                vm.SousGenreText = text;
                vm.AddSousGenreCommand.Execute(null);
            }
            vm.DeleteSousGenreCommand.Execute("Ndombolo");
            vm.EnregistrerCommand.Execute(null);

            AppHarness.WaitForPage<EntitesPage>();
            Assert.Equal(new[] { "Soukous" }, Table<Genre>().Single(g => g.Name == "Rumba").SousGenres);

            // Reopening the stored genre shows its saved sous-genres; the edit below must replace
            // the genre, hence Single() at the end.
            entites.ShowGenreCommand.Execute(entites.GenresList.Single());
            vm = Vm<GenreViewModel>(AppHarness.WaitForPage<GenrePage>());
            Assert.Equal(new[] { "Soukous" }, vm.SousGenresList);
            vm.SousGenreText = "Ndombolo";
            vm.AddSousGenreCommand.Execute(null);
            vm.DeleteSousGenreCommand.Execute("Soukous");
            vm.EnregistrerCommand.Execute(null);
            AppHarness.WaitForPage<EntitesPage>();
            Assert.Equal(new[] { "Ndombolo" }, Table<Genre>().Single().SousGenres);

            Vm<SortiesViewModel>(Go<SortiesPage>("//SortiesPage")).AddSortieCommand.Execute(null);
            // A saved genre is offered at once on the release page.
            Assert.Contains("Rumba", Vm<SortieViewModel>(AppHarness.WaitForPage<SortiePage>()).GenresList);
        }

        [Fact]
        public void ARenamedGenreKeepsItsNewName()
        {
            // Seeded before Admin so that the app loads it at start.
            Assert.True(h.Store.AddAsync(new Genre { Name = "Rumba congolaise", SousGenres = { "Soukous" } }).Result);
            Admin();
            var entites = Vm<EntitesViewModel>(Go<EntitesPage>("//EntitesPage"));
            entites.ShowGenreCommand.Execute(entites.GenresList.Single());
            var vm = Vm<GenreViewModel>(AppHarness.WaitForPage<GenrePage>());
            vm.Name = "Rumba";
            vm.SousGenreText = "Ndombolo";
            vm.AddSousGenreCommand.Execute(null);
            vm.EnregistrerCommand.Execute(null);
            AppHarness.WaitForPage<EntitesPage>();
            var stored = Table<Genre>().Single();
            // The new name is stored and the new sous-genre is appended after the one already
            // there.
            Assert.Equal(("Rumba", "Soukous Ndombolo"), (stored.Name, string.Join(" ", stored.SousGenres)));
        }

        [Fact]
        public void Job18_APisteIsSavedWithPartagesForRegisteredEmailsOnly()
        {
            AppHarness.SignUp("bob@example.com");
            AppHarness.SignUp("carl@example.com");
            Admin();
            var pistes = Vm<PistesViewModel>(Go<PistesPage>("//PistesPage"));
            pistes.AddPisteCommand.Execute(null);
            var vm = Vm<PisteViewModel>(AppHarness.WaitForPage<PistePage>());
            // Saved first with no shares, then reopened, so the shares below are added to a piste
            // that already exists.
            vm.Name = "Mwana";
            vm.ISRC = "CGA012600001";
            vm.EnregistrerCommand.Execute(null);
            AppHarness.WaitForPage<PistesPage>();
            pistes.ShowPisteCommand.Execute(pistes.PistesList.Single());
            vm = Vm<PisteViewModel>(AppHarness.WaitForPage<PistePage>());
            // The unregistered email is refused and cancelled; "12,5" and "12.5%" must both be
            // read as 12.5.
            foreach (var (email, typed) in new[] { ("nobody@example.com", "10"), ("bob@example.com", "12,5"), ("carl@example.com", "12.5%") })
            {
                vm.AddClePartageCommand.Execute(null);
                var partage = Vm<PartageViewModel>(AppHarness.WaitForPage<PartagePage>());
                partage.Email = email;
                partage.Pourcentage = typed;
                partage.ConfirmerCommand.Execute(null);
                if (email.StartsWith("nobody"))
                {
                    Assert.Contains(Phone.Log, l => l.Contains("L'email n'est pas enregistré dans Wilkaï"));
                    partage.AnnulerCommand.Execute(null);
                }
                AppHarness.WaitForPage<PistePage>();
            }
            // Only the two registered emails reach the list; the refused one was never added.
            Assert.Equal(new[] { "bob@example.com", "carl@example.com" }, vm.PartagesList.Select(p => p.Email).Distinct());
            vm.Name = "Mwana (remix)";
            vm.EnregistrerCommand.Execute(null);
            AppHarness.WaitForPage<PistesPage>();

            var stored = Table<Piste>().Single();
            Assert.Equal("Mwana (remix)", stored.Name);
            // The invariant culture prints 12.5 with a point whatever culture the run uses.
            Assert.Equal(new[] { "bob@example.com:12.5", "carl@example.com:12.5" },
                stored.Partages.Select(p => p.Email + ":" + p.Pourcentage.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        [Fact]
        public void APisteKeepsWhatIsTypedAcrossAPartageAndItsVersionName()
        {
            AppHarness.SignUp("bob@example.com");
            // Carl is not registered, but a share stored directly is kept as is; only shares typed
            // on PartagePage are checked.
            Assert.True(new Piste { Name = "Mwana", RemixName = "Live", Partages = new List<Partage> { new Partage { Email = "carl@example.com", Pourcentage = 10 } } }.Add(h.Store).Result);
            Admin();
            var pistes = Vm<PistesViewModel>(Go<PistesPage>("//PistesPage"));
            pistes.ShowPisteCommand.Execute(pistes.PistesList.Single());
            var page = AppHarness.WaitForPage<PistePage>();
            // The version name has no view-model property here, so its Entry is found by
            // placeholder and typed into; its binding carries the text to RemixName.
            var version = Views(page).OfType<Entry>().Single(e => e.Placeholder == "Nom de la version ou du remix");
            Assert.Equal("Live", version.Text);
            var vm = Vm<PisteViewModel>(page);
            (vm.Name, vm.ISRC, version.Text) = ("Mwana (remix)", "CGA012600002", "Remix");
            vm.AddClePartageCommand.Execute(null);
            var partage = Vm<PartageViewModel>(AppHarness.WaitForPage<PartagePage>());
            (partage.Email, partage.Pourcentage) = ("bob@example.com", "20");
            partage.ConfirmerCommand.Execute(null);
            AppHarness.WaitForPage<PistePage>();
            // The stored share comes first and the new one is appended.
            Assert.Equal(new[] { "carl@example.com", "bob@example.com" }, vm.PartagesList.Select(p => p.Email));
            vm.EnregistrerCommand.Execute(null);
            AppHarness.WaitForPage<PistesPage>();
            var stored = Table<Piste>().Single();
            Assert.Equal(("Mwana (remix)", "CGA012600002", "Remix", 2), (stored.Name, stored.ISRC, stored.RemixName, stored.Partages.Count));
        }

        // A saved piste "Mwana" shown, its PartagePage opened with a registered email typed.
        PartageViewModel OpenPartage(out PisteViewModel vm)
        {
            // Bob is registered, so any refusal on this page comes from the percentage and not
            // from the email.
            AppHarness.SignUp("bob@example.com");
            SeedPiste("Mwana");
            Admin();
            var pistes = Vm<PistesViewModel>(Go<PistesPage>("//PistesPage"));
            pistes.ShowPisteCommand.Execute(pistes.PistesList.Single());
            vm = Vm<PisteViewModel>(AppHarness.WaitForPage<PistePage>());
            vm.AddClePartageCommand.Execute(null);
            var partage = Vm<PartageViewModel>(AppHarness.WaitForPage<PartagePage>());
            partage.Email = "bob@example.com";
            return partage;
        }

        [Fact]
        public void APartageWithoutItsPercentageAsksForIt()
        {
            var partage = OpenPartage(out var vm);
            partage.ConfirmerCommand.Execute(null);
            // An empty percentage gives an alert and keeps the page open without adding a share.
            AppHarness.WaitFor(() => Phone.Log.Any(l => l.Contains("Merci de bien saisir le pourcentage de partage")), "the alert");
            Assert.IsType<PartagePage>(Phone.VisiblePage);
            Assert.Empty(vm.PartagesList);
        }

        [Fact]
        public void OnAPhoneWithADecimalPointAPartageOf12Point5IsKept()
        {
            var partage = OpenPartage(out var vm);
            partage.Pourcentage = "12.5";
            // en-US uses a point as its decimal separator; the culture is switched only around the
            // confirmation.
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
            try
            {
                partage.ConfirmerCommand.Execute(null);
                AppHarness.WaitForPage<PistePage>();
            }
            finally
            {
                // Restored to fr-FR, the culture that expectations such as "749,5 FCFA" and
                // "250,00 XAF" are written for.
                System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("fr-FR");
            }
            Assert.Equal(12.5, vm.PartagesList.Single().Pourcentage);
        }

        [Fact]
        public void Job19_AReleaseIsSavedWithItsPistesAndContributions()
        {
            Assert.True(h.Store.AddAsync(new Genre { Name = "Rumba" }).Result);
            var mwana = SeedPiste("Mwana");
            SeedPiste("Mbote");
            Assert.True(h.Store.AddAsync(new Artiste { Name = "Koffi" }).Result);
            var ds = Admin();
            var sorties = Vm<SortiesViewModel>(Go<SortiesPage>("//SortiesPage"));
            sorties.AddSortieCommand.Execute(null);
            var page = AppHarness.WaitForPage<SortiePage>();
            var vm = Vm<SortieViewModel>(page);
            // Typing into the SearchBar is what fills Resultats, hence the search through the view
            // itself.
            var search = Views(page).OfType<SearchBar>().Single();

            // "MW" finds Mwana regardless of case; Mbote does not contain it, nor does the artiste
            // Koffi.
            search.Text = "MW";
            Assert.Equal(new[] { "Mwana" }, vm.Resultats.Select(r => r.Name));
            vm.AddItemCommand.Execute(vm.Resultats[0]);
            // Mwana is added twice: in the list checked below, Pistes[1] is Mbote only if the
            // second add was ignored; with a duplicate, deleting Pistes[1] would leave Mwana and
            // Mbote.
            vm.AddItemCommand.Execute(vm.Resultats[0]);
            search.Text = "o";
            // "o" matches the piste Mbote and the artiste Koffi; adding the artiste makes a
            // contribution, not a piste.
            Assert.Equal(new[] { "Mbote", "Koffi" }, vm.Resultats.Select(r => r.Name));
            vm.AddItemCommand.Execute(vm.Resultats[0]);
            vm.AddItemCommand.Execute(vm.Resultats[1]);
            vm.DeletePisteCommand.Execute(vm.Pistes[1]);
            Assert.Equal(new[] { "Mwana" }, vm.Pistes.Select(p => p.Name));
            vm.Name = "Mwana";
            vm.GenreName = "Rumba";
            // Vintage "Non" stores OnWorldPlaform false; "Oui" below turns it true.
            vm.Vintage = "Non";
            vm.Online = "Oui";
            vm.EnregistrerCommand.Execute(null);
            AppHarness.WaitForPage<SortiesPage>();

            var titre = Table<Titre>().Single();
            Assert.Equal(new[] { mwana.Id }, titre.PistesId);
            Assert.Equal(ds.Artistes.Values.Single().Id, titre.Contributions.Single().ArtisteId);
            // Saving also marks the genre as having titres and asks for the Musiques page to
            // refresh.
            Assert.Equal((false, true, true, true), (titre.OnWorldPlaform, titre.IsEnabled, Table<Genre>().Single().HasTitres, App.RefreshMusiquesPage));
            Assert.Contains(Vm<MusiquesViewModel>(Go<MusiquesPage>("//MusiquesPage")).TitresRecents, t => t.Id == titre.Id);

            Go<SortiesPage>("//SortiesPage");
            // The SortiesViewModel from the first visit is reused, reopening the release from the
            // app's own store.
            sorties.ShowSortieCommand.Execute(ds.Titres[titre.Id]);
            vm = Vm<SortieViewModel>(AppHarness.WaitForPage<SortiePage>());
            vm.DeleteContributionCommand.Execute(vm.Contributions.Single());
            vm.Vintage = "Oui";
            vm.EnregistrerCommand.Execute(null);
            AppHarness.WaitForPage<SortiesPage>();
            titre = Table<Titre>().Single();
            Assert.Empty(titre.Contributions);
            Assert.True(titre.OnWorldPlaform);
            // Changing the contributions and Vintage leaves the stored pistes as they were.
            Assert.Equal(new[] { mwana.Id }, titre.PistesId);
        }

        [Fact]
        public void ASavedReleaseKeepsItsVersionNameContributionTypesAndLosesARemovedPiste()
        {
            var mwana = SeedPiste("Mwana");
            // The contribution's type must survive the edit.
            var titre = new Titre { Name = "Mwana", VersionName = "Live", GenreName = "Rumba", IsEnabled = true, Contributions = { new Contribution { Name = "Koffi", TypeContribution = Contribution.Featuring } } };
            titre.Add(mwana);
            titre.Add(SeedPiste("Mbote"));
            Assert.True(h.Store.AddAsync(titre).Result);
            var ds = Admin();
            Vm<SortiesViewModel>(Go<SortiesPage>("//SortiesPage")).ShowSortieCommand.Execute(ds.Titres[titre.Id]);
            var vm = Vm<SortieViewModel>(AppHarness.WaitForPage<SortiePage>());
            vm.VersionName = "Remix";
            // Pistes[1] is Mbote, the second piste added; only Mwana remains.
            vm.DeletePisteCommand.Execute(vm.Pistes[1]);
            vm.EnregistrerCommand.Execute(null);
            AppHarness.WaitForPage<SortiesPage>();
            titre = Table<Titre>().Single();
            Assert.Equal(("Remix", mwana.Id, Contribution.Featuring), (titre.VersionName, titre.PistesId.Single(), titre.Contributions.Single().TypeContribution));
        }

        [Fact]
        public void Job20_AnArtisteIsSavedAndEdited()
        {
            Admin();
            var artistes = Vm<ArtistesViewModel>(Go<ArtistesPage>("//ArtistesPage"));
            artistes.AddArtisteCommand.Execute(null);
            var vm = Vm<ArtisteItemViewModel>(AppHarness.WaitForPage<ArtisteItemPage>());
            vm.Name = "Koffi";
            vm.ISNI = "0000000123456789";
            vm.EnregistrerCommand.Execute(null);
            AppHarness.WaitForPage<ArtistesPage>();

            // Reopening loads the saved fields, and saving again edits the artiste rather than
            // adding one, hence Single() below.
            artistes.ShowArtisteCommand.Execute(artistes.ArtistesList.Single());
            vm = Vm<ArtisteItemViewModel>(AppHarness.WaitForPage<ArtisteItemPage>());
            Assert.Equal("Koffi", vm.Name);
            vm.Name = "Koffi Olomidé";
            vm.EnregistrerCommand.Execute(null);
            AppHarness.WaitForPage<ArtistesPage>();

            var stored = Table<Artiste>().Single();
            Assert.Equal(("Koffi Olomidé", "0000000123456789"), (stored.Name, stored.ISNI));
        }

        [Fact]
        public void Job21_NewPricesAreWrittenOnlyAfterOui()
        {
            Admin();
            var vm = Vm<TarifsViewModel>(Go<TarifsPage>("//TarifsPage"));
            Assert.Equal((500d, 1500d, 30d), (vm.TarifSingle, vm.TarifStreamingTrente, vm.TarifTelrovo));

            vm.TarifSingle = 600;
            // Answering "Non" to the confirmation writes nothing: only the seeded Tarif remains.
            Phone.Answers.Enqueue("Non");
            vm.EnregistrerCommand.Execute(null);
            Assert.Single(Table<Tarif>());

            Phone.Answers.Enqueue("Oui");
            vm.EnregistrerCommand.Execute(null);
            // "Oui" appends a second Tarif rather than changing the first.
            AppHarness.WaitFor(() => Table<Tarif>().Count == 2, "the new Tarif");
            var inForce = new MockDataStore();
            // A fresh load takes the newer Tarif: Single is the new 600, while MaxiSingle keeps
            // the 1000 copied from the old one.
            inForce.LoadEntites(null).Wait();
            Assert.Equal((600d, 1000d), (inForce.Tarifs.Single, inForce.Tarifs.MaxiSingle));
        }

        [Fact]
        public void Job22_SalesFiguresPerPeriodMarginAndRoyalties()
        {
            var bob = AppHarness.SignUp("bob@example.com");
            var carl = AppHarness.SignUp("carl@example.com");
            var now = DateTime.Now;
            var p = SeedPiste("Mwana", null, new Partage { Email = "bob@example.com", Pourcentage = 50 }, new Partage { Email = "carl@example.com", Pourcentage = 50 });
            var q = SeedPiste("Mbote", null, new Partage { Email = "carl@example.com", Pourcentage = 100 });
            // Four streams in all (3 + 1) and 600 + 400 = 1000 collected, so a stream costs 1000 /
            // 4 = 250.
            SeedStreams(p, 3, now);
            SeedStreams(q, 1, now);
            h.Store.AddAsync(new StreamingAmount { Amount = 600, Date = now }).Wait();
            h.Store.AddAsync(new StreamingAmount { Amount = 400, Date = now }).Wait();
            // The 150 of this cash entry is the margin shown below; the 500 purchase in the
            // journal is not a royalty, since it does not start with "Royalties".
            h.Store.AddCaisse(bob, "", "Activation d'un forfait streaming", 150, now).Wait();
            h.Store.AddUserJournal(bob, "", "Achat d'un forfait streaming", 500, now).Wait();
            Admin();
            var page = Go<SalesPage>("//StatistiquesPage");
            var picker = page.FindByName<Picker>("picker");
            string Figures() => (string)Prop(page, "StreamingAmountTotal");

            // Period 0 first: the page computes it on opening, and a later answer must not overtake it.
            foreach (int index in new[] { 0, 1, 2 })
            {
                // Per-day figure: on the 20th, period 0 spans 7 days (4 / 7 = ,57) and period 1
                // spans 20 days (4 / 20 = ,20); the previous month holds none of these rows.
                int days = index == 0 ? Math.Min(now.Day, 7) : now.Day;
                string expected = index == 2
                    ? "Montant collecté : 0 XAF\nCoût moyen du stream : indéterminé pour le moment\nNombre de streams total : indéterminé pour le moment"
                    : "Montant collecté : 1000 XAF\nCoût moyen du stream : 250,00 XAF\nNombre de streams par jour : " +
                      string.Format("{0:#.00} streams", 4.0 / days) + "\nNombre de streams total : 4";
                picker.SelectedIndex = index;
                AppHarness.WaitFor(() => Figures() == expected, "period " + index);
            }

            page.FindByName<Picker>("picker_marge").SelectedIndex = 1;
            AppHarness.WaitFor(() => (string)Prop(page, "MargeAmountTotal") == "Marge cumulée : 150,00 XAF\n", "the margin");

            // Back to period 0 before distributing, so royalties cover that period's streams and
            // amounts.
            picker.SelectedIndex = 0;
            var repartir = Views(page).OfType<Button>().Single(b => b.Text == "Répartir les royalties");
            // "Non" writes no royalty.
            Phone.Answers.Enqueue("Non");
            repartir.Command.Execute(null);
            Assert.DoesNotContain(Journal(), j => j.Name.StartsWith("Royalties"));
            Phone.Answers.Enqueue("Oui");
            repartir.Command.Execute(null);
            // 1000 split by streams: Mwana earns 3/4 = 750, shared 50/50 (375 each), and Mbote 1/4
            // = 250, all to Carl; that gives three entries, Bob 375 and Carl 375 + 250 = 625.
            AppHarness.WaitFor(() => Journal().Count(j => j.Name.StartsWith("Royalties")) == 3, "the royalties");
            var royalties = Journal().Where(j => j.Name.StartsWith("Royalties")).ToList();
            Assert.Equal(375, royalties.Where(j => j.UserId == bob.Id).Sum(j => j.Amount), 6);
            Assert.Equal(625, royalties.Where(j => j.UserId == carl.Id).Sum(j => j.Amount), 6);
        }

        [Fact]
        public void Job22_TheCsvImportStoresOneVentePerLine()
        {
            // Stored with hyphens while the CSV has "CGA012600001", so the import must match ISRCs
            // without them.
            var mwana = SeedPiste("Mwana", "CG-A01-26-00001");
            var csv = Path.Combine(h.Folder, "ventes.csv");
            File.WriteAllText(csv,
                "Sales date,Statement date,Artist,Release title,Barcode,Label,ISRC,Track title,Track version,Shop,Transaction type,Country,Quantity,Revenue EUR\n" +
                "2026-11-03,2026-12-01,Koffi,Mwana,123,Brisano,CGA012600001,Mwana,,Spotify,Stream,FR,12,0.25\n" +
                "2026-11-04,2026-12-01,Koffi,Autre,124,Brisano,FRZZZ0000001,Autre,,Deezer,Download,CG,1,0.99\n");
            Admin();
            var page = Go<SalesPage>("//StatistiquesPage");

            // No file is set yet, so the picker cancels and nothing is imported.
            page.ToolbarItems[0].Command.Execute(null);
            Assert.Empty(Table<Vente>());
            Environment.SetEnvironmentVariable("MUSIK_STUBS_PICK_FILE", csv);
            page.ToolbarItems[0].Command.Execute(null);
            AppHarness.WaitFor(() => Table<Vente>().Count == 2, "the Ventes");

            var ventes = Table<Vente>().OrderBy(v => v.Date).ToList();
            // A line whose ISRC matches is valid and linked to the piste, with Quantity, Revenue
            // and the Shop column as Platform.
            Assert.Equal((mwana.Id, true, 12, 0.25, "Spotify"), (ventes[0].PisteId, ventes[0].Valide, ventes[0].Quantity, ventes[0].Revenue, ventes[0].Platform));
            // An unknown ISRC is stored anyway, unlinked and invalid, dated by its sales date
            // rather than its statement date.
            Assert.Equal((null, false, new DateTime(2026, 11, 4)), (ventes[1].PisteId, ventes[1].Valide, ventes[1].Date));
        }

        [Fact]
        public void Job22_ThePeriodBoundsFollowToday()
        {
            Admin();
            var today = DateTime.Today;
            var labels = Go<SalesPage>("//StatistiquesPage").FindByName<Picker>("picker").ItemsSource.Cast<string>().ToList();
            if (today != DateTime.Today) return; // midnight passed while the page was built: its bounds are yesterday's
            string D(DateTime d) => d.ToString("dd/MM/yyyy");

            // Before the 7th the window starts on the 1st; from the 7th it is the last 7 days.
            var start = today.Day < 7 ? new DateTime(today.Year, today.Month, 1) : today.AddDays(-6);
            // On the 4th the label reads "4 derniers jours [ 01/MM/yyyy - 04/MM/yyyy ]"; on the
            // 20th, "7 derniers jours [ 14/MM/yyyy - 20/MM/yyyy ]".
            Assert.Equal($"{(today.Day < 7 ? today.Day : 7)} derniers jours [ {D(start)} - {D(today)} ]", labels[0]);
            Assert.Equal($"Le mois en cours [ 01/{today:MM/yyyy} - {D(today)} ]", labels[1]);
            // January's previous month is December of the year before.
            var previous = today.AddMonths(-1);
            // The previous month ends on its own last day, for example 29 for February 2024.
            Assert.Equal($"Le mois précédent [ 01/{previous:MM/yyyy} - {DateTime.DaysInMonth(previous.Year, previous.Month):00}/{previous:MM/yyyy} ]", labels[2]);
            // Every further period ends today.
            Assert.All(labels.Skip(3), l => Assert.EndsWith(" - " + D(today) + " ]", l));
        }

        [Fact]
        public void ThePreviousMonthCountsItsLastDay()
        {
            var bob = AppHarness.SignUp("bob@example.com");
            // Going back Today.Day days lands on the last day of the previous month; 15:00 checks
            // that the whole last day counts, not only its midnight.
            var last = DateTime.Today.AddDays(-DateTime.Today.Day).AddHours(15);
            SeedStreams(SeedPiste("Mwana", null, new Partage { Email = "bob@example.com", Pourcentage = 100 }), 1, last);
            h.Store.AddAsync(new StreamingAmount { Amount = 600, Date = last }).Wait();
            h.Store.AddCaisse(bob, "", "Activation d'un forfait streaming", 150, last).Wait();
            Admin();
            var page = Go<SalesPage>("//StatistiquesPage");
            string Figures() => Prop(page, "StreamingAmountTotal") + "|" + Prop(page, "MargeAmountTotal");
            // The figures of period 0, computed on opening, come first.
            AppHarness.WaitFor(() => Figures().StartsWith("Montant collecté : 0 XAF") && !Figures().EndsWith("|"), "period 0");
            page.FindByName<Picker>("picker").SelectedIndex = 2;
            page.FindByName<Picker>("picker_marge").SelectedIndex = 2;
            // Shown for the previous month: 600 collected, one stream and a margin of 150.
            AppHarness.WaitFor(() => Figures().StartsWith("Montant collecté : 600 XAF") && Figures().EndsWith("total : 1|Marge cumulée : 150,00 XAF\n"), "the previous month");
            Phone.Answers.Enqueue("Oui");
            Views(page).OfType<Button>().Single(b => b.Text == "Répartir les royalties").Command.Execute(null);
            // Bob holds 100% of the only streamed piste, so he receives all 600.
            AppHarness.WaitFor(() => Journal().Any(j => j.Name.StartsWith("Royalties") && j.UserId == bob.Id && j.Amount == 600), "the royalties");
        }

        [Fact]
        public void Job23_TheRankingIsStoredThenShownOnMusiques()
        {
            var a = SeedPiste("A");
            var b = SeedPiste("B");
            var titreA = SeedTitre("Titre A", a);
            var titreB = SeedTitre("Titre B", b);
            SeedStreams(a, 1, DateTime.Now);
            // B has two streams and A one, so B ranks first.
            SeedStreams(b, 2, DateTime.Now);
            Admin();
            var vm = Vm<DatabaseViewModel>(Go<DatabasePage>("//DatabasePage"));
            vm.TitresPlusEcouteesCommand.Execute(null);
            AppHarness.WaitFor(() => !vm.IsBusy && Table<TitrePlusEcoute>().Count == 2, "the ranking");

            // The phone starts the app again: the Musiques page's first row follows the ranking.
            Phone.Reset();
            // Cleared so that the restarted app loads the catalogue and the Musiques page again,
            // including the stored ranking.
            App.IsEntitiesLoaded = false;
            App.RefreshMusiquesPage = true;
            h.Start();
            var musiques = Vm<MusiquesViewModel>(AppHarness.WaitForPage<MusiquesPage>());
            AppHarness.WaitFor(() => musiques.PlusEcouteesList.Count == 2, "the most listened row");
            Assert.Equal(new[] { titreB.Id, titreA.Id }, musiques.PlusEcouteesList.Select(t => t.Id));
        }

        [Fact]
        public void TheRankingCountsTheWeeksStreamsOfAllPistesAndReplacesTheLastOne()
        {
            var p1 = SeedPiste("1");
            var p2 = SeedPiste("2");
            var p3 = SeedPiste("3");
            var p4 = SeedPiste("4");
            var deux = SeedTitre("Deux pistes", p1, p2);
            var une = SeedTitre("Une piste", p3);
            var ancienne = SeedTitre("Ancienne", p4);
            SeedStreams(p1, 1, DateTime.Now);
            // Six days ago still falls inside the 7-day window.
            SeedStreams(p2, 2, DateTime.Now.AddDays(-6));
            SeedStreams(p3, 2, DateTime.Now);
            // Eight days ago falls outside the window: counted, they would rank Une piste at 7 and
            // Ancienne at 9.
            SeedStreams(p3, 5, DateTime.Now.AddDays(-8));
            SeedStreams(p4, 9, DateTime.Now.AddDays(-8));
            // A ranking stored earlier, which the new run must replace.
            h.Store.AddAsync(new TitrePlusEcoute { Rang = 1, TitreId = ancienne.Id }).Wait();

            Assert.True(h.Store.BatchTitresPlusEcoutees(TimeSpan.FromDays(7)).Result);

            var ranking = Table<TitrePlusEcoute>().OrderBy(r => r.Rang).ToList();
            // Deux pistes adds both pistes' streams (1 + 2 = 3), Une piste counts only its 2
            // recent ones, and Ancienne, with none in the window, drops out along with the old
            // ranking.
            Assert.Equal(new[] { deux.Id, une.Id }, ranking.Select(r => r.TitreId));
        }

        [Fact]
        public void RoyaltiesSplitTheAmountByStreamsAndCreditOnlyRegisteredHolders()
        {
            var bob = AppHarness.SignUp("bob@example.com");
            var start = new DateTime(2026, 3, 1);
            var end = new DateTime(2026, 3, 31);
            var p = SeedPiste("P", null, new Partage { Email = "bob@example.com", Pourcentage = 12.5 }, new Partage { Email = "inconnu@example.com", Pourcentage = 50 });
            var sansPartage = SeedPiste("Sans partage");
            SeedStreams(p, 1, start);
            // The end day's midnight is inside the range, while the next day's streams and amount
            // are outside it.
            SeedStreams(sansPartage, 3, end);
            SeedStreams(p, 4, end.AddDays(1));
            h.Store.AddAsync(new StreamingAmount { Amount = 800, Date = start.AddDays(10) }).Wait();
            h.Store.AddAsync(new StreamingAmount { Amount = 800, Date = end.AddDays(1) }).Wait();

            Assert.True(h.Store.DispatchRoyalties(start, end).Result);

            var credit = Journal().Single(j => j.Name.StartsWith("Royalties"));
            // Four streams and 800 fall in March, so P's single stream earns 200. Bob's 12.5%
            // gives 25. The 50% for the unregistered email and the 600 of the unshared piste
            // credit nobody.
            Assert.Equal((bob.Id, 25d), (credit.UserId, credit.Amount));
        }
    }
}
