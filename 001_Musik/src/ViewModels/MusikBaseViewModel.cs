/*
 * Base view model for the music pages that drives one shared media player through
 * CrossMediaManager and keeps all playback status in static PlayerState members, so every page
 * sees the same state. Commands move that state between Stop, Starting, Playing and Pause.
 * PlayAsync builds a queue and a map from lower-cased file names to Piste objects. Player events,
 * subscribed on appearing and removed on disappearing (Android only), use that map to open and
 * close Stream listen records, count a listen past 30 s, stop playback past 25 s without valid
 * rights, and refresh the bound display properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using IxtaRo.ViewModels;
using IxtaRo.Models;
using IxtaRo.Services;
using Musik.Models;
using Musik.Services;
using Musik.Views;
using MediaManager;
using MediaManager.Library;
using System.Collections;
using MediaManager.Media;
using Stream = Musik.Models.Stream;
using MediaManager.Playback;
using PositionChangedEventArgs = MediaManager.Playback.PositionChangedEventArgs;
using Musik.Helpers;

namespace Musik.ViewModels
{
    /// <summary>
    /// Subclasses override OnMediaFinished and call the protected playback methods. Because the
    /// player status is static, two instances of this class act on the same PlayerState.
    /// </summary>
    public class MusikBaseViewModel : TelrovoBaseViewModel
    {
        public static PlayerState _player;
        string _encours;
        /// <summary>
        /// Status line shown to the user. It holds a loading message while a queue starts, then the
        /// current track name with its listen count, or a notice when playback is stopped.
        /// </summary>
        public string Encours { get { return _encours; } set { SetProperty(ref _encours, value); } }



        bool _ShowForfaitView;

        /// <summary>
        /// True when the streaming plan view must be shown. That happens on appearing with a plan
        /// outside its dates, or when StopAndPromptForfaitAsync is called with prompt set.
        /// </summary>
        public bool ShowForfaitView { get { return _ShowForfaitView; } set { SetProperty(ref _ShowForfaitView, value); } }


        string _name;
        string _namePlaying;
        string _artistesPlaying;
        string _description;
        string _imageUrl;
        string _playingimageUrl;
        string _artistesnames;
        string _formatDuDisque;
        string _dateofrelease;
        string _pistesandduration;
        string _copyrights;
        string _playstring;
        bool _isadministrationprofil;
        bool _TelrovoDebug;
        public string Name { get { return _name; } set { SetProperty(ref _name, value); } }
        /// <summary>
        /// The Playing* properties describe the item the player is on, for the player bar. They are
        /// filled from PlayerState.CurrentPiste or CurrentPlaying by the Set*Properties methods
        /// below.
        /// </summary>
        public string PlayingName { get { return _namePlaying; } set { SetProperty(ref _namePlaying, value); } }
        public string PlayingArtistes { get { return _artistesPlaying; } set { SetProperty(ref _artistesPlaying, value); } }

        public string Description { get { return _description; } set { SetProperty(ref _description, value); } }

        public string ImageUrl { get { return _imageUrl; } set { SetProperty(ref _imageUrl, value); } }

        public string PlayingImageUrl { get { return _playingimageUrl; } set { SetProperty(ref _playingimageUrl, value); } }

        public string ArtistesNames { get { return _artistesnames; } set { SetProperty(ref _artistesnames, value); } }

        public string FormatDuDisque { get { return _formatDuDisque; } set { SetProperty(ref _formatDuDisque, value); } }

        public  string DateOfRelease { get { return _dateofrelease; } set { SetProperty(ref _dateofrelease, value); } }


        public string PistesAndDuration { get { return _pistesandduration; } set { SetProperty(ref _pistesandduration, value); } }

        public string Copyrights { get { return _copyrights; } set { SetProperty(ref _copyrights, value); } }

        /// <summary>
        /// "ECOUTE" when the card's button would start or resume, "PAUSE" when the card's item is
        /// the one playing.
        /// </summary>
        public string PlayString { get { return _playstring; } set { SetProperty(ref _playstring, value); } }


        /// <summary>
        /// Set only in the constructor, and only when a user is signed in.
        /// </summary>
        public bool IsAdministrationProfil { get { return _isadministrationprofil; } set { SetProperty(ref _isadministrationprofil, value); } }


        public bool TelrovoDebug { get { return _TelrovoDebug; } set { SetProperty(ref _TelrovoDebug, value); } }





        /// <summary>
        /// PlayCommand, PartageCommand, TelechargerCommand and ActiverForfaitStreamingCommand are
        /// not assigned in this class, so they stay null unless a subclass sets them.
        /// </summary>
        public Command ForwardCommand { get; set; }
        public Command BackwardCommand { get; set; }
        public Command PausePlayCommand { get; set; }
        public Command PartageCommand { get; set; }
        public Command PlayCommand { get; set; }
        public Command PreviousCommand { get; set; }
        public Command NextCommand { get; set; }
        public Command ParametresCommand { get; set; }
        public Command PausePlayBarCommand { get; set; }
        public Command DonneUnCoeurCommand { get; set; }
        public Command TelechargerCommand { get; set; }

        public Command ActiverForfaitStreamingCommand { get; set; }

        private double _progressbarposition;
        /// <summary>
        /// Fraction of the track played, from 0 to 1. The position handler writes it only while
        /// IsPlayerVisible is false.
        /// </summary>
        public double ProgressBarPosition { get { return _progressbarposition; } set { SetProperty(ref _progressbarposition, value); } }

        private double _playingprogressbarposition;
        public double PlayingProgressBarPosition { get { return _playingprogressbarposition; } set { SetProperty(ref _playingprogressbarposition, value); } }

        private string _pauseplayurl;
        /// <summary>
        /// Holds an image file name that the Set*Properties methods switch between play, pause and
        /// waiting icons for the page's card.
        /// </summary>
        public string PausePlayImgUrl { get { return _pauseplayurl; } set { SetProperty(ref _pauseplayurl, value); } }


        private string _playingpauseplayurl;
        public string PlayingPausePlayUrl { get { return _playingpauseplayurl; } set { SetProperty(ref _playingpauseplayurl, value); } }

        private string _titreendtime;
        /// <summary>
        /// Remaining time in mm:ss. TitreStartTime below holds the elapsed time in the same format.
        /// </summary>
        public string TitreEndTime { get { return _titreendtime; } set { SetProperty(ref _titreendtime, value); } }


        private string _titrestarttime;
        public string TitreStartTime { get { return _titrestarttime; } set { SetProperty(ref _titrestarttime, value); } }

        /// <summary>
        /// Starts true. PlayAsync sets it from its argument, and SetPlayerProperties hides it when
        /// the selected item is the one playing or nothing plays. While it is false, the page draws
        /// progress itself through ProgressBarPosition.
        /// </summary>
        private bool _isplayervisible = true;

        public bool IsPlayerVisible { get { return _isplayervisible; } set { SetProperty(ref _isplayervisible, value); } }


        /// <summary>
        /// Called at the end of every MediaItemFinished event, after any open listen record has
        /// been saved. It does nothing here.
        /// </summary>
        public virtual void OnMediaFinished()
        {

        }

        /// <summary>
        /// Order matters. Handlers are attached before the display is rebuilt from PlayerState, so
        /// events raised from then on reach this page. The plan check comes last.
        /// </summary>
        public override void OnAppearing()
        {


            // DataStore must be a MockDataStore, or the cast throws InvalidCastException.
            MockDataStore ds = (MockDataStore)DataStore;
            base.OnAppearing();
            SetMediaPlayerHandlers(false);
            SetPlayerProperties();
           


            DateTime dt = DateTime.Now;

            // With no plan loaded, ShowForfaitView keeps its value, which is false from the
            // constructor. A plan whose End has passed, or whose Start is still ahead, shows the
            // plan view.
            if (ds.myStreamingForfait != null)
            {
                if (dt < ds.myStreamingForfait.Start || dt > ds.myStreamingForfait.End)
                {
                    //stop and ask for actbbvation
                    ShowForfaitView = true;
                }
                else
                {
                    ShowForfaitView = false;
                }
            }


        }


        public override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removes the handlers added in OnAppearing, so a page that is not shown no longer
            // changes shared state on player events.
            UnsetMediaPlayerHandlers(false);
        }

        /// <summary>
        /// Wires the commands to their handlers and reads the current user's profile once. A user
        /// who signs in later does not change IsAdministrationProfil on this instance.
        /// </summary>
        public MusikBaseViewModel()
        {
            ShowForfaitView = false;
             
            ParametresCommand = new Command(OnParametres);
            PausePlayCommand = new Command(OnPausePlay);
            PausePlayBarCommand = new Command(OnPausePlayBar);
            ForwardCommand = new Command(OnForward);
            BackwardCommand = new Command(OnBackward);
            PreviousCommand = new Command(OnPrevious);
            NextCommand = new Command(OnNext);

            DonneUnCoeurCommand = new Command(OnDonneUnCoeur);

            if (TelrovoDataStore.CurrentUser != null)
            {
                // Exact, case-sensitive comparison, so only the profile string "Administrateur"
                // gives administration rights.
                if (TelrovoDataStore.CurrentUser.Profil == "Administrateur")
                {
                    IsAdministrationProfil = true;
                }
                else
                {
                    IsAdministrationProfil = false;
                }

            }

            TelrovoDebug = false;

        }

        async protected void OnDonneUnCoeur()
        {
            // Placeholder reply for the heart button. It only shows an alert.
            await DisplayAlertAsync("Patientez encore un peu, vous aller bientôt pouvoir donner des coeurs");
        }

        async protected void OnParametres()
        {
            // Opens the settings page modally over the current main page.
            await Application.Current.MainPage.Navigation.PushModalAsync(new ParametresPage());
        }

       


        protected void SetMediaPlayerHandlers(bool bErase = false)
        {
            // Player events are used only on Android. On other platforms there are no position,
            // change or finish updates, so no listen counting and no rights check.
            if (Device.RuntimePlatform == "Android")
            {

                // Each call adds the three handlers again. It must be balanced by
                // UnsetMediaPlayerHandlers, or each event would run its handler twice.
                CrossMediaManager.Current.PositionChanged += Current_PositionChanged;
                CrossMediaManager.Current.MediaItemFinished += Current_MediaItemFinished;
                CrossMediaManager.Current.MediaItemChanged += Current_MediaItemChanged;
            }
         
        }

        protected  void UnsetMediaPlayerHandlers(bool bErase = false)
        {

            if (Device.RuntimePlatform == "Android")
            {
                
                CrossMediaManager.Current.PositionChanged -= Current_PositionChanged;
                CrossMediaManager.Current.MediaItemFinished -= Current_MediaItemFinished;
                CrossMediaManager.Current.MediaItemChanged -= Current_MediaItemChanged;
            }


        }

        /// <summary>
        /// Used after a pause. It resets the play icons and label but leaves the playing name,
        /// image and artists as they were.
        /// </summary>
        void SetCurrentPauseProperties()
        {

       

            
            PlayingPausePlayUrl = "playblanc.png";
            PausePlayImgUrl = "play.png";
            PlayString = "ECOUTE";


        }

        void SetCurrentStopProperties()
        {

            // Prefers the current track (CurrentPiste) over the queued item, so the bar keeps
            // showing the last track heard.
            MockDataStore ds = (MockDataStore)DataStore;
            //if titre is playing
            if (PlayerState.CurrentPiste != null) {

                PlayingName = PlayerState.CurrentPiste.Name;
                PlayingImageUrl = PlayerState.CurrentPiste.ImageUrl;
                // The "as" cast gives null when CurrentPlaying is not exactly a Titre, for example
                // an Artiste or a WebRadio.
                PlayingArtistes = ds.BuildArtistesNames(PlayerState.CurrentPiste,PlayerState.CurrentPlaying as Titre);
                
            } else if (PlayerState.CurrentPlaying != null)
            {
                PlayingName = PlayerState.CurrentPlaying.Name;
                PlayingImageUrl = PlayerState.CurrentPlaying.ImageUrl;
                PlayingPausePlayUrl = "playblanc.png";
                PlayingArtistes = "";

                // An exact type test, so a subclass of Titre gets no artist names.
                if (PlayerState.CurrentPlaying.GetType() == typeof(Titre))
                {
                    PlayingArtistes = ds.BuildArtistesNames((Titre)PlayerState.CurrentPlaying);
                }
                
            }

            // Runs whatever the branch above, so both buttons show "play" after a stop.
            PlayingPausePlayUrl = "playblanc.png";
            PausePlayImgUrl = "play.png";
            PlayString = "ECOUTE";

        }

        void SetCurrentPlayingProperties()
        {

            MockDataStore ds = (MockDataStore)DataStore;

            // Reference equality. The card shows pause only when the page's selected item is the
            // one playing; another card offers play.
            if (PlayerState.CurrentSelected == PlayerState.CurrentPlaying)
            {
                PausePlayImgUrl = "pause.png";
                PlayString = "PAUSE";
            }
            else
            {
                PausePlayImgUrl = "play.png";
                PlayString = "ECOUTE";
            }

         
            
            
            
            // The bar always shows pause while playing, whatever is selected.
            PlayingPausePlayUrl = "pauseblanc.png";
             
            // Track data wins over the queued item. Artist names are built from the track and the
            // titre the track belongs to.
            if (PlayerState.CurrentPiste != null)
            {
                PlayingName = PlayerState.CurrentPiste.Name;
                PlayingImageUrl = PlayerState.CurrentPiste.ImageUrl;
                PlayingArtistes = ds.BuildArtistesNames(PlayerState.CurrentPiste, PlayerState.CurrentPiste.GetCurrentTitre());
                PlayingImageUrl = PlayerState.CurrentPiste.ImageUrl;
            }
            else if (PlayerState.CurrentPlaying != null)
            {
                PlayingName = PlayerState.CurrentPlaying.Name;
                PlayingImageUrl = PlayerState.CurrentPlaying.ImageUrl;
                PlayingArtistes = "";

                if (PlayerState.CurrentPlaying.GetType() == typeof(Titre))
                {
                    PlayingArtistes = ds.BuildArtistesNames((Titre)PlayerState.CurrentPlaying);
                }
            }

            // While a queue is still starting, the card shows a waiting icon even when another
            // item is selected.
            if (PlayerState.State == PlayerState.Machine.Starting)
        {
                PausePlayImgUrl = "playwaiting.png";
            }


        }


        /// <summary>
        /// Starts playback of a Titre, Artiste or WebRadio. It moves the shared state to Starting,
        /// then to Playing, and leaves it in Stop if anything throws. bPlayerVisible decides
        /// whether the player bar shows during playback. The OnPausePlay command passes false, and
        /// the bar command passes true.
        /// </summary>
        protected async Task PlayAsync(TelrovoItem item, bool bPlayerVisible = false)
        {
            MockDataStore ds = (MockDataStore)DataStore;

            IsBusy = true;

            IsPlayerVisible = bPlayerVisible;

            try
            {

                // A second request that arrives while a queue is starting is dropped, so two
                // queues are never built at once.
                if (PlayerState.State == PlayerState.Machine.Starting )
                {

                    IsBusy = false;
                    // if already in the process of starting something else return silently
                    return;

             
                }

                // A paused player is stopped before a new queue is started or the old one is
                // replayed.
                if (PlayerState.State == PlayerState.Machine.Starting || PlayerState.State == PlayerState.Machine.Pause)
                {
                    await CrossMediaManager.Current.Stop();

                    
                }

                // Marks the start. Until the state leaves Starting, other calls to PlayAsync
                // return at once.
                PlayerState.State = PlayerState.Machine.Starting;

                // Replaying the same item resumes the existing queue instead of rebuilding it. The
                // listen opened is that of the item the player is on, when PlaylistItems has it.
                if (PlayerState.LastPlaying == item)
                {
                    // Media already in the media list, reused it 

                    await CrossMediaManager.Current.Play();

                    // Queue items are looked up by lower-cased file name, the same key form used
                    // when the map is filled below.
                    PlayerState.PlaylistItems.TryGetValue(CrossMediaManager.Current.Queue.Current.FileName.ToLower(), out Piste p);

                    if  (p != null)
                    {
                        // Saves the previous listen record and opens a new one for the track being
                        // resumed.
                        StartNewStream(p);

                        Encours = p.Name +" ( "+ p.Streams.ToString()+" streams )";

                    }


                } else { 
                   


                // The map is rebuilt for each new item. Entries from an earlier queue would
                // otherwise be matched against the new one.
                PlayerState.PlaylistItems.Clear();

                if (item.GetType() == typeof(Titre))
                {
                    Titre t = (Titre)item;


                    // One URL per song. A titre with 12 songs gives 12 queue entries and the
                    // plural loading message.
                    List<string> playlist = t.GetSongsUrl();

                    PlayingArtistes = ds.BuildArtistesNames(t);

                    if (playlist.Count > 1)
                    {
                        Encours = "Chargement des titres de " + t.Name + " et vérification des droits associés";
                    } else
                    {
                        Encours = "Chargement du titre " + t.Name + " et vérification des droits associés";
                    }
                        

                    // Replaces the player's queue with these URLs and starts the first one.
                    await CrossMediaManager.Current.Play(playlist);

                    // After the loop, LastMediaItem is the last item of the queue.
                    // Current_MediaItemFinished compares against it to detect the end of the whole
                    // queue.
                    foreach     (IMediaItem mi in CrossMediaManager.Current.Queue)
                    {
                       string url = mi.FileName.ToLower();

                            Piste piste = t.GetPisteBySongUrl(url);
                            if (piste != null) { 
                                // The indexer, not Add, so an album that lists the same song twice
                                // keeps one entry for it.
                                PlayerState.PlaylistItems[url] = piste;
                            }

                        PlayerState.LastMediaItem = mi;


                    }
                }
                else if (item.GetType() == typeof(Artiste))
                {
                    // Same steps as for a titre, over all songs of the artist.
                    Artiste a= (Artiste)item;

                    List<string> playlist = a.GetSongsUrl();
                    Encours = "Chargement des titres de l'artiste " + a.Name + " et vérification des droits associés";

                    IsBusy = true;
                    await CrossMediaManager.Current.Play(playlist);

                    IsBusy = false;

                    foreach (IMediaItem mi in CrossMediaManager.Current.Queue)
                    {
                        string url = mi.FileName.ToLower();

                        Piste piste = a.GetPisteBySongUrl(url);
                        if (piste != null)
                        {
                            PlayerState.PlaylistItems[url] = piste;
                        }

                        PlayerState.LastMediaItem = mi;


                    }
                }
                else if (item.GetType() == typeof(WebRadio))
                {
                    WebRadio radio = (WebRadio)item;
                    Encours = "Connexion à la radio " + radio.Name + " et vérification des droits associés";

                    IsBusy = true;
                    // A radio is a single stream. The returned media item is the only queue entry
                    // and so also the last one.
                    IMediaItem mi = await CrossMediaManager.Current.Play(radio.FluxUrl);

                        IsBusy = false;
                        // This Piste is built on the spot with no Id and no titre. It only gives
                        // the radio's name and image to the bar and the map.
                        Piste piste = new Piste()
                    {
                        Name = radio.Name,
                        SongUrl = radio.FluxUrl,
                        ImageUrl = radio.ImageUrl


                    };

                        // The listen is opened here, because the track-change event may not find
                        // this entry in time.
                        PlayerState.PlaylistItems[mi.FileName.ToLower()] = piste;
                        StartNewStream(piste);
                        Encours = piste.Name;


                    PlayerState.LastMediaItem = mi;


                    }

                    // The player may announce the first item before the map above is filled, so its
                    // listen is opened and named here, as for a replay.
                    if (item.GetType() != typeof(WebRadio) && PlayerState.PlaylistItems.Count > 0)
                    {
                        Piste p = PlayerState.PlaylistItems.ElementAt(0).Value;
                        StartNewStream(p);
                        Encours = p.Name + " ( " + p.Streams.ToString() + " streams )";
                    }
                    }



                // Reached only when no exception was thrown. The item becomes both the one playing
                // and the one a later replay is compared with.
                PlayerState.State = PlayerState.Machine.Playing;
                PlayerState.CurrentPlaying = item ;
                PlayerState.LastPlaying = item;


                // Refreshes the card and bar icons and the playing name for the new state.
                SetCurrentPlayingProperties();
                    
                }
            
            catch (Exception)
                {



                // Any failure (network, player, store) is swallowed. The state is set back to Stop
                // only if the start had not already moved it on, so commands work again.
                if (PlayerState.State == PlayerState.Machine.Starting)
                {

                    PlayerState.State = PlayerState.Machine.Stop;

                }
            }


            // Also reached after a failure. The early return above clears IsBusy itself.
            IsBusy = false;
        }

       





        /// <summary>
        /// Rebuilds the bound display from the shared PlayerState when a page appears, since
        /// another page may have changed it.
        /// </summary>
        protected void SetPlayerProperties()
        {
    
 
            
            // With nothing selected, Encours keeps its previous text.
            if (PlayerState.CurrentSelected != null) {
                Encours = PlayerState.CurrentSelected.Name;
             }

            switch (PlayerState.State)
            {

                case PlayerState.Machine.Starting:
                case PlayerState.Machine.Playing:
                    SetCurrentPlayingProperties();
                    break;

                case PlayerState.Machine.Stop:
                    SetCurrentStopProperties();
                    PlayerState.State = PlayerState.Machine.Stop;
                    break;
               
                case PlayerState.Machine.Pause:
                    SetCurrentPauseProperties();
                    PlayerState.State = PlayerState.Machine.Pause;
                    break;

            }


            // hide player backbar if the player is card selected
            if (PlayerState.CurrentSelected == PlayerState.CurrentPlaying
                || PlayerState.CurrentPlaying == null)
            {
                // The bar is only hidden here, never shown. It becomes visible again through
                // PlayAsync with bPlayerVisible set to true.
                IsPlayerVisible = false;
            }
        }

      


        /// <summary>
        /// Handler for the card button, which acts on the page's selected item. In Starting it does
        /// nothing.
        /// </summary>
        async protected void OnPausePlay()
        {

            switch (PlayerState.State)
            {


                // From Stop, plays the selected item with the bar hidden.
                case PlayerState.Machine.Stop:
                    {
                        await PlayAsync(PlayerState.CurrentSelected);
                    }
                    break;


                // From Pause, resumes the paused queue even if the page shows another item.
                case PlayerState.Machine.Pause:
                    {
                        await ResumeAsync();
                    }
                    break;

                // While playing, the button pauses its own item. For any other selected item, it
                // replaces the queue with that item.
                case PlayerState.Machine.Playing:
                    {
                        if (PlayerState.CurrentPlaying == PlayerState.CurrentSelected)
                        {
                            await PauseAsync();
                        }
                        else
                        {
                            await PlayAsync(PlayerState.CurrentSelected);
                        }

                    }
                    break;

            }

        }



        /// <summary>
        /// Handler for the player bar, which acts on CurrentPlaying rather than on the page's
        /// selection. In Starting it does nothing.
        /// </summary>
        async protected void OnPausePlayBar(object obj)
        {
            switch (PlayerState.State)
            {
                case PlayerState.Machine.Pause:
                    {
                        await ResumeAsync();
                    }
                    break;

                case PlayerState.Machine.Playing:
                    {
                        await PauseAsync();
                    }
                    break;


                case PlayerState.Machine.Stop:
                    {
                        // Replays the last item with the bar visible. Because LastPlaying equals
                        // it, PlayAsync resumes the existing queue instead of rebuilding it.
                        await PlayAsync(PlayerState.CurrentPlaying, true);
                    }
                    break;



            }

        }


        /// <summary>
        /// Moves within the current queue. The track-change event then opens a listen for the new
        /// track.
        /// </summary>
        protected async Task PreviousAsync()
        {

            await CrossMediaManager.Current.PlayPrevious();

        }

        protected async Task NextAsync()
        {
            await CrossMediaManager.Current.PlayNext();

        }


        /// <summary>
        /// The player is paused before the display and state change. If Pause throws, the state
        /// stays Playing.
        /// </summary>
        protected async Task PauseAsync()
        {

            await CrossMediaManager.Current.Pause();
            SetCurrentPauseProperties();
            PlayerState.State = PlayerState.Machine.Pause;

        }

        /// <summary>
        /// Resumes the same queue without opening a new listen record.
        /// </summary>
        protected async Task ResumeAsync()
        {
            await CrossMediaManager.Current.Play();

            SetCurrentPlayingProperties();
            PlayerState.State = PlayerState.Machine.Playing;


        }

        protected async Task StepForwardAsync()
        {
            await CrossMediaManager.Current.StepForward();
        }


        protected async Task StepBackwardAsync()
        {
            await CrossMediaManager.Current.StepBackward();
        }


        /// <summary>
        /// Jumps to a queue position, but only while playing. In any other state the call is
        /// ignored.
        /// </summary>
        protected async Task PlayAsync(int index)
        {

            if (PlayerState.State == PlayerState.Machine.Playing)
            {

                await CrossMediaManager.Current.PlayQueueItem(index);



            }



        }

        /// <summary>
        /// Seeks forward by the player's step size. Ignored unless playing.
        /// </summary>
        async protected void OnForward()
        {

            if (PlayerState.State == PlayerState.Machine.Playing)
            {
                await StepForwardAsync();

            }

        }

        /// <summary>
        /// Seeks back by the player's step size. Ignored unless playing.
        /// </summary>
        async protected void OnBackward() {

            if (PlayerState.State == PlayerState.Machine.Playing)
            {
                await StepBackwardAsync();

            }
        }


        /// <summary>
        /// Goes to the previous queue item. Ignored unless playing.
        /// </summary>
        async protected void OnPrevious()
        {

            if (PlayerState.State == PlayerState.Machine.Playing)
            {

                await PreviousAsync();


            }
        }

        /// <summary>
        /// Goes to the next queue item. Ignored unless playing.
        /// </summary>
        async protected void OnNext()
        {

            if (PlayerState.State == PlayerState.Machine.Playing)
            {

                await NextAsync();


            }
        }






        /// <summary>
        /// Stops the player, then shows the stop display and records Stop. An open listen record is
        /// not saved here.
        /// </summary>
        async protected Task StopAsync()
        {
            

            await CrossMediaManager.Current.Stop();
            SetCurrentStopProperties();
            PlayerState.State = PlayerState.Machine.Stop;

        }

        /// <summary>
        /// Used by the position handler when rights fail. prompt is true for a signed-in user
        /// without a valid plan and false for an anonymous user.
        /// </summary>
        async protected Task<bool> StopAndPromptForfaitAsync(bool prompt)
        {


            // Posted to the main thread from the position events, so the UI and state switch to Stop
            // there once the player has stopped.
            await CrossMediaManager.Current.Stop();
            
            SetCurrentStopProperties();
            PlayerState.State = PlayerState.Machine.Stop;
            if (prompt)
            {
                ShowForfaitView = true;
            }
            

            // Always gives true once the stop has completed.
            return await Task.FromResult(true);

        }
        


             /// <summary>
             /// Runs for every finished queue item. Only the last item of the queue moves the state
             /// to Stop and clears the times and progress. Earlier items leave the player running
             /// on to the next one.
             /// </summary>
             private void Current_MediaItemFinished(object sender, MediaItemEventArgs e)
        {

            MockDataStore ds = (MockDataStore)DataStore;

            // Reference comparison with the media item stored by PlayAsync.
            if (e.MediaItem == PlayerState.LastMediaItem)
            {

                SetCurrentStopProperties();
                TitreEndTime = "";
                TitreStartTime = "";
                ProgressBarPosition = 0.0;

                PlayerState.State = PlayerState.Machine.Stop;

                
            }

            if (PlayerState.CurrentStream != null)
            {
                // The record is copied to a local before the shared field is cleared, so the
                // background save works on this listen's record. The save is not awaited.
                Stream updatestream = PlayerState.CurrentStream;
                Task.Run<bool>(async () =>
                {


                    return await ds.UpdateAsync(updatestream);

                });


                PlayerState.CurrentStream = null;

            }

            // Subclass hook, called after the record is handed off, for every finished item.
            OnMediaFinished();
        }

        


        /// <summary>
        /// This closes the previous listen by saving its Stream record, then opens a new one for
        /// this track. A Stream record is only created for a signed-in user and a piste of a titre,
        /// so anonymous listens and radios are never recorded.
        /// </summary>
        void StartNewStream(Piste piste)

        {
            // Called on each track change. It blocks its caller until the listen count has been
            // read.
            MockDataStore ds = (MockDataStore)DataStore;

            if (PlayerState.CurrentStream != null)
            {
                Stream updatestream = PlayerState.CurrentStream;
                Task.Run<bool>(async () =>
                {
                    return await ds.UpdateAsync(updatestream);
                });
                PlayerState.CurrentStream = null;

            }

            // The new track becomes the current one even when no listen record is opened for it.
            PlayerState.CurrentPiste = piste;

            // we need accurately the count to be displayed ...
            var task = Task.Run<int>(async () => { return await ds.GetStreamsCountAsync(piste); });
            // Running the query through Task.Run lets its awaits continue on the thread pool. Wait
            // therefore blocks only the calling thread until the count returns, for example 41
            // listens.
            task.Wait();
            PlayerState.CurrentPiste.Streams = task.Result;

            if (TelrovoDataStore.CurrentUser != null && piste.GetCurrentTitre() != null)
            {

                // LimitRised starts false, so the position handler counts this listen once when it
                // passes 30 s. SpanTime is filled there on each tick.
                PlayerState.CurrentStream = new Stream()
                {

                    LimitRised = false,
                    UserId = TelrovoDataStore.CurrentUser.Id,
                    City = TelrovoDataStore.CurrentUser.LocCity,
                    Region = TelrovoDataStore.CurrentUser.LocRegion,
                    Country = TelrovoDataStore.CurrentUser.LocCountry,
                    PisteId = piste.Id,
                    Date = DateTime.Now


                };

            }
        }
        // Update UI
        private void Current_MediaItemChanged(object sender, MediaItemEventArgs e)
        {
            // Fired when the player moves to another queue item. It names the new track, opens its
            // listen record and refreshes the playing display.
            MockDataStore ds = (MockDataStore)DataStore;

            IMediaItem mediaItem = e.MediaItem;


            // Durations are shown only when the page's selected item is the one playing.
            if (PlayerState.CurrentSelected == PlayerState.CurrentPlaying)
            {
               TitreEndTime = CrossMediaManager.Current.Duration.ToString(@"mm\:ss");
               TitreStartTime = CrossMediaManager.Current.Position.ToString(@"mm\:ss");
            }

            // With an empty map, as after a start that found no pistes, nothing but the times is
            // updated.
            if (PlayerState.PlaylistItems != null && PlayerState.PlaylistItems.Count >0)
            {

                // An item whose file name is not in the map (no piste matched it) is named by its title.
                PlayerState.PlaylistItems.TryGetValue(mediaItem.FileName.ToLower(), out Piste piste);
                if (piste != null)
                {


                    // Closes the previous track's listen and opens one for this track, with its
                    // count read from the store.
                    StartNewStream(piste);

                    // A piste with no titre, such as a radio's, keeps the current item and names.
                    if (piste.GetCurrentTitre() != null)
                    {
                        // An artist's queue keeps the artist as the item playing.
                        if (PlayerState.CurrentPlaying?.GetType() != typeof(Artiste))
                            PlayerState.CurrentPlaying = piste.GetCurrentTitre();

                        Encours = piste.Name + " ( " + piste.Streams.ToString() + " streams )";
                        PlayingName = piste.Name + " ( " + piste.Streams.ToString() + " streams )";
                      
                        PlayingArtistes = ds.BuildArtistesNames(piste,piste.GetCurrentTitre());
                    }


                    // Rebuilds names and icons from the new CurrentPiste.
                    SetCurrentPlayingProperties();



                 


                }
                else
                {
                    // The player's display title is used for a file name with no entry in the map.
                    Encours = mediaItem.DisplayTitle;

                    PlayingName = mediaItem.DisplayTitle;
                    PlayingArtistes = "";


                }
            }


        }

        /// <summary>
        /// Mis à jour d'informations dans l'interface lors de la lecture d'un titre
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Current_PositionChanged(object sender, PositionChangedEventArgs e)
        {
            // Runs on every position tick. It checks playback rights, counts the listen once, and
            // updates the times and progress.
            MockDataStore ds = (MockDataStore)DataStore;

            // Zero while the player reports no duration. The progress ratio below is skipped in
            // that case.
            double dur = CrossMediaManager.Current.Duration.TotalSeconds;

            // t is the counting threshold and f the rights-check threshold.
            TimeSpan t = TimeSpan.FromSeconds(30);
            TimeSpan f = TimeSpan.FromSeconds(25);

            string s;

            

            // Remaining time. With a 3:40 track at 1:10, relativepos is 2:30 and s is "02:30". The
            // mm format keeps only the minutes part, so hours are dropped.
            TimeSpan relativepos = CrossMediaManager.Current.Duration - e.Position;
            s = relativepos.ToString(@"mm\:ss");

            // Past 25 s the playback rights are checked on every position tick. This is before the
            // 30 s counting threshold, so a listen stopped here is never counted (the handler returns,
            // even when a step jumps past 30 s). A user who is
            // not signed in is stopped without the plan prompt. A user whose plan has lapsed, or
            // who has no plan, is stopped and shown the plan view.
            if (e.Position > f)
            {

                // An anonymous user is stopped with no plan prompt. The handler does not return
                // here, so the counting and display code below still runs for this tick.
                if (TelrovoDataStore.CurrentUser == null)
                {

                    
                    // CurrentPiste is null while no listen was opened (no piste matched the queue).
                    Encours = "Vous n'êtes pas identifié, alors nous arrêtons la lecture de ( " + PlayerState.CurrentPiste?.Name + " )";
                    // The stop is posted to the main thread, because it changes bound properties
                    // and the shared state.
                    Device.BeginInvokeOnMainThread(async () => await StopAndPromptForfaitAsync(false));
                    
                } else if (ds.myStreamingForfait != null)
                {
                    

                    DateTime dt = DateTime.Now;

                    // A plan is valid only between Start and End inclusive. Outside that window
                    // the stop is posted with the plan prompt.
                    if (dt < ds.myStreamingForfait.Start || dt > ds.myStreamingForfait.End)
                    {
                       
                        //stop and ask for actbbvation
                        Device.BeginInvokeOnMainThread(async () => await StopAndPromptForfaitAsync(true));
                        return;
                    }



                }
                else
                {
                    // A signed-in user with no plan loaded is stopped and shown the plan view.
                    Device.BeginInvokeOnMainThread(async () => await StopAndPromptForfaitAsync(true));
                    return;
                    
                }
            }


            // A record exists only for a signed-in user on a catalogue track, so radios and
            // anonymous listens skip counting.
            if (PlayerState.CurrentStream != null)
            {
                // The record keeps the latest position, which is the listened span saved with the
                // record.
                PlayerState.CurrentStream.SpanTime = e.Position;



                // First tick past 30 s. LimitRised ensures the piste and titre counts rise by one
                // per listen, whatever later ticks arrive.
                if (e.Position > t)
                {
                    if (PlayerState.CurrentStream.LimitRised == false)
                    {
                        // increment track property
                        PlayerState.CurrentPiste.Streams = PlayerState.CurrentPiste.Streams + 1;
                        PlayerState.CurrentStream.LimitRised = true;
                            Titre titre = PlayerState.CurrentPiste.GetCurrentTitre();
                        // The titre's own total goes up by one as well, when the track belongs to
                        // one.
                        if (titre != null) titre.Streams = titre.Streams + 1;

                        // don't create a stream item if it only a brief pass over a track
                        if (PlayerState.CurrentStream.SpanTime > t)
                        {


                            // The record is added in the background without being awaited. It is
                            // added once, when the listen is counted.
                            Task.Run<bool>(() => ds.AddAsync(PlayerState.CurrentStream));
                        }

                        // The new count is shown at once. A piste at 41 listens now reads "Name (
                        // 42 streams )".
                        Encours = PlayerState.CurrentPiste.Name + " ( " + PlayerState.CurrentPiste.Streams.ToString() + " streams )";

                    }
                }


            }



            // Only the page whose card shows the playing item draws progress. That is the case
            // when the bar is hidden.
            if (!IsPlayerVisible)
            {
                TitreEndTime = s;

                if (dur != 0)
                {
                    // Elapsed seconds over total seconds. 90 s into a 180 s track gives 0.5.
                    ProgressBarPosition = (e.Position.TotalSeconds) / dur;
                    s = e.Position.ToString(@"mm\:ss");
                    TitreStartTime = s;
                }
            }



        }



    }





}
