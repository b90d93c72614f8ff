/*
 * Runs the paid flows against the started app. StartSignedIn signs a user up and stores prices, an
 * optional deposit and a titre whose songs and cover LocalFiles serves, then starts the app. Tests
 * open a titre or playlist, answer prompts through Phone.Answers queued in advance, and let
 * h.Airtel accept or refuse payments. They then check the user's journal, the shared caisse, the
 * stored plan, downloads and the alerts in Phone.Log. The last tests call AirtelMoney directly
 * against replies served by LocalFiles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows.Input;
using IxtaRo.Models;
using IxtaRo.Services;
using MediaManager;
using Musik.Helpers;
using Musik.Models;
using Musik.Services;
using Musik.ViewModels;
using Musik.Views;
using Stubs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Musik.Tests
{
    /// <summary>Jobs 14 (buy a plan), 15 (download a titre), 16 (cash-in), and AirtelMoney's parsing.</summary>
    public class PaymentTests : IDisposable
    {
        readonly AppHarness h = new AppHarness();
        /// <summary>
        /// Each test gets its own harness and served files; Dispose releases the files first, then
        /// the harness.
        /// </summary>
        readonly LocalFiles files = new LocalFiles();
        TelrovoUser user;
        Titre titre;

        public void Dispose()
        {
            files.Dispose();
            h.Dispose();
        }

        // Prices: Single 200, 1 day 100, 7 days 500, 30 days 1500; Telrovo 30 %, artists 50 %.
        void StartSignedIn(double balance = 0, int pistes = 1, Action<MockDataStore> prepare = null)
        {
            // The user and its token are stored before the app starts, so the shell opens signed
            // in.
            user = AppHarness.SignUp("ana@example.com");
            AppHarness.StoreToken("ana@example.com");
            // A separate MockDataStore writes the seed, and h.Store reads the same stored data
            // once the app has started.
            var ds = new MockDataStore();
            ds.PutTarifs(0, 200, 300, 500, 900, 100, 500, 1500, 30, 50).Wait();
            // A zero balance writes no deposit, so the user starts with nothing.
            if (balance != 0)
                ds.AddUserJournal(user, "DEP", "Dépôt", balance, DateTime.Now).Wait();
            // The cover and each song are served files: piste i holds the bytes 1, 2, i and the
            // cover the byte 4, which the download test compares with the written files.
            titre = new Titre { Name = "Mwana", IsEnabled = true, GenreName = "Rumba", ImageUrl = files.Serve("mwana.jpg", new byte[] { 4 }) };
            for (int i = 0; i < pistes; i++)
            {
                var piste = new Piste { Name = "Mwana " + i, SongUrl = files.Serve(i + ".mp3", new byte[] { 1, 2, (byte)i }), ImageUrl = titre.ImageUrl };
                piste.Add(ds).Wait();
                titre.Add(piste);
            }
            ds.AddAsync(titre).Wait();
            // prepare runs after the seed and before the start, so it can add a plan or clear the
            // stored email before the app loads.
            prepare?.Invoke(ds);
            h.Start();
            AppHarness.WaitForPage<MusiquesPage>();
            // The app is ready for pricing once both the tariffs and the titre have loaded.
            AppHarness.WaitFor(() => h.Store.Tarifs != null && h.Store.Titres.ContainsKey(titre.Id), "the catalogue");
        }

        TitreViewModel OpenTitre()
        {
            // GoToAsync is not awaited; the waits for the page and for IsBusy to be false cover
            // both the navigation and the titre's load.
            Shell.Current.GoToAsync("TitrePage?TitreId=" + titre.Id);
            var vm = (TitreViewModel)AppHarness.WaitForPage<TitrePage>().BindingContext;
            AppHarness.WaitFor(() => vm.Name == "Mwana" && !vm.IsBusy, "the titre");
            return vm;
        }

        /// <summary>
        /// Finds the command by property name through reflection, for view models whose type the
        /// tests do not name. A wrong name makes GetProperty return null, and the call throws.
        /// </summary>
        static void Tap(object vm, string command, object parameter = null) =>
            ((ICommand)vm.GetType().GetProperty(command).GetValue(vm)).Execute(parameter);

        /// <summary>
        /// An alert counts once a Phone.Log line starts with alert: and contains the text anywhere.
        /// </summary>
        static void WaitAlert(string text) =>
            AppHarness.WaitFor(() => Phone.Log.Any(l => l.StartsWith("alert:") && l.Contains(text)), "alert " + text);

        /// <summary>
        /// Drops the seeding deposit and sorts by amount, so a payment reads as its debit before
        /// its credit, for example -500 then 500.
        /// </summary>
        List<Journal> Journal() => h.Store.GetJournals(user).Result.Where(j => j.Name != "Dépôt").OrderBy(j => j.Amount).ToList();

        /// <summary>
        /// Reads the caisse entries under TelrovoCaisse in the TelrovoMoney node straight from the
        /// client, not through the store.
        /// </summary>
        List<Journal> Caisse() => TelrovoDataStore._client.Child(TelrovoDataStore.TelrovoMoney).Child(TelrovoDataStore.TelrovoCaisse)
            .OnceAsync<Journal>().Result.Select(j => j.Object).ToList();

        /// <summary>
        /// Starts playback and steps forward three times; without a plan, the tests then expect the
        /// player to stop.
        /// </summary>
        void PlayPast30Seconds(MusikBaseViewModel vm)
        {
            vm.PausePlayCommand.Execute(null);
            AppHarness.WaitFor(() => PlayerState.State == PlayerState.Machine.Playing, "playing");
            for (int i = 0; i < 3; i++)
                CrossMediaManager.Current.StepForward().Wait();
        }

        [Fact]
        public void APlanBoughtFromThePlayerLetsPlaybackGoOn()
        {
            StartSignedIn();
            var vm = OpenTitre();
            PlayPast30Seconds(vm);
            // Without a plan, playback past that point stops and the plan view shows.
            AppHarness.WaitFor(() => vm.ShowForfaitView && PlayerState.State == PlayerState.Machine.Stop, "the plan view");

            vm.ActiverForfaitStreamingCommand.Execute(null);
            var page = AppHarness.WaitForPage<ActiverForfaitStreamingPage>();
            var plan = (ActiverForfaitStreamingViewModel)page.BindingContext;
            // The plan page offers the three stored prices: 100, 500 and 1500.
            Assert.Equal(new[] { 100.0, 500, 1500 }, new[] { plan.UnJour, plan.SeptJours, plan.TrenteJours });
            // From here the fake Airtel accepts payments, and 051234567 answers the number prompt.
            h.Airtel.Pays = true;
            Phone.Answers.Enqueue("051234567");
            var before = DateTime.Now;
            plan.ActiveForfaitAirtelCommand.Execute(plan.SeptJours);
            WaitAlert("L'activation du forfait s'est bien passé");
            AppHarness.WaitFor(() => Phone.VisiblePage is TitrePage, "the page closed");

            // Buying 7 days for 500 books -500 and 500 in the user's journal and 150 to the
            // caisse, which is 30 % of 500.
            Assert.Equal(new[] { -500.0, 500 }, Journal().Select(j => j.Amount));
            Assert.Equal(150, Caisse().Single().Amount);
            var forfait = h.Store.GetStreamingForfait(user.Id).Result;
            // The plan ends seven days after the purchase, within a small margin, and the store's
            // cached plan carries the same end.
            Assert.InRange(forfait.End - before, TimeSpan.FromDays(7), TimeSpan.FromDays(7.001));
            Assert.Equal(forfait.End, h.Store.myStreamingForfait.End);
            // The streaming amount for the period is 250, the artists' 50 % of 500, spread over 7
            // days.
            var amount = h.Store.GetStreamingAmounts(before, DateTime.Now).Result.Single();
            Assert.Equal((250.0, 7), (amount.Amount, amount.Days));

            // With a plan, the same play stores a stream and keeps playing.
            PlayPast30Seconds(vm);
            AppHarness.WaitFor(() => h.Store.GetStreamsCountAsync(titre.GetPistes()[0]).Result > 0, "a stored stream");
            Assert.Equal(PlayerState.Machine.Playing, PlayerState.State);

            // A second plan starts where the first ends.
            vm.ActiverForfaitStreamingCommand.Execute(null);
            plan = (ActiverForfaitStreamingViewModel)AppHarness.WaitForPage<ActiverForfaitStreamingPage>().BindingContext;
            Phone.Answers.Enqueue("041234567");
            plan.ActiveForfaitAirtelCommand.Execute(plan.UnJour);
            AppHarness.WaitFor(() => Phone.VisiblePage is TitrePage, "the page closed");
            // The one-day plan is added to the current end rather than to now, so End grows by
            // exactly one day.
            Assert.Equal(forfait.End.AddDays(1), h.Store.GetStreamingForfait(user.Id).Result.End);
        }

        [Fact]
        public void APlanAsksTheNumberAgainBooksNothingUnpaidAndRestartsALapsedPlan()
        {
            // The stored plan ended a day ago, so the titre opens with the plan view.
            var lapsed = DateTime.Now.AddDays(-1);
            StartSignedIn(prepare: ds => ds.AddAsync(new StreamingForfait { UserId = user.Id, Start = lapsed.AddDays(-7), End = lapsed }).Wait());
            var vm = OpenTitre();
            Assert.True(vm.ShowForfaitView);
            vm.ActiverForfaitStreamingCommand.Execute(null);
            var plan = (ActiverForfaitStreamingViewModel)AppHarness.WaitForPage<ActiverForfaitStreamingPage>().BindingContext;
            // A ten-digit number and one with a letter are refused, and each refusal takes a
            // Recommencez answer. The third number prompt gets a valid number, making three
            // prompts in all.
            foreach (var answer in new[] { "0612345678", "Recommencez", "06123456a", "Recommencez", "051234567" })
                Phone.Answers.Enqueue(answer);
            plan.ActiveForfaitAirtelCommand.Execute(plan.TrenteJours);
            WaitAlert("Vous n'avez pas assez de fond dans votre Airtel Money");

            Assert.Equal(3, Phone.Log.Count(l => l.StartsWith("prompt: \"Saisissez votre numéro Airtel Money\"")));
            // The valid number reaches Airtel with 242 in front and the 30-day price of 1500.
            // Airtel refuses, so nothing is journalled or added to the caisse, the plan still ends
            // at lapsed, and the plan page stays open.
            Assert.Contains(h.Airtel.Requests, r => r.Contains("msisdn=242051234567") && r.Contains("amount=1500"));
            Assert.Empty(Journal());
            Assert.Empty(Caisse());
            Assert.Equal(lapsed, h.Store.GetStreamingForfait(user.Id).Result.End);
            Assert.IsType<ActiverForfaitStreamingPage>(Phone.VisiblePage);

            // Paid, a lapsed plan starts again from now.
            h.Airtel.Pays = true;
            Phone.Answers.Enqueue("051234567");
            var before = DateTime.Now;
            plan.ActiveForfaitAirtelCommand.Execute(plan.UnJour);
            AppHarness.WaitFor(() => Phone.VisiblePage is TitrePage, "the page closed");
            var forfait = h.Store.GetStreamingForfait(user.Id).Result;
            // Start falls between before and now, and End is Start plus one day.
            Assert.InRange(forfait.Start, before, DateTime.Now);
            Assert.Equal(forfait.Start.AddDays(1), forfait.End);

            // Cancelling the number prompt closes the page.
            vm.ActiverForfaitStreamingCommand.Execute(null);
            plan = (ActiverForfaitStreamingViewModel)AppHarness.WaitForPage<ActiverForfaitStreamingPage>().BindingContext;
            // Nothing is queued in Phone.Answers for this prompt, which is how the cancel is
            // given.
            plan.ActiveForfaitAirtelCommand.Execute(plan.UnJour);
            AppHarness.WaitFor(() => Phone.VisiblePage is TitrePage, "cancel closes the page");
        }

        [Fact]
        public void ADownloadPaidFromTheBalanceIsPricedBySizeAndWritesTheFiles()
        {
            // A balance of 350 covers the two pistes at 150 each, 300 in all, leaving 50.
            StartSignedIn(balance: 350, pistes: 2);
            PlaylistViewModel OpenPlaylist()
            {
                Shell.Current.GoToAsync("PlaylistPage?TitreId=" + titre.Id);
                var playlist = (PlaylistViewModel)AppHarness.WaitForPage<PlaylistPage>().BindingContext;
                AppHarness.WaitFor(() => playlist.Name == "Mwana" && !playlist.IsBusy, "the playlist");
                return playlist;
            }
            var vm = OpenPlaylist();
            // Setting the toggle starts the download at once, since the balance suffices.
            vm.IsDownloadToggled = true;

            AppHarness.WaitFor(() => h.Store.Downloads.Count == 2, "the downloads");
            foreach (var download in h.Store.Downloads.Values.OrderBy(d => d.Name))
            {
                Assert.True(download.IsComplete);
                // Each piste's download is booked at 150, half the 300 price, and writes the
                // served song bytes and cover byte to the files it names.
                Assert.Equal(150, download.Amount);
                Assert.Equal(new byte[] { 1, 2, (byte)(download.Name == "Mwana 0" ? 0 : 1) }, File.ReadAllBytes(download.SongUrl));
                Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(download.ImageUrl));
            }
            // The journal shows one -300 debit and the caisse 90, which is 30 % of 300; the
            // balance is 350 - 300 = 50.
            Assert.Equal(-300, Journal().Single().Amount);
            Assert.Equal(90, Caisse().Single().Amount);
            Assert.Equal(50, h.Store.GetCurrentUserSolde().Result);

            // When reopened, the playlist disables the toggle and labels it as already downloaded
            // or in progress.
            vm = OpenPlaylist();
            Assert.False(vm.IsDownloadEnabled);
            Assert.Equal("Déjà téléchargé ou encours", vm.DownloadToggled);
        }

        [Fact]
        public void AFailedDownloadBooksNothingAndCanBeTriedAgain()
        {
            StartSignedIn(balance: 1000);
            // With the served song removed, the fetch fails: nothing is paid, stored or added to
            // the caisse.
            var song = files.Files["0.mp3"];
            files.Files.Remove("0.mp3");
            OpenTitre().IsDownloadToggled = true;
            Assert.Equal(1000, h.Store.GetCurrentUserSolde().Result);
            Assert.Empty(h.Store.Downloads);
            Assert.Empty(Caisse());

            // Once the song is served again the toggle is enabled, and the single's price of 200
            // comes out of the 1000 balance.
            files.Files["0.mp3"] = song;
            var vm = OpenTitre();
            Assert.True(vm.IsDownloadEnabled);
            vm.IsDownloadToggled = true;
            Assert.Equal(800, h.Store.GetCurrentUserSolde().Result);
            Assert.True(h.Store.Downloads.Values.Single().IsComplete);
        }

        [Fact]
        public void ADownloadWhoseSongCannotBeWrittenBooksNothing()
        {
            StartSignedIn(balance: 1000);
            // A folder holding a file stands where the song goes, so the phone cannot write it.
            Directory.CreateDirectory(Path.Combine(h.Folder, "home", "Music", "Brisano", titre.GetPistes().Single().Id + ".mp3", "x"));
            // The balance stays at 1000 and no download is stored.
            OpenTitre().IsDownloadToggled = true;
            Assert.Equal(1000, h.Store.GetCurrentUserSolde().Result);
            Assert.Empty(h.Store.Downloads);
        }

        [Fact]
        public void WithoutBalanceADownloadIsBoughtThroughAirtel()
        {
            // 150 is below the single's 200, so the toggle opens the buy page, which quotes 200,00
            // XAF.
            StartSignedIn(balance: 150);
            var vm = OpenTitre();
            vm.IsDownloadToggled = true;
            var page = AppHarness.WaitForPage<ActiverTelechargementPage>();
            var buy = page.BindingContext;
            Assert.Contains("200,00 XAF", (string)buy.GetType().GetProperty("MessageAlert").GetValue(buy));

            // Airtel refuses the first attempt: nothing is booked and the download is not active.
            Phone.Answers.Enqueue("051234567");
            Tap(buy, "ActiveForfaitAirtelCommand");
            WaitAlert("Vous n'avez pas assez de fond");
            Assert.Empty(Journal());
            Assert.False(h.Store.IsDownloadActive(user, titre).Result);

            h.Airtel.Pays = true;
            Phone.Answers.Enqueue("051234567");
            // Once paid, the download is booked as -200 and 200 and completes, and the titre page
            // shows again.
            Tap(buy, "ActiveForfaitAirtelCommand");
            WaitAlert("Le téléchargement s'est bien engagé");
            AppHarness.WaitFor(() => h.Store.Downloads.Values.Any(d => d.IsComplete), "the download");
            Assert.Equal(new[] { -200.0, 200 }, Journal().Select(j => j.Amount));
            Assert.True(h.Store.IsDownloadActive(user, titre).Result);
            Assert.IsType<TitrePage>(Phone.VisiblePage);
        }

        [Fact]
        public void WithoutAUserADownloadAsksAirtelNoPayment()
        {
            // A token kept without its email: the shell opens but no user is loaded.
            StartSignedIn(prepare: ds => Preferences.Set("Email", ""));
            // With no user loaded the buy page still opens, but its command stops at the
            // identification alert before any Airtel request.
            OpenTitre().IsDownloadToggled = true;
            var buy = AppHarness.WaitForPage<ActiverTelechargementPage>().BindingContext;

            Tap(buy, "ActiveForfaitAirtelCommand");
            WaitAlert("Vous n'êtes pas identifié");
            Assert.Empty(h.Airtel.Requests);
        }

        [Fact]
        public void WithoutAUserAPlanAsksAirtelNoPayment()
        {
            StartSignedIn(prepare: ds => Preferences.Set("Email", ""));
            OpenTitre().ActiverForfaitStreamingCommand.Execute(null);
            var plan = (ActiverForfaitStreamingViewModel)AppHarness.WaitForPage<ActiverForfaitStreamingPage>().BindingContext;

            // The plan page likewise stops at the identification alert and sends no request.
            plan.ActiveForfaitAirtelCommand.Execute(plan.UnJour);
            WaitAlert("Vous n'êtes pas identifié");
            Assert.Empty(h.Airtel.Requests);
        }

        [Fact]
        public void ASingleOpenedThroughItsLinkIsPricedAsTheLabelSays()
        {
            StartSignedIn(balance: 150);
            // The titre has one piste, yet when reached through its playlist link the toggle is
            // expected to read maxi-single.
            Application.Current.SendOnAppLinkRequestReceived(new Uri("https://musik.telrovo.example/playlist/" + titre.Id + ".link"));
            var vm = (PlaylistViewModel)AppHarness.WaitForPage<PlaylistPage>().BindingContext;
            AppHarness.WaitFor(() => vm.DownloadToggled == "Télécharger le maxi-single", "the playlist");
            // The 150 balance falls short, so the buy page opens and nothing is debited.
            vm.IsDownloadToggled = true;
            AppHarness.WaitForPage<ActiverTelechargementPage>();
            Assert.Empty(Journal());
            Assert.Equal(150, h.Store.GetCurrentUserSolde().Result);
        }

        /// <summary>
        /// Traced from a 500 balance: 40 is under the 50 minimum, 600 is over the balance, 100 is
        /// refused by Airtel, 100 paid leaves 400, and cent is not a number.
        /// </summary>
        [Theory]
        [InlineData("40", false, "Le montant saisi est inférieur à 50 FCFA", 500)]
        [InlineData("600", false, "Le montant saisi est supérieur au solde", 500)]
        [InlineData("100", false, "Transaction refusée", 500)]
        [InlineData("100", true, "Votre transaction a été prise en compte", 400)]
        [InlineData("cent", false, "Merci de bien saisir le montant du transfert", 500)]
        public void ACashInToAirtelMoney(string amount, bool pays, string alert, double balance)
        {
            StartSignedIn(balance: 500);
            ((MusikBaseViewModel)Phone.VisiblePage.BindingContext).ParametresCommand.Execute(null);
            var vm = (ParametresViewModel)AppHarness.WaitForPage<ParametresPage>().BindingContext;
            Assert.Equal("500 FCFA", vm.SoldeTelrovoMoney);
            h.Airtel.Pays = pays;
            // The number is answered first, then the amount.
            Phone.Answers.Enqueue("051234567");
            Phone.Answers.Enqueue(amount);

            vm.CashInCommand.Execute(null);
            WaitAlert(alert);

            Assert.Equal(balance, h.Store.GetCurrentUserSolde().Result);
            AppHarness.WaitFor(() => vm.SoldeTelrovoMoney == balance + " FCFA", "the balance shown");
            // A paid cash-in books one -100 entry whose name ends with the number prefixed by
            // +242.
            Assert.Equal(pays ? 1 : 0, Journal().Count(j => j.Amount == -100 && j.Name.EndsWith("+242051234567")));
        }

        ParametresViewModel OpenSettings()
        {
            ((MusikBaseViewModel)Phone.VisiblePage.BindingContext).ParametresCommand.Execute(null);
            // Opens the settings from whatever page is visible and returns their view model.
            return (ParametresViewModel)AppHarness.WaitForPage<ParametresPage>().BindingContext;
        }

        [Fact]
        public void ACashInReplyOpeningWithAnXmlDeclarationIsBooked()
        {
            StartSignedIn(balance: 500);
            var vm = OpenSettings();
            // A reply that starts with an XML declaration is served at the cash-in path, and the
            // cash-in still goes through, taking 500 down to 400.
            Airtel("postswitch/tst-switch-cashin000.php", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<COMMAND><TRXID>T1</TRXID><TXNSTATUS>200</TXNSTATUS><TXNMESSAGE>Transaction effectuée</TXNMESSAGE><TXNEXTTRID>9</TXNEXTTRID></COMMAND>");
            Phone.Answers.Enqueue("051234567");
            Phone.Answers.Enqueue("100");

            vm.CashInCommand.Execute(null);

            WaitAlert("Votre transaction a été prise en compte");
            Assert.Equal(400, h.Store.GetCurrentUserSolde().Result);
        }

        [Fact]
        public void ACashInWhoseBalanceCannotBeReadSaysSo()
        {
            StartSignedIn(balance: 500);
            var vm = OpenSettings();
            // With the database broken the balance cannot be read; the alert must be an error and
            // never the over-balance message.
            AppHarness.BreakDatabase();
            Phone.Answers.Enqueue("051234567");
            Phone.Answers.Enqueue("100");

            vm.CashInCommand.Execute(null);

            WaitAlert("Erreur ");
            Assert.DoesNotContain(Phone.Log, l => l.Contains("supérieur au solde"));
        }

        [Fact]
        public void ADownloadPaidThroughAirtelWhoseJournalCannotBeWrittenSaysSo()
        {
            StartSignedIn(balance: 150);
            OpenTitre().IsDownloadToggled = true;
            var buy = AppHarness.WaitForPage<ActiverTelechargementPage>().BindingContext;
            h.Airtel.Pays = true;
            // Airtel pays but the journal cannot be written, so the error alert shows and the
            // success alert does not.
            AppHarness.BreakDatabase();
            Phone.Answers.Enqueue("051234567");

            Tap(buy, "ActiveForfaitAirtelCommand");

            WaitAlert("n'a pas pu être enregistrée");
            Assert.DoesNotContain(Phone.Log, l => l.Contains("Le téléchargement s'est bien engagé"));
        }

        [Fact]
        public void TheJournalReadIsTheGivenUsersWhoeverIsSignedIn()
        {
            var bob = AppHarness.SignUp("bob@example.com");
            AppHarness.SignUp("ana@example.com");
            // Journals are read for the given user: the first user's 25 comes back while the
            // second user is signed in.
            h.Store.AddUserJournal(bob, "T1", "Royalties", 25, DateTime.Now).Wait();
            h.Store.LoginUser("ana@example.com", "secret123").Wait();

            Assert.Equal(new[] { 25.0 }, h.Store.GetJournals(bob).Result.Select(j => j.Amount));
        }

        // AirtelMoney against given replies (served by LocalFiles in place of the Airtel servers).
        AirtelMoney Airtel(string path, string reply)
        {
            // A null reply leaves the path unserved.
            if (reply != null)
                files.Serve(path, System.Text.Encoding.UTF8.GetBytes(reply));
            // AIRTEL_MONEY_SERVER is set to the served files' base address before the AirtelMoney
            // is built, and it stays set for the rest of the process.
            Environment.SetEnvironmentVariable("AIRTEL_MONEY_SERVER", files.BaseAddress);
            return new AirtelMoney();
        }

        /// <summary>
        /// Status 200 gives null, the two known codes give their messages, and any other status
        /// gives Erreur : followed by the raw reply.
        /// </summary>
        [Theory]
        [InlineData("200", null)]
        [InlineData("60019", "Vous n'avez pas assez de fond dans votre Airtel Money. Veuillez le recharger au préalable")]
        [InlineData("00017", "Votre code secret semble incorrect. Veuillez saisir un code à 4 chiffres")]
        [InlineData("12345", "Erreur :[{\"status\":\"12345\"}]")]
        public void WaitTransactionValidationAnswersEachStatus(string status, string expected)
        {
            var airtel = Airtel("airtel_status.php", "[{\"status\":\"" + status + "\"}]");
            Assert.Equal(expected, airtel.WaitTransactionValidation(new HttpClient(), "T1").Result);
        }

        [Fact]
        public void CashOutAndCashInParseTheirRepliesAndAnHttpFailureGives99()
        {
            // A cash-out reply of the form EPAY00:text gives code 0 with the text after the colon.
            var airtel = Airtel("postswitch/epay000.php", "EPAY00:*128*128*123456789#");
            Assert.Equal(new KeyValuePair<int, string>(0, "*128*128*123456789#"), airtel.CashOut(new HttpClient(), "m", "p", "T1", "100", "242051234567").Result);
            // This call only serves the cash-in reply, and the same airtel instance runs both
            // calls. The XML gives TXNSTATUS as the code and TXNMESSAGE as the text.
            Airtel("postswitch/tst-switch-cashin000.php", "<COMMAND><TRXID>T1</TRXID><TXNSTATUS>200</TXNSTATUS><TXNMESSAGE>Transaction effectuée</TXNMESSAGE><TXNEXTTRID>9</TXNEXTTRID></COMMAND>");
            Assert.Equal(new KeyValuePair<int, string>(200, "Transaction effectuée"), airtel.CashIn(new HttpClient(), "m", "p", "T1", "100", "242051234567").Result);

            // With nothing served, both calls fail over HTTP and return 99 with Erreur inconnue.
            files.Files.Clear();
            var failed = new KeyValuePair<int, string>(99, "Erreur inconnue");
            Assert.Equal(failed, airtel.CashOut(new HttpClient(), "m", "p", "T1", "100", "242051234567").Result);
            Assert.Equal(failed, airtel.CashIn(new HttpClient(), "m", "p", "T1", "100", "242051234567").Result);
        }
    }
}
