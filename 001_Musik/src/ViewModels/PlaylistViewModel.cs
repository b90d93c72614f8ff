/*
 * Backs a page that shows one album or playlist. Shell sets TitreId from the navigation query, and
 * that starts LoadTitreById, which reads the titre from the data store and fills the track list,
 * the like icons, the player selection and the download switch label. The page then drives
 * commands for liking the titre or one track, playing a track, sharing, and opening the streaming
 * plan page. OnToggled handles the download switch: it prices the titre from its track count, then
 * either opens the payment page or records the download. _titre is the state the handlers share,
 * and bDontToggle keeps OnToggled idle while the load writes the switch.
 */
using Acr.UserDialogs;
using FFImageLoading;
using Musik.Helpers;
using Musik.Models;
using Musik.Services;
using Musik.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using IxtaRo.Models;
using IxtaRo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Musik.ViewModels
{
    /// <summary>
    /// Shell copies the TitreId query parameter, as in the "PlaylistPage?TitreId=" route built by
    /// the search page, into the TitreId property, and its setter starts the load.
    /// </summary>
    [QueryProperty(nameof(TitreId), nameof(TitreId))]
    public class PlaylistViewModel : MusikBaseViewModel
    {
        /// <summary>
        /// Flag set around the download insert in OnToggled; while it is true, a second insert is
        /// skipped.
        /// </summary>
        private bool PaiementSemaphore = false;
        /// <summary>
        /// Height of one track row. The list height is this value times the track count, so 10
        /// tracks give 630.
        /// </summary>
        public const int RowHeight = 63;

        public string TitreName { get => _titre_name; set => SetProperty(ref _titre_name, value); }

        public ObservableCollection<Piste> Pistes { get => _pistes; set => SetProperty(ref _pistes, value); }

        public int PistesHeight { get => _pistesheight; set => SetProperty(ref _pistesheight, value); }

        public string Coeur { get => _Coeur; set => SetProperty(ref _Coeur, value); }
        public bool Vintage { get => _vintage; set => SetProperty(ref _vintage, value); }

        public bool IsCoeur { get => _IsCoeur; set => SetProperty(ref _IsCoeur, value); }
        public string DownloadToggled { get => _DownloadToggled; set => SetProperty(ref _DownloadToggled, value); }
        public bool IsDownloadEnabled { get => _IsDownloadEnabled; set => SetProperty(ref _IsDownloadEnabled, value); }
        public bool IsDownloadToggled { get => _IsDownloadToggled; set => SetProperty(ref _IsDownloadToggled, value); }

        public Command DonneUnCoeurCommandAlapiste { get; set; }
        public Command PlayPisteCmd { get; set; }

        /// <summary>
        /// Starts true so OnToggled ignores the switch until LoadTitreById has set
        /// IsDownloadToggled from the store; the load sets it true again while it writes that
        /// value.
        /// </summary>
        private bool bDontToggle = true;

        private string _id;
        private Titre _titre;
        private string _titre_name;
        private int _pistesheight;
        private ObservableCollection<Piste> _pistes = new ObservableCollection<Piste>();
        private string _Coeur;
        private bool _vintage;
        private bool _IsCoeur;
        private string _DownloadToggled;
        private bool _IsDownloadEnabled;
        private bool _IsDownloadToggled;
        public string TitreId
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                // The load is async void, so the setter returns before the titre is read, and
                // failures inside its try show only through Encours.
                LoadTitreById(value);
            }
        }
        public async void LoadTitreById(string id)
        {
            var ds = (MockDataStore)DataStore;
            // When the app flags a forced reload and no load is running, all entities are reloaded
            // first. The flags are then reset so the next call skips this step, and the music page
            // is asked to refresh.
            if (App.ForceLoadingEntities && !IsBusy)
            {
                IsBusy = true;
                await ds.LoadEntites(null);
                IsBusy = false;

                App.ForceLoadingEntities = false;
                App.IsEntitiesLoaded = true;
                App.RefreshMusiquesPage = true;
            }
            try
            {
                _titre = await ds.GetTitreAsync(id);
                if (_titre != null)
                {
                    ImageUrl = _titre.ImageUrl;
                    Title = _titre.Name;
                    Name = _titre.Name;

                    ArtistesNames = ds.BuildArtistesNames(_titre);

                    // Each track shows unlike.png when it is already liked and like.png otherwise.
                    // The Contains check keeps tracks already in Pistes from being added twice.
                    foreach (var piste in _titre.GetPistes())
                    {
                        if (piste.GetCoeur())
                        {
                            piste.Coeur = "unlike.png";
                            piste.IsCoeur = true;
                        }
                        else
                        {
                            piste.Coeur = "like.png";
                            piste.IsCoeur = false;
                        }
                        if (!Pistes.Contains(piste))
                        {
                            Pistes.Add(piste);
                        }
                    }
                    PistesHeight = Pistes.Count * RowHeight;
                    FormatDuDisque = _titre.GetFormatDuDisque() + " / " + _titre.GenreName;
                    Vintage = _titre.OnWorldPlaform;
                    // Records this titre as the player's selected item before SetPlayerProperties
                    // is called.
                    PlayerState.CurrentSelected =  _titre;
                    SetPlayerProperties();

                    DateOfRelease = _titre.DateOfRelease.ToShortDateString();
                    PistesAndDuration = _titre.GetTitresAndDuration();

                    Copyrights = _titre.GetCopyrights();
                    if (_titre.GetCoeur())
                    {
                        Coeur = "unlike.png";
                        IsCoeur = true;
                    }
                    else
                    {
                        Coeur = "like.png";
                        IsCoeur = false;
                    }
                    // The switch value is written under bDontToggle so that OnToggled, if this
                    // assignment triggers it, does not start a purchase.
                    bDontToggle = true;
                    IsDownloadToggled = await ds.IsDownloadActive(TelrovoDataStore.CurrentUser, _titre);
                    if (IsDownloadToggled )
                    {
                        DownloadToggled = "Déjà téléchargé ou encours";
                        IsDownloadEnabled = false;
                    }
                    else
                    {
                        DownloadToggled = "Télécharger";
                        IsDownloadEnabled = true;
                        // The label names the release by track count, using the same bands
                        // OnToggled prices by: 1–3 is a maxi-single, 4–7 an EP and 8 or more an
                        // album. For example, 5 tracks give "Télécharger l'EP", and 0 tracks leave
                        // plain "Télécharger".
                        int NbPistes = _titre.GetPistes().Count;
                        if (NbPistes >= 1 && NbPistes <= 3)
                        {
                            DownloadToggled += " le maxi-single";
                        }
                        else if (NbPistes >= 4 && NbPistes <= 7)
                        {
                            DownloadToggled += " l'EP";
                        }
                        else if (NbPistes >= 8)
                        {
                            DownloadToggled += " l'album";
                        }
                    }
                    bDontToggle = false;
                }
            }
            catch (Exception )
            {
                // Any failure while reading or presenting the titre is reported through Encours
                // and clears IsBusy.
                Encours = "Une erreur s'est produite pendant l'accès au titre";
                IsBusy = false;
            }

        }
        /// <summary>
        /// Commands are wired before Shell sets TitreId. The like, play and share handlers check
        /// _titre, so they do nothing until a titre has loaded.
        /// </summary>
        public PlaylistViewModel()
        {
            _titre = null;

            NextCommand = new Command(OnNext);
            DonneUnCoeurCommand = new Command(OnDonneUnCoeurAuTitre);
            PartageCommand = new Command(OnPartage);
            DonneUnCoeurCommandAlapiste = new Command<Piste>(OnDonneUnCoeurAlapiste);
            PlayPisteCmd = new Command<Piste>(OnPlayPiste);
            ActiverForfaitStreamingCommand = new Command(OnActiverForfaitStreaming);
            PaiementSemaphore = false;
        }

        protected async void OnActiverForfaitStreaming()
        {
            // _titre may still be null here, and then the page gets a null image URL. The login
            // and password come from static fields on the data store.
            await Application.Current.MainPage.Navigation.PushModalAsync(
                   new ActiverForfaitStreamingPage(_titre?.ImageUrl, MockDataStore.AirtelLogin, MockDataStore.AirtelPassword)
                );
        }

        protected async void OnDonneUnCoeurAuTitre()
        {
            if (DataStore is MockDataStore ds && _titre != null)
            {
                // The store call is chosen from the current like state, and the icon flips only
                // after that call completes: liked shows unlike.png, and not liked shows like.png.
                if (!_titre.GetCoeur())
                {
                    await ds.DonnerUnCoeurAsync(_titre);
                    IsCoeur = true;
                    Coeur = "unlike.png";
                }
                else
                {
                    await ds.ReprendreUnCoeurAsync(_titre);
                    IsCoeur = false;
                    Coeur = "like.png";
                }
            }
        }

        protected async void OnDonneUnCoeurAlapiste(Piste piste)
        {
            if (DataStore is MockDataStore ds && _titre != null)
            {
                if (!piste.GetCoeur())
                {
                    await ds.DonnerUnCoeurAsync(piste);
                    piste.IsCoeur = true;
                    piste.Coeur = "unlike.png";
                }
                else
                {
                    await ds.ReprendreUnCoeurAsync(piste);
                    piste.IsCoeur = false;
                    piste.Coeur = "like.png";
                }
                // Writing the same track back at its own index raises a Replace change on the
                // ObservableCollection, so the bound list redraws that row with its new icon.
                var index = Pistes.IndexOf(piste);
                Pistes[index] = piste;
            }
        }
        /// <summary>
        /// Re-reads the like state each time the page appears, and recomputes the list height from
        /// the current track count.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            if (_titre != null)
            {
                if (_titre.GetCoeur())
                {
                    Coeur = "unlike.png";
                    IsCoeur = true;
                }
                else
                {
                    Coeur = "like.png";
                    IsCoeur = false;
                }
            }
            PistesHeight = Pistes.Count * RowHeight;
        }

        protected async void OnPlayPiste(Piste piste)
        {
            if ( _titre != null)
            {
                // From Stop, or while another item plays, the whole album is queued first so the
                // track index below refers into it.
                if (PlayerState.State == PlayerState.Machine.Stop || PlayerState.CurrentPlaying != _titre)
                {
                    await PlayAsync(_titre, false);
                }

                // LoadTitreById fills Pistes in GetPistes order, so this position is the track's
                // place within the titre.
                var i = Pistes.IndexOf(piste);
                await PlayAsync(i);
            }
        }
        public void OnToggled(object sender, ToggledEventArgs e)
        {
            var ds = (MockDataStore)DataStore;
            // Runs only when the switch has just turned on and the load is not writing it; turning
            // the switch off does nothing here.
            if (IsDownloadToggled && !bDontToggle)
            {
                double montant = 0;
                int nbpistes = 0;
                var l = _titre.GetPistes();
                if (l != null)
                {
                    nbpistes = l.Count();
                }
                // Price band by track count, so 5 tracks take Tarifs.EP. With no tracks, montant
                // stays 0 and the purchase block below is skipped.
                if (nbpistes >= 1 && nbpistes <= 3)
                {
                    montant = ds.Tarifs.MaxiSingle;
                }
                else if (nbpistes >= 4 && nbpistes <= 7)
                {
                    montant = ds.Tarifs.EP;
                }
                else if (nbpistes >= 8)
                {
                    montant = ds.Tarifs.Album;
                }

                if (nbpistes > 0 && TelrovoDataStore.CurrentUser != null && ds.Tarifs != null)
                {
                    if (nbpistes >= 1 && nbpistes <= 3)
                    {
                        montant = ds.Tarifs.MaxiSingle;
                    }
                    else if (nbpistes >= 4 && nbpistes <= 7)
                    {
                        montant = ds.Tarifs.EP;
                    }
                    else if (nbpistes >= 8)
                    {
                        montant = ds.Tarifs.Album;
                    }

                    IsBusy = true;
                    // The balance is read by blocking on a background task. A failed read shows a
                    // message in Encours and returns without buying.
                    var he = Task.Run(async () => { return await ds.GetCurrentUserSolde(); });
                    try
                    {
                        he.Wait();
                    }
                    catch (Exception)
                    {
                        Encours = "Une erreur s'est produite pendant la lecture de votre solde";
                        IsBusy = false;
                        return;
                    }
                    var solde =  he.Result;
                    IsBusy = false;
                    if (l != null && l[0] != null)
                    {
                        // When the balance is below the price, the payment page opens with the
                        // titre and the price; otherwise the download is recorded directly. For
                        // example, a balance of 1000 against a price of 1500 opens the page.
                        if (solde < montant)
                        {
                            Application.Current.MainPage.Navigation.PushModalAsync(
                                  new ActiverTelechargementPage(_titre, montant, MockDataStore.AirtelLogin, MockDataStore.AirtelPassword)
                               );
                        }
                        else
                        {
                            if (!PaiementSemaphore)
                            {
                                PaiementSemaphore = true;
                                IsBusy = true;
                                Task.Run(async () =>
                                {
                                    await ds.InsertDownload("", _titre);
                                }).Wait();
                                IsBusy = false;
                                PaiementSemaphore = false;
                            }
                        }
                    }
                }
            }
        }

        protected void OnPartage()
        {
            var ds = (MockDataStore)DataStore;
            if (_titre != null)
            {
                // The share text joins the titre name, its artist names and a link that ends with
                // the titre id.
                var message = "Ma recommandation du jour : <<" + _titre.Name + ">> de " + ds.BuildArtistesNames(_titre) + "\n\n";
                message += "Un titre à écouter absolument dans l'application Wilkaï Musik : https://share.example/app \n\n";
                message += "Plateforme ya béto. \n";
                message += "https://share.example/playlist/" + _titre.Id + ".link";
                try
                {
                    IsBusy = true;
                    // The image URL is sent as the message sender and the text as the argument, so
                    // a subscriber to "Share" with a string sender receives both.
                    MessagingCenter.Send(_titre.ImageUrl, "Share", message);
                    IsBusy = false;
                }
                catch (Exception )
                {
                }
            }

        }
    }
}
