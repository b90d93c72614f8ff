/*
 * Shows the user's downloads and favourite Titre, Artiste and Piste items from the mock data
 * store. Each sits in its own list, whose height is the row count times a fixed row height. The
 * lists are filled at construction and rebuilt from the store on every appearance, which also
 * shows the player while playback is running. Commands call the store's ReprendreUnCoeurAsync for
 * an item and drop it from its list, play a download through the base view model's playback
 * methods, or open the streaming-plan page modally.
 */
using Musik.Models;
using Musik.Services;
using Musik.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Musik.Helpers;

namespace Musik.ViewModels
{
    public class FavorisViewModel : MusikBaseViewModel
    {
        private ObservableCollection<Download> _DownloadsList = new ObservableCollection<Download>();
        public ObservableCollection<Download> DownloadsList { get => _DownloadsList; set => SetProperty(ref _DownloadsList, value); }
        private int _DownloadsListHeight;
        public int DownloadsListHeight { get => _DownloadsListHeight; set => SetProperty(ref _DownloadsListHeight, value); }


        private ObservableCollection<Titre> _titresfavories = new ObservableCollection<Titre>();
        public ObservableCollection<Titre> TitresList { get => _titresfavories; set => SetProperty(ref _titresfavories, value); }
        private int _TitresListHeight;
        public int TitresListHeight { get => _TitresListHeight; set => SetProperty(ref _TitresListHeight, value); }


        private ObservableCollection<Piste> _Pistesfavories = new ObservableCollection<Piste>();
        public ObservableCollection<Piste> PistesList { get => _Pistesfavories; set => SetProperty(ref _Pistesfavories, value); }
        private int _PistesListHeight;
        public int PistesListHeight { get => _PistesListHeight; set => SetProperty(ref _PistesListHeight, value); }



        private ObservableCollection<Artiste> _artistesfavories = new ObservableCollection<Artiste>();
        public ObservableCollection<Artiste> ArtistesList { get => _artistesfavories; set => SetProperty(ref _artistesfavories, value); }
        private int _ArtistesListHeight;
        public int ArtistesListHeight { get => _ArtistesListHeight; set => SetProperty(ref _ArtistesListHeight, value); }


        public Command ReprendreUnCoeurAuTitreCommand { get; set; }
        public Command ReprendreUnCoeurAlartisteCommand { get; set; }
        public Command ReprendreUnCoeurAlapisteCommand { get; set; }
        public Command PlayDownloadCommand { get; set; }

        /// <summary>
        /// Height used for one row in every list; for example, 4 favourite titres give
        /// TitresListHeight 4 × 65 = 260.
        /// </summary>
        public const int ListRowHeight = 65;
        
        public FavorisViewModel()
        {
            var mockdatastore = (MockDataStore)DataStore;

            // Same fill as OnAppearing, so the lists have content before the page first appears.
            foreach (var download in mockdatastore.Downloads.Values)
            {
                DownloadsList.Add(download);
            }
            foreach (var titre in mockdatastore.FavorisTitres.Values)
            {
                TitresList.Add(titre);
            }
            foreach (var artiste in mockdatastore.FavorisArtistes.Values)
            {
                ArtistesList.Add(artiste);
            }
            foreach (var piste in mockdatastore.FavorisPistes.Values)
            {
                PistesList.Add(piste);
            }
            DownloadsListHeight = DownloadsList.Count * ListRowHeight;
            TitresListHeight = TitresList.Count * ListRowHeight;
            ArtistesListHeight = ArtistesList.Count * ListRowHeight;
            PistesListHeight = PistesList.Count * ListRowHeight;

            Title = "Mes Favoris";

            ReprendreUnCoeurAuTitreCommand = new Command<Titre>(OnReprendreUnCoeurAuTitre);
            ReprendreUnCoeurAlartisteCommand = new Command<Artiste>(OnReprendreUnCoeurAlartiste);
            ReprendreUnCoeurAlapisteCommand = new Command<Piste>(OnReprendreUnCoeurAlapiste);
            PlayDownloadCommand = new Command<Download>(OnPlayDownload);
            ActiverForfaitStreamingCommand = new Command(OnActiverForfaitStreaming);
        }

