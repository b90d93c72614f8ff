/*
 * Drives the app's player through its view models on the Titre, Playlist, Artiste and Radio pages,
 * checking both the state machine and the media player. The helpers seed catalogue items and a
 * user, optionally with a plan, then open a page and return its view model. Each ForwardCommand
 * step moves playback by 10 s, so "past 25 s" and "past 30 s" are reached by counting taps. A plan
 * in force lets a listen go on and counts one stream past 30 s; with no plan, or no loaded user,
 * playback is stopped past 25 s and nothing is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxtaRo.Services;
using MediaManager;
using MediaManager.Playback;
using Musik.Helpers;
using Musik.Models;
using Musik.ViewModels;
using Stubs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Musik.Tests
{
    /// <summary>Job 9: listening, with the 25 s rights check and the 30 s stream counting.</summary>
    public class PlayerTests : IDisposable
    {
        /// <summary>
        /// Owns the running app and its store; every seed and check in a test goes through it, and
        /// it is disposed after each test.
        /// </summary>
        readonly AppHarness h = new AppHarness();
        /// <summary>
        /// Stays null unless SeedWavTitre ran, hence the null-conditional dispose.
        /// </summary>
        LocalFiles local;
        /// <summary>
        /// Base of every SongUrl built by SeedTitre; SeedWavTitre replaces it with the local
        /// server's address before seeding, so its pistes point at the served WAV files.
        /// </summary>
        string songs = "http://127.0.0.1/";

        public void Dispose()
        {
            h.Dispose();
            local?.Dispose();
        }

        /// <summary>
        /// The shared media player the app drives, so its State, Position and Queue can be compared
        /// with PlayerState.
        /// </summary>
        static IMediaManager Player => CrossMediaManager.Current;

        /// <summary>A titre of these pistes (file names), stored before the start.</summary>
        Titre SeedTitre(params string[] files)
        {
            // Each piste is stored before being added to the titre, and the titre is stored last
            // so it is saved with all its pistes.
            var titre = new Titre { Name = "Mwana", IsEnabled = true, GenreName = "Rumba" };
            foreach (var file in files)
            {
                var piste = new Piste { Name = file, SongUrl = songs + file };
                piste.Add(h.Store).Wait();
                titre.Add(piste);
            }
            h.Store.AddAsync(titre).Wait();
            return titre;
        }

        /// <summary>A titre of these pistes, served from this machine as silent WAV files of this length.</summary>
        Titre SeedWavTitre(double seconds, params string[] files)
        {
            // Every file name gets the same byte array. For 0.9 s, data is 7200 bytes at 8000
            // bytes a second, and the RIFF size is 36 + 7200 = 7236, the 36 being the header bytes
            // that follow that size field.
            local = new LocalFiles();
            songs = local.BaseAddress;
            var w = new System.IO.BinaryWriter(new System.IO.MemoryStream());
            var data = (int)(8000 * seconds);
            // RIFF, then fmt (PCM, mono, 8000 Hz, 8000 bytes a second, 8 bits), then data.
            w.Write("RIFF"u8); w.Write(36 + data); w.Write("WAVEfmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
            w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8); w.Write("data"u8); w.Write(data); w.Write(new byte[data]);
            foreach (var file in files)
                local.Serve(file, ((System.IO.MemoryStream)w.BaseStream).ToArray());
            return SeedTitre(files);
        }

        /// <summary>A signed-in start, with a plan from now+startDays to now+endDays when given.</summary>
        void SignedIn(int? startDays = null, int? endDays = null)
        {
            // The user signs up and a token is stored for the same email, so the app starts signed
            // in.
            var user = AppHarness.SignUp("ana@example.com");
            AppHarness.StoreToken("ana@example.com");
            // A plan is added only when startDays is given, and endDays is then read with .Value,
            // so it must be given too. With (-1, 10) the plan runs from yesterday to ten days
            // ahead and is in force.
            if (startDays != null)
                h.Store.AddAsync(new StreamingForfait { UserId = user.Id, Start = DateTime.Now.AddDays(startDays.Value), End = DateTime.Now.AddDays(endDays.Value) }).Wait();
        }

        /// <summary>The app starts (once), the catalogue loads, and the titre's or artiste's page opens.</summary>
        T Open<T>(string route, IxtaRo.Models.TelrovoItem item) where T : MusikBaseViewModel
        {
            // The app is started only on the first Open of a test; later calls reuse the running
            // shell and just navigate.
            if (Application.Current == null)
            {
                h.Start();
                AppHarness.WaitForPage<Views.MusiquesPage>();
            }
            // The route's query key follows the item type: ArtisteId for an Artiste, TitreId for
            // anything else.
            AppHarness.WaitFor(() => h.Store.Titres.ContainsKey(item.Id) || h.Store.Artistes.ContainsKey(item.Id), "the catalogue");
            Shell.Current.GoToAsync(route + (item is Artiste ? "?ArtisteId=" : "?TitreId=") + item.Id).Wait();
            // Waits until the visible page is bound to a T whose Name matches the item, so the
            // returned view model belongs to the page just opened, not the one before it.
            AppHarness.WaitFor(() => Phone.VisiblePage?.BindingContext is T vm && vm.Name == item.Name, route);
            return (T)Phone.VisiblePage.BindingContext;
        }

        /// <summary>
        /// Each execution is one 10 s step forward; the commands act only while playing, as the
        /// pause test checks.
        /// </summary>
        static void Forward(MusikBaseViewModel vm, int times)
        {
            for (var i = 0; i < times; i++)
                vm.ForwardCommand.Execute(null);
        }

        /// <summary>Plays 20 s, still playing, then steps past 25 s, where the rights check stops the player.</summary>
        static void PlayUntilTheRightsCheckStops(MusikBaseViewModel vm)
        {
            // Starts playback, reaches 20 s (still under 25 s) and asserts it still plays; the
            // third step reaches 30 s, where the player must stop and the state machine must be at
            // Stop.
            vm.PausePlayCommand.Execute(null);
            Forward(vm, 2);
            Assert.Equal(MediaPlayerState.Playing, Player.State);
            Forward(vm, 1);
            AppHarness.WaitFor(() => Player.State == MediaPlayerState.Stopped, "the stop");
            Assert.Equal(PlayerState.Machine.Stop, PlayerState.State);
        }

        /// <summary>
        /// Stream is not System.IO.Stream, which is never imported; the file writes its System.IO
        /// types out in full. Result blocks until the store has answered.
        /// </summary>
        static List<Stream> StoredStreams(Services.MockDataStore ds) =>
            ((IEnumerable<Stream>)ds.GetItemsAsync(false, typeof(Stream)).Result).ToList();

        /// <summary>
        /// With a plan in force, 50 s of listening is counted once, on the piste and on its titre,
        /// and stored once.
        /// </summary>
        [Fact]
        public void APlanInForceCountsOneStreamPast30SecondsAndNextMovesOn()
        {
            SignedIn(-1, 10);
            var titre = SeedTitre("un.mp3", "deux.mp3");
            var vm = Open<PlaylistViewModel>("PlaylistPage", titre);
            var first = vm.Pistes[0];

            vm.PlayPisteCmd.Execute(first);
            AppHarness.WaitFor(() => PlayerState.State == PlayerState.Machine.Playing, "playing");
            Assert.Equal(2, Player.Queue.Count);
            Assert.Equal(first.Id, PlayerState.CurrentPiste.Id);

            // Four steps bring it to 40 s; the fifth, at 50 s, must still find the player playing,
            // because the plan lets it go past the 25 s check.
            Forward(vm, 4);
            Forward(vm, 1);
            Assert.Equal(MediaPlayerState.Playing, Player.State);
            Assert.False(vm.ShowForfaitView);
            Assert.Equal(1, PlayerState.CurrentPiste.Streams);
            Assert.Equal(1, PlayerState.CurrentPiste.GetCurrentTitre().Streams);
            // The stored count is awaited because it may be written after the in-memory counters.
            AppHarness.WaitFor(() => h.Store.GetStreamsCountAsync(first).Result == 1, "the stored stream");
            Assert.Contains("un.mp3 ( 1 streams )", vm.Encours);

            vm.NextCommand.Execute(null);
            Assert.Equal(1, Player.Queue.CurrentIndex);
            Assert.Equal(vm.Pistes[1].Id, PlayerState.CurrentPiste.Id);
            // The stream of the track left is written again with its whole span.
            AppHarness.WaitFor(() => StoredStreams(h.Store).Single().SpanTime >= TimeSpan.FromSeconds(50), "the updated stream");

            // The end of the last item of the queue stops the state machine.
            vm.NextCommand.Execute(null);
            Assert.Equal(PlayerState.Machine.Stop, PlayerState.State);
            Assert.Equal("play.png", vm.PausePlayImgUrl);
        }

        /// <summary>
        /// Two steps forward and one back leave 10 s; the range allows for real time that passes
        /// while the test runs.
        /// </summary>
        [Fact]
        public void ThePlayButtonAndTheBarPauseAndResumeAndStepsOnlyMoveWhilePlaying()
        {
            SignedIn(-1, 10);
            var titre = SeedTitre("seul.mp3");
            var vm = Open<TitreViewModel>("TitrePage", titre);

            vm.PausePlayCommand.Execute(null);
            Assert.Equal(PlayerState.Machine.Playing, PlayerState.State);
            Assert.Equal("PAUSE", vm.PlayString);
            Forward(vm, 2);
            vm.BackwardCommand.Execute(null);
            Assert.InRange(Player.Position.TotalSeconds, 10, 15);

            vm.PausePlayBarCommand.Execute(null);
            Assert.Equal(PlayerState.Machine.Pause, PlayerState.State);
            Assert.Equal(MediaPlayerState.Paused, Player.State);
            var paused = Player.Position;
            // While paused, neither forward steps nor Previous may move the position.
            Forward(vm, 3);
            vm.PreviousCommand.Execute(null);
            Assert.Equal(paused, Player.Position);

            vm.PausePlayCommand.Execute(null);
            Assert.Equal(PlayerState.Machine.Playing, PlayerState.State);
            Assert.Equal(MediaPlayerState.Playing, Player.State);
            Assert.True(Player.Position >= paused);
        }

        [Fact]
        public void NoUserIsStoppedPast25SecondsWithoutThePlanView()
        {
            // The user and token exist, but the email is cleared so no current user is loaded.
            AppHarness.SignUp("ana@example.com");
            AppHarness.StoreToken("ana@example.com");
            // A token kept without its email: the shell opens but no user is loaded.
            Preferences.Set("Email", "");
            var titre = SeedTitre("seul.mp3");
            var vm = Open<TitreViewModel>("TitrePage", titre);
            Assert.Null(TelrovoDataStore.CurrentUser);

            PlayUntilTheRightsCheckStops(vm);
            Assert.False(vm.ShowForfaitView);
            Assert.StartsWith("Vous n'êtes pas identifié", vm.Encours);
            Assert.Empty(StoredStreams(h.Store));
        }

        /// <summary>
        /// Three plan states all count as not in force: no plan, a plan that ended (-10 to -1 days)
        /// and a plan not yet started (1 to 10 days).
        /// </summary>
        [Theory]
        [InlineData(null, null)]
        [InlineData(-10, -1)]
        [InlineData(1, 10)]
        public void WithoutAPlanInForceASignedInUserIsStoppedPast25SecondsWithThePlanView(int? startDays, int? endDays)
        {
            SignedIn(startDays, endDays);
            var titre = SeedTitre("seul.mp3");
            var vm = Open<TitreViewModel>("TitrePage", titre);

            PlayUntilTheRightsCheckStops(vm);
            Assert.True(vm.ShowForfaitView);
            // A listen stopped by the check is not counted, even when a step jumps past 30 s.
            Assert.Equal(0, PlayerState.CurrentPiste.Streams);
            // Leaves time for any stream write in flight before asserting that none was stored.
            System.Threading.Thread.Sleep(300);
            Assert.Empty(StoredStreams(h.Store));
        }

        [Fact]
        public void ASecondPlayWhileStartingIsDropped()
        {
            SignedIn(-1, 10);
            var first = new WebRadio { Name = "Radio Un", FluxUrl = "http://127.0.0.1/un.mp3" };
            var second = new WebRadio { Name = "Radio Deux", FluxUrl = "http://127.0.0.1/deux.mp3" };
            h.Store.AddAsync(first).Wait();
            h.Store.AddAsync(second).Wait();
            h.Start();
            AppHarness.WaitForPage<Views.MusiquesPage>();
            Shell.Current.GoToAsync("//RadioPage").Wait();
            var vm = (RadioViewModel)AppHarness.WaitForPage<Views.RadioPage>().BindingContext;
            Assert.Equal(2, vm.WebRadios.Count);

            // The second radio is tapped while the first one is still connecting.
            var taps = 0;
            // Only the first item change fires the second tap, while the state machine is still
            // Starting. A taps count of 1 at the end shows the dropped tap raised no item change
            // of its own.
            Player.MediaItemChanged += (s, e) =>
            {
                if (taps++ == 0)
                {
                    Assert.Equal(PlayerState.Machine.Starting, PlayerState.State);
                    vm.PlayCommand.Execute(vm.WebRadios.Single(r => r.Name == second.Name));
                }
            };
            vm.PlayCommand.Execute(vm.WebRadios.Single(r => r.Name == first.Name));

            AppHarness.WaitFor(() => PlayerState.State == PlayerState.Machine.Playing, "playing");
            Assert.Equal(1, taps);
            // The queue holds only the first radio, so the second tap replaced nothing.
            Assert.Equal(first.FluxUrl, Player.Queue.Single().MediaUri);
            Assert.Equal(first.Name, PlayerState.CurrentPlaying.Name);
        }

        [Fact]
        public void AThreePisteTitrePlaysItsPistesInTurnEachNamedFromItsStartAndStopsAfterTheLast()
        {
            SignedIn(-1, 10);
            // Three 0.9 s WAV files are played to their end in real time.
            var vm = Open<PlaylistViewModel>("PlaylistPage", SeedWavTitre(0.9, "un.wav", "deux.wav", "trois.wav"));
            var named = new List<string>();
            // Records the displayed name at each item change, to check that the name follows each
            // new item.
            Player.MediaItemChanged += (s, e) => named.Add(vm.Encours);

            vm.PausePlayCommand.Execute(null);
            Assert.Equal("un.wav ( 0 streams )", vm.Encours);

            AppHarness.WaitFor(() => PlayerState.State == PlayerState.Machine.Stop, "the end of the titre");
            // The first recorded name is left out; the next two must be the second and third
            // pistes, each with 0 streams, since every piste ends before 30 s. Index 2 is the last
            // of the three.
            Assert.Equal(new[] { "deux.wav ( 0 streams )", "trois.wav ( 0 streams )" }, named.Skip(1));
            Assert.Equal(MediaPlayerState.Stopped, Player.State);
            Assert.Equal(2, Player.Queue.CurrentIndex);
        }

        [Fact]
        public void ARadioStartedOrRestartedAfterAPisteStoresNoStreamAndIsNamed()
        {
            // A titre plays first, so the radio starts while a piste is loaded.
            SignedIn(-1, 10);
            var titre = SeedTitre("seul.mp3");
            h.Store.AddAsync(new WebRadio { Name = "Radio Un", FluxUrl = "http://127.0.0.1/un.mp3" }).Wait();
            Open<TitreViewModel>("TitrePage", titre).PausePlayCommand.Execute(null);
            Shell.Current.GoToAsync("//RadioPage").Wait();
            var vm = (RadioViewModel)AppHarness.WaitForPage<Views.RadioPage>().BindingContext;

            // Tapped, then tapped again while it plays: 40 s each time.
            for (var tap = 0; tap < 2; tap++)
            {
                // The radio is shown by its own name, and 40 s per tap crosses 30 s, yet no stream
                // may be stored for a radio.
                vm.PlayCommand.Execute(vm.WebRadios.Single());
                Assert.Equal("Radio Un", vm.PlayingName);
                Assert.StartsWith("Radio Un", vm.Encours);
                Forward(vm, 4);
            }
            System.Threading.Thread.Sleep(300);
            Assert.Empty(StoredStreams(h.Store));
        }

        [Fact]
        public void OnArtistePagePausePausesAfterNextAndAReplayListensToThePisteThePlayerIsOn()
        {
            SignedIn(-1, 10);
            // The titre is linked to the artiste as principal contributor and updated in the
            // store, so the artiste page lists its 1.5 s pistes a.wav and b.wav.
            var titre = SeedWavTitre(1.5, "a.wav", "b.wav");
            var koffi = new Artiste { Name = "Koffi" };
            h.Store.AddAsync(koffi).Wait();
            titre.Add(CatalogueTests.Contrib(koffi, Contribution.Principal));
            h.Store.UpdateAsync(titre).Wait();
            var vm = Open<ArtisteViewModel>("ArtistePage", koffi);

            // Play, then Next onto b.wav; the second PausePlay must pause, not restart.
            vm.PausePlayCommand.Execute(null);
            vm.NextCommand.Execute(null);
            vm.PausePlayCommand.Execute(null);
            Assert.Equal(PlayerState.Machine.Pause, PlayerState.State);
            Assert.Equal(MediaPlayerState.Paused, Player.State);

            // Resumed, the queue ends on its last piste; played again, that piste is the one listened to.
            vm.PausePlayCommand.Execute(null);
            AppHarness.WaitFor(() => PlayerState.State == PlayerState.Machine.Stop, "the end of the queue");
            vm.PausePlayCommand.Execute(null);
            Assert.Equal("b.wav", PlayerState.CurrentPiste.Name);
            Assert.StartsWith("b.wav", vm.Encours);
        }

        [Fact]
        public void APisteTappedOnPlaylistPageWhileAnotherTitrePlaysIsTheOneHeard()
        {
            SignedIn(-1, 10);
            var autre = SeedTitre("x1.mp3", "x2.mp3");
            var titre = SeedTitre("y1.mp3", "y2.mp3");
            // The other titre is playing when the second titre's playlist page opens.
            Open<PlaylistViewModel>("PlaylistPage", autre).PausePlayCommand.Execute(null);
            var vm = Open<PlaylistViewModel>("PlaylistPage", titre);

            // Tapping the second piste must replace the queue, so the player's current item is y2
            // and not an item of the playing titre.
            vm.PlayPisteCmd.Execute(vm.Pistes[1]);
            Assert.Equal("http://127.0.0.1/y2.mp3", Player.Queue.Current.MediaUri);
            Assert.Equal("y2.mp3", PlayerState.CurrentPiste.Name);
        }

        [Fact]
        public void NextOnAnItemThatNoPisteMatchesNamesItByItsTitle()
        {
            SignedIn(-1, 10);
            // The queue writes "exampleï" as xn--example-uza (GetSongsUrl), so no piste matches the second item.
            var vm = Open<PlaylistViewModel>("PlaylistPage", SeedTitre("un.mp3", "exampleï.mp3"));

            vm.PausePlayCommand.Execute(null);
            // No piste matches the second queue item, so the displayed name comes from the item's
            // title.
            vm.NextCommand.Execute(null);
            Assert.Equal(1, Player.Queue.CurrentIndex);
            Assert.Equal("xn--example-uza.mp3", vm.Encours);
        }

        [Fact]
        public void NoUserIsStoppedPast25SecondsOnAnItemThatNoPisteMatches()
        {
            AppHarness.SignUp("ana@example.com");
            AppHarness.StoreToken("ana@example.com");
            Preferences.Set("Email", "");
            // The rights check still stops the listen and shows the sign-in message, even though
            // no piste matches the item.
            var vm = Open<TitreViewModel>("TitrePage", SeedTitre("exampleï.mp3"));

            PlayUntilTheRightsCheckStops(vm);
            Assert.StartsWith("Vous n'êtes pas identifié", vm.Encours);
        }

        [Fact]
        public void TheRightsCheckStopsOnTheMainThreadOfTheStepPast25Seconds()
        {
            // Signed in without a plan, so the check shows the plan view.
            SignedIn();
            var vm = Open<TitreViewModel>("TitrePage", SeedTitre("seul.mp3"));
            // The steps are taps, on the main thread; the plan view is shown there, not from a worker.
            var main = Environment.CurrentManagedThreadId;
            int? shownOn = null;
            // Records the thread on which ShowForfaitView changes, to compare it with the test
            // thread that ran the taps.
            vm.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(vm.ShowForfaitView)) shownOn = Environment.CurrentManagedThreadId; };

            PlayUntilTheRightsCheckStops(vm);
            Assert.Equal(main, shownOn);
        }
    }
}
