/*
 * Backs an artist detail page. Shell navigation passes ArtisteId as a query property, and its
 * setter starts an asynchronous load from the data store that fills the name, title, image, track
 * list and player selection. OnAppearing refreshes the heart icon and fan count. The four commands
 * play a track, share a text, toggle a heart or open a modal streaming page. The artist held in
 * _artiste is shared by all of them and stays null until a lookup succeeds.
 */
using Musik.Models;
using Musik.Views;
using Musik.Services;
using IxtaRo.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Musik.Helpers;

namespace Musik.ViewModels
{
    /// <summary>
    /// Maps the "ArtisteId" query parameter of a Shell route onto the ArtisteId property, so
    /// assigning it is what triggers loading.
    /// </summary>
    [QueryProperty(nameof(ArtisteId), nameof(ArtisteId))]
    public class ArtisteViewModel : MusikBaseViewModel
    {
        /// <summary>
        /// Replaced by each LoadArtisteById lookup and null until one returns a match.
        /// </summary>
        private Artiste _artiste;

        private string _FansCount;
        public string FansCount { get => _FansCount; set => SetProperty(ref _FansCount, value); }

        /// <summary>
        /// Heart image name: "unlike.png" when the artist already has a heart, "like.png"
        /// otherwise, always set together with IsCoeur.
        /// </summary>
        private string _Coeur;
        public string Coeur { get => _Coeur; set => SetProperty(ref _Coeur, value); }

        private bool _IsCoeur;
        public bool IsCoeur { get => _IsCoeur; set => SetProperty(ref _IsCoeur, value); }

        private bool _isdumemeartistevisible = false;
        public bool IsDuMemeArtisteVisible { get => _isdumemeartistevisible; set => SetProperty(ref _isdumemeartistevisible, value); }

        private List<Titre> _titres;
        public List<Titre> Titres { get => _titres; set => SetProperty(ref _titres, value); }

        string _id;

        public string ArtisteId
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                // LoadArtisteById is async void and not awaited: when it finishes later, it sets
                // the title and titres itself.
                LoadArtisteById(value);

                // While the load is still awaiting, _artiste is null or still the previously
                // loaded artist, so this block shows earlier data that the load overwrites when it
                // completes.
                if (_artiste != null)
                {
                    this.Title = _artiste.Name;
                    Name = _artiste.Name;
                    Titres = _artiste.GetTitres();

                    if (Titres != null && Titres.Count > 0) IsDuMemeArtisteVisible = true;
                    else IsDuMemeArtisteVisible = false;
                }
            }
        }

        public ArtisteViewModel()
        {
            PlayCommand = new Command<Titre>(OnPlay);
            PartageCommand = new Command(OnPartage);
            DonneUnCoeurCommand = new Command(OnDonneUnCoeurAlartiste);
            ActiverForfaitStreamingCommand = new Command(OnActiverForfaitStreaming);
        }

        /// <summary>
        /// Passes the artist image, which is null when no artist is loaded, and login values read
        /// from MockDataStore.
        /// </summary>
        protected async void OnActiverForfaitStreaming()
        {
            await Application.Current.MainPage.Navigation.PushModalAsync(new ActiverForfaitStreamingPage(_artiste?.ImageUrl, MockDataStore.AirtelLogin, MockDataStore.AirtelPassword));
        }

        public override void OnAppearing()
        {
            var mockdatastore = (MockDataStore)DataStore;
            base.OnAppearing();

            if (_artiste != null)
            {
                if (_artiste.GetCoeur())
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
            // Task.Run followed by Wait blocks the calling thread until the count arrives, and
            // running the async call on a pool thread keeps its continuation from needing that
            // blocked thread.
            Task<string> task = Task.Run(async () => await mockdatastore.GetFansCountAsync(_artiste));
            task.Wait();
            FansCount = task.Result;
        }

        protected async void OnDonneUnCoeurAlartiste()
        {
            var mockdatastore = (MockDataStore)DataStore;
            // The current GetCoeur state decides between giving and taking back a heart, and the
            // fan count is fetched again afterwards so it shows the change.
            if (mockdatastore != null && _artiste != null)
            {
                if (!_artiste.GetCoeur())
                {
                    await mockdatastore.DonnerUnCoeurAsync(_artiste);
                    IsCoeur = true;
                    Coeur = "unlike.png";
                }
                else
                {
                    await mockdatastore.ReprendreUnCoeurAsync(_artiste);
                    IsCoeur = false;
                    Coeur = "like.png";
                }
                FansCount = await mockdatastore.GetFansCountAsync(_artiste);
            }
        }

        protected async void OnPlay(Titre titre)
        {
            string url = "";
            // Exactly one piste routes to TitrePage and more than one to PlaylistPage. For
            // example, three pistes on titre 42 give "PlaylistPage?TitreId=42", while null or zero
            // pistes leave url empty.
            if (titre.GetPistes() != null && titre.GetPistes().Count == 1) url = "TitrePage?TitreId=" + titre.Id;
            if (titre.GetPistes() != null && titre.GetPistes().Count > 1) url = "PlaylistPage?TitreId=" + titre.Id;

            await Shell.Current.GoToAsync(url);
        }

        protected void OnPartage()
        {
            if (_artiste != null)
            {
                string tosend =  "Mon artiste du jour :  " + _artiste.Name +" \n\n";
                tosend += "Il possède "+ _artiste.GetTitres().Count.ToString()+" titre(s) à découvrir dans Wilkaï Musik : https://musik.example/artiste/"+ _artiste.Id + ".link\n\n";
                tosend += "L'application est disponible dans le Google Play Store : https://play.google.com/store/apps/details?id=com.example.musikapp\n\n";
                try
                {
                    // Sends the text under the "Share" message with the image URL as sender, and
                    // any exception raised during the send is swallowed.
                    MessagingCenter.Send<string, string>(_artiste.ImageUrl, "Share", tosend);
                }
                catch (Exception)
                {
                }

            }
        }

        public async void LoadArtisteById(string id)
        {
            var mockdatastore = (MockDataStore)DataStore;

            // Reloads all entities only when a reload was requested and no other load is running,
            // then clears the request and sets the loaded and refresh flags.
            if (App.ForceLoadingEntities && !IsBusy)
            {
                IsBusy = true;
                await mockdatastore.LoadEntites(null);
                IsBusy = false;
                App.ForceLoadingEntities = false;
                App.IsEntitiesLoaded = true;
                App.RefreshMusiquesPage = true;
            }

            try
            {
                // Only a non-null result updates the bound properties, the player's current
                // selection and SetPlayerProperties.
                _artiste = await mockdatastore.GetArtisteAsync(id);
                if (_artiste != null)
                {
                    ImageUrl = _artiste.ImageUrl;
                    Name = _artiste.Name;
                    this.Title = _artiste.Name;
                    Titres = _artiste.GetTitres();
                    IsDuMemeArtisteVisible = Titres != null && Titres.Count > 0;
                    PlayerState.CurrentSelected = _artiste;
                    SetPlayerProperties();
                }
            }
            catch (Exception)
            {
                // When the lookup throws, the assignment never happens, so _artiste keeps its
                // previous value and only this message changes.
                Encours = "Une erreur s'est produite pendant l'accès à l'artiste";
            }
        }
    }
}