        protected async void OnActiverForfaitStreaming()
        {
            // Passes the current selection's image, or null when nothing is selected, together
            // with the store's static login values to the modal page.
            await Application.Current.MainPage.Navigation.PushModalAsync(new ActiverForfaitStreamingPage(PlayerState.CurrentSelected?.ImageUrl, MockDataStore.AirtelLogin, MockDataStore.AirtelPassword));
        }

        public override void OnAppearing()
        {
            var mockdatastore = (MockDataStore)DataStore;
            base.OnAppearing();

            // Clearing first drops items the store no longer holds, so removals made elsewhere
            // show up after returning to this page.
            DownloadsList.Clear();
            TitresList.Clear();
            ArtistesList.Clear();
            PistesList.Clear();

            foreach (var download in mockdatastore.Downloads.Values)
            {
                DownloadsList.Add(download);
            }
            foreach (var titre in mockdatastore.FavorisTitres.Values)
            {
                TitresList.Add(titre);
            }
            foreach (var artiste in mockdatastore.FavorisArtistes.Values)
            {
                ArtistesList.Add(artiste);
            }
            foreach (var piste in mockdatastore.FavorisPistes.Values)
            {
                PistesList.Add(piste);
            }
            DownloadsListHeight = DownloadsList.Count * ListRowHeight;
            TitresListHeight = TitresList.Count * ListRowHeight;
            ArtistesListHeight = ArtistesList.Count * ListRowHeight;
            PistesListHeight = PistesList.Count * ListRowHeight;

            // Only the Playing state makes the player visible here; other states leave
            // IsPlayerVisible as it was.
            if (PlayerState.State == PlayerState.Machine.Playing)
                IsPlayerVisible = true;
        }

        public async void OnPlayDownload(Download download)
        {
            var mockdatastore = (MockDataStore)DataStore;
            // Nothing happens for a download whose TitreId is not a key in the store's titres.
            if (mockdatastore.Titres.ContainsKey(download.TitreId))
            {
                var titre = mockdatastore.Titres[download.TitreId];
                if (titre != null)
                {
                    // The download's image and song addresses replace the Piste's own, so playback
                    // uses the download's addresses.
                    var piste = titre.GetPisteById(download.PisteId);
                    if (piste != null)
                    {
                        piste.ImageUrl = download.ImageUrl;
                        piste.SongUrl = download.SongUrl;
                    }
                    // Marks this titre as the player's selection before playback starts.
                    PlayerState.CurrentSelected = titre;
                    // The titre is queued again, so the download's addresses are the ones played.
                    PlayerState.LastPlaying = null;
                    // Starts the whole titre. For a titre with more than one Piste, it then jumps
                    // to the downloaded Piste by its index; a titre with a single Piste needs no
                    // jump.
                    await PlayAsync(titre, false);
                    if (titre.GetPistes().Count > 1)
                    {
                        var index = titre.GetPistes().IndexOf(piste);
                        await PlayAsync(index);
                    }
                }
            }
        }


        /// <summary>
        /// Removes the heart from a titre in the store, then drops the titre from the list and
        /// shrinks the height by one row; a null titre does nothing.
        /// </summary>
        public async void OnReprendreUnCoeurAuTitre(Titre titre)
        {
            var mockdatastore = (MockDataStore)DataStore;
            if (mockdatastore != null && titre != null)
            {
                await mockdatastore.ReprendreUnCoeurAsync(titre);
                TitresList.Remove(titre);
                TitresListHeight = TitresList.Count * ListRowHeight;
            }
        }
        /// <summary>
        /// Same steps as the titre version, applied to an artiste.
        /// </summary>
        public async void OnReprendreUnCoeurAlartiste(Artiste artiste)
        {
            var mockdatastore = (MockDataStore)DataStore;
            if (mockdatastore != null && artiste != null)
            {
                await mockdatastore.ReprendreUnCoeurAsync(artiste);
                ArtistesList.Remove(artiste);
                ArtistesListHeight = ArtistesList.Count * ListRowHeight;
            }
        }
        /// <summary>
        /// Same steps, applied to a Piste; the store call is awaited first, so the list loses the
        /// item only after that call finishes.
        /// </summary>
        public async void OnReprendreUnCoeurAlapiste(Piste piste)
        {
            var mockdatastore = (MockDataStore)DataStore;
            if (mockdatastore != null && piste != null)
            {
                await mockdatastore.ReprendreUnCoeurAsync(piste);
                PistesList.Remove(piste);
                PistesListHeight = PistesList.Count * ListRowHeight;
            }
        }
    }
}
